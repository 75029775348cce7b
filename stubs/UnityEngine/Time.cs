// Stand-in for Unity's UnityEngine.Time (engine not rebuilt): frame times following the wall clock.
using System.Diagnostics;

namespace UnityEngine
{
	public static partial class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_Time, s_LastReal = -1;

		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float time { get { return (float)s_Time; } }
		public static double timeAsDouble { get { return s_Time; } }
		public static double realtimeSinceStartupAsDouble { get { return s_Clock.Elapsed.TotalSeconds; } }

		internal static void NewFrame()
		{
			double now = s_Clock.Elapsed.TotalSeconds;
			double d = s_LastReal < 0 ? 0.02 : now - s_LastReal;
			s_LastReal = now;
			unscaledDeltaTime = (float)d;
			// The cap is fixed at a third of a second, unlike Unity, which takes it from
			// Time.maximumDeltaTime.
			d = System.Math.Min(d, 1.0 / 3) * timeScale;
			deltaTime = (float)d;
			s_Time += d;
			smoothDeltaTime = smoothDeltaTime * 0.8f + deltaTime * 0.2f;
		}
	}
}
