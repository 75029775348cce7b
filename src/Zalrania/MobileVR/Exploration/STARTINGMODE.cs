/*
 * The three modes a model view can start in: spin, tour or walk.
 */
namespace Zalrania.MobileVR.Play
{
	public enum STARTINGMODE
	{
		SPIN,
		TOUR,
		WALK
	}
}
