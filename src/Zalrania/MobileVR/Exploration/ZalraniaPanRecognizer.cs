/*
 * Pan recognizer that also reports how many touches it is tracking.
 */
namespace Zalrania.MobileVR.Exploration
{
	public class ZalraniaPanRecognizer : TKPanRecognizer
	{
		public int GetCurrentNumberofTouches()
		{
			return _trackingTouches.Count;
		}
	}
}
