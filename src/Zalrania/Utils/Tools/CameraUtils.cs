/*
 * Polls camera availability and raises granted or denied only when the answer changes. The -1
 * starting state makes the first settled check always raise one of them.
 */
using Zalrania.App;
using UnityEngine;
using UnityEngine.Events;

namespace Zalrania.Utils.Tools
{
	public class CameraUtils
	{
		public UnityEvent onCameraPermissionDenied = new UnityEvent();
		public UnityEvent onCameraPermissionGranted = new UnityEvent();

		private int lastState = -1;

		public void CheckPermission()
		{
			if (DeviceInfo.CheckCameraAvailabilityPending())
			{
				// While the check is pending nothing changes, so the next call simply tries again.
				return;
			}
			int state = DeviceInfo.CheckCameraAvailable() ? 1 : 0;
			if (state == lastState)
			{
				return;
			}
			lastState = state;
			Debug.Log("CameraUtils >> CheckPermission >> " + (state == 1 ? "granted" : "denied"));
			if (state == 1)
			{
				onCameraPermissionGranted.Invoke();
			}
			else
			{
				onCameraPermissionDenied.Invoke();
			}
		}
	}
}
