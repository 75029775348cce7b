/*
 * Static device queries for the app: network reachability, the server endpoint, a stable device
 * id, camera and storage permissions, and a phone-or-tablet guess from the screen's diagonal. The
 * only state kept here is the camera-request flag and a PlayerPrefs entry that holds a fallback
 * device id.
 */
using System;
using UnityEngine;
using UnityEngine.Android;

namespace Zalrania.App
{
	public static class DeviceInfo
	{
		private const string DEFAULT_ENDPOINT = "http://www.zalrania.com";
		private const string DEVICE_GUID_PREF = "deviceGUID";

		// major version of the pack format this app reads (version.json of a pack)
		public static readonly string AppPackVersion = "3";

		private static bool cameraRequestPending;

		public static string AppVersion
		{
			get { return Application.version; }
		}

		public static string Version
		{
			// The version string is a fixed prefix followed by Application.version.
			get { return "KubityVR-android-" + AppVersion; }
		}

		/* Network */

		public static bool HasConnection()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		public static string GetDefaultEndpointDomain()
		{
			// A set, non-empty environment value replaces the built-in default. Trailing slashes
			// are trimmed from either one, so callers can append a path that starts with '/'.
			string endpoint = Environment.GetEnvironmentVariable("ZALRANIA_ENDPOINT");
			return (string.IsNullOrEmpty(endpoint) ? DEFAULT_ENDPOINT : endpoint).TrimEnd('/');
		}

		public static string GetDeviceGUID()
		{
			string id = SystemInfo.deviceUniqueIdentifier;
			// The system identifier is preferred. Only when it is empty is a GUID generated, once,
			// and stored in PlayerPrefs, so later calls and later runs return the same value.
			if (!string.IsNullOrEmpty(id)) return id;

			if (!PlayerPrefs.HasKey(DEVICE_GUID_PREF)) PlayerPrefs.SetString(DEVICE_GUID_PREF, Guid.NewGuid().ToString());
			return PlayerPrefs.GetString(DEVICE_GUID_PREF);
		}

		/* Permissions */

		public static void RequestCameraAccess()
		{
			if (Permission.HasUserAuthorizedPermission(Permission.Camera)) return;
			Debug.Log("DeviceInfo >> RequestCameraAccess");
			cameraRequestPending = true;
			Permission.RequestUserPermission(Permission.Camera);
			cameraRequestPending = false;
		}

		public static void RequestPhotosLibraryAccess()
		{
			// Photo-library access maps to the external-storage-write permission, the same one
			// CheckPhotosLibraryAvailable tests.
			if (Permission.HasUserAuthorizedPermission(Permission.ExternalStorageWrite)) return;
			Debug.Log("DeviceInfo >> RequestPhotosLibraryAccess");
			Permission.RequestUserPermission(Permission.ExternalStorageWrite);
		}

		public static bool CheckCameraAvailable()
		{
			// Both a camera device and a granted permission are needed; either one alone gives
			// false.
			return WebCamTexture.devices.Length > 0 && Permission.HasUserAuthorizedPermission(Permission.Camera);
		}

		public static bool CheckCameraAvailabilityPending()
		{
			return cameraRequestPending;
		}

		public static bool CheckPhotosLibraryAvailable()
		{
			return Permission.HasUserAuthorizedPermission(Permission.ExternalStorageWrite);
		}

		/* Screen */

		public static bool IsTablet()
		{
			// Screen.dpi is 0 when the platform can't report it, so 160 stands in. For example,
			// 1080x1920 at 400 dpi gives a diagonal of about 2203 px, or 5.5 inches, so the device
			// is a phone. With the 160 fallback the same screen gives about 13.8 inches and counts
			// as a tablet.
			float dpi = Screen.dpi > 0 ? Screen.dpi : 160f;
			float inches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / dpi;
			return inches >= 6.5f;
		}
	}
}
