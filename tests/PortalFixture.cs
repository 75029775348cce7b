using System;

namespace Zalrania.Tests
{
	// The portal stand-in, started once in-process on a free loopback port; the app's http:// requests reach it through HTTP_PROXY.
	public static class PortalFixture
	{
		static readonly object gate = new object();
		static bool started;
		static string version;

		// Starts the portal if needed, resets its app version and delay and points the proxy at it.
		public static void Start()
		{
			lock (gate)
			{
				if (!started)
				{
					PortalServer.Start(PortalServer.FindDataDir());
					version = PortalServer.LatestAppVersion;
					started = true;
				}
			}
			PortalServer.LatestAppVersion = version;
			PortalServer.delayMs = 0;
			Environment.SetEnvironmentVariable("HTTP_PROXY", PortalServer.Url);
		}
	}
}
