/*
 * Turns single-finger taps from a DeviceTouch, and gaze calls, into onSingleFingerTap with a
 * screen position while the static inputActive flag is true.
 */
using UnityEngine;
using UnityEngine.Events;
using Zalrania.MobileVR.Exploration;

namespace Zalrania.Play
{
	public class TouchInputManager : MonoBehaviour
	{
		public class SingleFingerTapEvent : UnityEvent<Vector3> { }

		public static bool inputActive = true;
		public static bool TeleportEnabled = true;

		public SingleFingerTapEvent onSingleFingerTap = new SingleFingerTapEvent();

		DeviceTouch device;
		Vector3 lastTouchPosition;

		public DeviceTouch Device
		{
			get
			{
				if (device == null)
				{
					device = new DeviceTouch();
					device.Enable();
				}
				return device;
			}
		}

		void Awake()
		{
			// inputActive is static, so each new instance turns input back on for all of them.
			inputActive = true;
			Device.Enable();
		}

		void Update()
		{
			if (Input.touchCount > 0)
			{
				// The first touch's position is kept across frames, so a tap reported after the
				// finger lifts still carries its last position.
				lastTouchPosition = Input.touches[0].position;
			}
			if (Device.OnSimpleTap() && inputActive)
			{
				Debug.Log("TouchInputManager >> Update >> Single finger tap >> " + lastTouchPosition);
				onSingleFingerTap.Invoke(lastTouchPosition);
			}
		}

		public void OnGaze()
		{
			if (inputActive)
			{
				Debug.Log("TouchInputManager >> OnGaze");
				// Reports the screen centre, for example (960, 540, 0) on a 1920×1080 screen.
				onSingleFingerTap.Invoke(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
			}
		}

		void OnDestroy()
		{
			if (device != null)
			{
				device.UnsubscribeEvents();
			}
		}
	}
}
