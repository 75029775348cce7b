using UnityEngine;

namespace Zalrania.Utils.Tools
{
	public static class StatusBarController
	{
		// android.view.WindowManager.LayoutParams
		private const int FLAG_FULLSCREEN = 0x00000400;
		private const int FLAG_FORCE_NOT_FULLSCREEN = 0x00000800;

		public static bool isVisible = true;
		private static bool initialized;

		/// <summary>
		/// Clearing initialized forces the stored isVisible to be applied again, even when it is
		/// unchanged.
		/// </summary>
		public static void InitStatusBarVisibility()
		{
			initialized = false;
			DisplayStatusBar(isVisible);
		}

		public static void DisplayStatusBar(bool show)
		{
			// This skips the Java round trip when nothing changes, but only after a first call has
			// applied a state.
			if (initialized && show == isVisible)
			{
				return;
			}
			initialized = true;
			isVisible = show;
			Debug.Log("StatusBarController >> DisplayStatusBar >> " + show);
			AndroidJavaObject activity;
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			}
			// the window belongs to the Android UI thread, not the engine's
			activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				// activity is disposed inside the runnable, because the runnable runs later on the
				// UI thread.
				using (activity)
				using (AndroidJavaObject window = activity.Call<AndroidJavaObject>("getWindow"))
				{
					if (window != null)
					{
						window.Call("clearFlags", show ? FLAG_FULLSCREEN : FLAG_FORCE_NOT_FULLSCREEN);
						window.Call("addFlags", show ? FLAG_FORCE_NOT_FULLSCREEN : FLAG_FULLSCREEN);
					}
				}
			}));
		}
	}
}
