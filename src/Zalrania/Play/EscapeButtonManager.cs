/*
 * Checks each frame for the Escape key, which Unity also reports for the Android back button, and
 * raises onEscapeVr while VRManager.isMagicWindowEnabled is false, otherwise onEscapePlay.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Zalrania.Play
{
	public class EscapeButtonManager : MonoBehaviour
	{
		public UnityEvent onEscapePlay = new UnityEvent();
		public UnityEvent onEscapeVr = new UnityEvent();

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (!VRManager.isMagicWindowEnabled)
				{
					Debug.Log("EscapeButtonManager >> Update >> Escape VR");
					onEscapeVr.Invoke();
				}
				else
				{
					Debug.Log("EscapeButtonManager >> Update >> Escape Play");
					onEscapePlay.Invoke();
				}
			}
		}
	}
}
