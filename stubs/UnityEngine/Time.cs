// Stand-in for Unity's UnityEngine.Time (engine not rebuilt): frame times following the wall clock.
using System.Diagnostics;

namespace UnityEngine
{
	public static partial class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_Time, s_Unscaled, s_LastReal = -1;

		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float time { get { return (float)s_Time; } }
		public static double timeAsDouble { get { return s_Time; } }
		public static float unscaledTime { get { return (float)s_Unscaled; } }
		public static float fixedTime { get { return (float)s_Time; } }
		public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelStart); } }
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
		public static double realtimeSinceStartupAsDouble { get { return s_Clock.Elapsed.TotalSeconds; } }
		public static int frameCount { get { return EngineHost.frameCount; } }

		static double s_LevelStart;
		internal static void LevelLoaded() { s_LevelStart = s_Time; }

		internal static void NewFrame()
		{
			double now = s_Clock.Elapsed.TotalSeconds;
			double d = s_LastReal < 0 ? fixedDeltaTime : now - s_LastReal;
			s_LastReal = now;
			unscaledDeltaTime = (float)d;
			s_Unscaled += d;
			d = System.Math.Min(d, maximumDeltaTime) * timeScale;
			deltaTime = (float)d;
			s_Time += d;
			smoothDeltaTime = smoothDeltaTime * 0.8f + deltaTime * 0.2f;
		}
	}
}
