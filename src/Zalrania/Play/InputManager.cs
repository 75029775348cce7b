/*
 * Polls a DeviceGamepad each frame. Start raises StartPressedEvent, and a fire button released
 * soon enough after its press raises ShortPressEvent. When an explorer is set, stick and d-pad
 * input is handed to it.
 */
using UnityEngine;
using UnityEngine.Events;
using Zalrania.MobileVR;
using Zalrania.MobileVR.Exploration;

namespace Zalrania.Play
{
	public class InputManager : MonoBehaviour
	{
		public UnityEvent StartPressedEvent = new UnityEvent();
		public UnityEvent ShortPressEvent = new UnityEvent();
		public Explorer explorer;
		public float shortPressDuration = 0.5f;

		DeviceGamepad gamepad = new DeviceGamepad();
		float[] pressTimes = new float[4];

		void Update()
		{
			if (gamepad.IsStart())
			{
				Debug.Log("InputManager >> Update >> Start pressed");
				StartPressedEvent.Invoke();
			}
			for (int i = 0; i < 4; ++i)
			{
				// Index 1 is never checked, so only fire buttons 0, 2 and 3 can raise a short
				// press.
				if (i == 1)
				{
					continue;
				}
				if (gamepad.IsFirePressed(i))
				{
					pressTimes[i] = Time.time;
				}
				// A press at 3.2 s and release at 3.6 s gives 0.4, which is within 0.5 and counts
				// as a short press; a release at 3.8 s gives 0.6 and raises nothing.
				if (gamepad.IsFireReleased(i) && Time.time - pressTimes[i] <= shortPressDuration)
				{
					Debug.Log("InputManager >> Update >> Short press " + i);
					ShortPressEvent.Invoke();
				}
			}
			if (explorer != null)
			{
				Vector2 move = gamepad.GetLeftStick() + gamepad.GetDPad();
				explorer.PadMove(move, gamepad.GetRightStick());
			}
		}
	}
}
