using UnityEngine;
using UnityEngine.XR;

public static class StereoscopyManager
{
	// the stereo view is running (false while a VR menu covers it)
	public static bool isActive;

	// stereo rendering is on when the Cardboard device is loaded and XR is enabled
	public static bool stereoscopyEnabled
	{
		get { return XRSettings.enabled && string.Equals(XRSettings.loadedDeviceName, "Cardboard", System.StringComparison.OrdinalIgnoreCase); }
	}

	public static void DisableSteroscopy()
	{
		Debug.Log("StereoscopyManager >> DisableSteroscopy");
		isActive = false;
		XRSettings.enabled = false;
	}
}
