using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zalrania.SharedFetcher.Tools;

namespace Zalrania.Tests
{
	public class DispatcherTests : TestHost
	{
		[Fact]
		public void StartSetsFetchSettingsAndOpensScan()
		{
			// Loading the Dispatcher scene sets the fetch settings at start-up, then moves on to
			// the Scan scene within five seconds.
			Load("Dispatcher");
			Assert.Equal("x-mobile-token", FetchManager.requestTokenName);
			Assert.Equal(Zalrania.App.DeviceInfo.Version, FetchManager.requestVersionIdentifier);
			Assert.Equal(Zalrania.App.DeviceInfo.AppPackVersion, FetchManager.packVersionCompatibility);
			Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Scan", 5));
		}
	}
}
