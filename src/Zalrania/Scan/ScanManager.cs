/*
 * Starts and pauses the assigned QRCodeReader. It also checks storage write permission through
 * StorageAccessManager, raising exactly one of the granted or denied events before returning the
 * same result.
 */
using Zalrania.App;
using Zalrania.Utils.Tools;
using UnityEngine;
using UnityEngine.Events;

namespace Zalrania.Scan
{
	public class ScanManager : MonoBehaviour
	{
		public class PermissionEvent : UnityEvent { }

		/// <summary>
		/// Must be assigned before Play or Pause is called.
		/// </summary>
		public QRCodeReader qrCodeReader;

		public PermissionEvent onWritingPermissionDenied = new PermissionEvent();
		public PermissionEvent onWritingPermissionGranted = new PermissionEvent();

		public void Play()
		{
			qrCodeReader.Play();
		}

		public void Pause()
		{
			qrCodeReader.Pause();
		}

		public bool CheckWritingPermission()
		{
			bool granted = StorageAccessManager.CheckWritingPermission();
			Debug.Log("ScanManager >> CheckWritingPermission >> " + granted);
			if (granted)
			{
				onWritingPermissionGranted.Invoke();
			}
			else
			{
				onWritingPermissionDenied.Invoke();
			}
			return granted;
		}
	}
}
