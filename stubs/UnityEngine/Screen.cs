// Stand-in for Unity's UnityEngine.Screen (engine not rebuilt): a phone screen whose size and orientation the host or the game sets.
namespace UnityEngine
{
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	public sealed partial class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static partial class Screen
	{
		static int w = 1080, h = 1920;
		static ScreenOrientation requested = ScreenOrientation.Portrait;

		public static int width => w;
		public static int height => h;
		public static float dpi { get; set; } = 420f;
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		// host API: the device's screen; under AutoRotation a landscape size reads as a landscape orientation
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			w = width;
			h = height;
			fullScreen = fullscreen;
		}

		public static ScreenOrientation orientation
		{
			get
			{
				if (requested != ScreenOrientation.AutoRotation) return requested;
				return w > h ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
			}
			set
			{
				if (value == ScreenOrientation.Unknown) return;
				requested = value;
				bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
				bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
				if ((landscape && h > w) || (portrait && w > h)) { int t = w; w = h; h = t; }
			}
		}
	}
}
