using System;

namespace Zalrania.Tests
{
	// The portal stand-in started in-process once per test run on a free port; Use() sends the engine's web requests to it.
	public static class PortalFixture
	{
		/// <summary>
		/// Started on the first Use only, then reused by every later test in the run.
		/// </summary>
		static readonly Lazy<string> url = new Lazy<string>(() =>
		{
			PortalServer.verbose = false;
			PortalServer.Start(PortalServer.FindDataDir());
			return PortalServer.Url;
		});

		public static string Use()
		{
			Environment.SetEnvironmentVariable("HTTP_PROXY", url.Value);
			return url.Value;
		}
	}
}
