using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Zalrania.App;
using Zalrania.DeepLinker;
using Zalrania.MobileInterop;
using Zalrania.Player;
using Zalrania.Scan;
using Zalrania.SharedFetcher.Tools;
using Zalrania.Utils.Tools;
using Object = UnityEngine.Object;

namespace Zalrania.Tests
{
	public class ScanTests : TestHost
	{
		/// <summary>
		/// An empty component that hosts coroutines started outside a scene's own objects.
		/// </summary>
		class Runner : MonoBehaviour { }

		readonly string appVersion;

		/// <summary>
		/// Resets the shared static values an earlier test may have left, and keeps the portal's
		/// version so Dispose can put it back.
		/// </summary>
		public ScanTests()
		{
			PortalFixture.Use();
			appVersion = PortalServer.LatestAppVersion;
			QRCodeReader.lastCode = null;
			WebCamTexture.imagePath = null;
			NativeDialog.last = null;
			Application.openedURLs.Clear();
			AndroidJavaObject.calls.Clear();
		}

		/// <summary>
		/// Undoes what single tests change, even when they fail: camera image, no-camera flag, app
		/// version and reply delay.
		/// </summary>
		public override void Dispose()
		{
			WebCamTexture.imagePath = null;
			Environment.SetEnvironmentVariable("UNITY_NO_CAMERA", null);
			PortalServer.LatestAppVersion = appVersion;
			PortalServer.delayMs = 0;
			base.Dispose();
		}

		static string Scene => SceneManager.GetActiveScene().name;
		static ScanManagerUI UI => Object.FindObjectOfType<ScanManagerUI>();
		/// <summary>
		/// Reads PlayConductor's private static modelUrl, the link the Play scene was opened with.
		/// </summary>
		static string PlayUrl => (string)typeof(PlayConductor).GetField("modelUrl", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		static QRCodeReader Reader => Object.FindObjectOfType<QRCodeReader>();
		static bool CameraPlaying => ((WebCamTexture)Reader.cameraView.texture).isPlaying;

		static void StartApp(string until = "scanScreen")
		{
			Load("Dispatcher");
			Assert.True(EngineHost.RunUntil(() => Shown(until), 5), until + " not shown");
		}

		/// <summary>
		/// The command is the failure message, so a timeout names the step.
		/// </summary>
		static void Run(string command, Func<bool> until, double seconds = 3)
		{
			Commands.Execute(command);
			Assert.True(EngineHost.RunUntil(until, seconds), command);
		}

		// A PNG of the QR code of text, made by the project's generator.
		static string Qr(string text)
		{
			var generator = new GameObject("qr").AddComponent<QRCodeGenerator>();
			var image = generator.gameObject.AddComponent<RawImage>();
			generator.Display(text);
			// A new temp folder for each code, so paths never collide.
			string path = Path.Combine(Directory.CreateTempSubdirectory("qr").FullName, "code.png");
			File.WriteAllBytes(path, ((Texture2D)image.texture).EncodeToPNG());
			// Destroyed at once so later object lookups do not find the generator.
			Object.DestroyImmediate(generator.gameObject);
			return path;
		}

		static bool Same(Sprite sprite, byte[] png)
		{
			var expected = new Texture2D(2, 2);
			return expected.LoadImage(png) && expected.GetPixels32().SequenceEqual(sprite.texture.GetPixels32());
		}

		// In the started app (the Dispatcher's fetch settings), downloads a model as the Play scene does and remembers it.
		static void Download(string id)
		{
			StartApp();
			var fetch = new FetchManager();
			bool done = false;
			fetch.onSuccess += () => done = true;
			// Runs the fetch on its own object; done requires both the success event and the pack
			// found on disk.
			new GameObject("fetch").AddComponent<Runner>().StartCoroutine(fetch.FetchModel(id, "http://www.zalrania.com"));
			Assert.True(EngineHost.RunUntil(() => done && FetchManager.CheckPack(id), 10), "download " + id);
			// Set the way Play sets it after loading a model.
			PlayerPrefs.SetString("lastModelId", id);
		}

		[Fact]
		public void StartShowsScanningWithSampleModel()
		{
			Load("Dispatcher");
			Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<VersionManager>() != null, 3));
			bool? upToDate = null;
			Object.FindObjectOfType<VersionManager>().onAppUpdateResponse.AddListener(ok => upToDate = ok);
			Assert.True(EngineHost.RunUntil(() => upToDate != null && Shown("OnLocalModelButton"), 5));
			Assert.True(upToDate);
			Assert.True(Shown("scanScreen") && CameraPlaying && Reader.shouldScan);
			Assert.Equal("Sample model", UI.m_localModelText.text);
			byte[] sample = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "SampleModel", "snapshot.png"));
			Assert.True(Same(UI.m_localModelSnapshot.sprite, sample));
			Assert.Null(NativeDialog.last);
		}

		[Fact]
		public void ScannedPortalCodeOpensPlayAndVibrates()
		{
			StartApp();
			// The count is shared by all tests, so only the increase is checked.
			int vibrations = Handheld.vibrateCount;
			Run("camera " + Qr("http://www.zalrania.com/p/sample"), () => Scene == "Play", 5);
			Assert.Equal(vibrations + 1, Handheld.vibrateCount);
			Assert.Equal("http://www.zalrania.com/p/sample", PlayUrl);
		}

		[Fact]
		public void ScannedCodesRouteAsHandleScanSays()
		{
			StartApp();
			int vibrations = Handheld.vibrateCount;
			Commands.Execute("camera " + Path.Combine(AppContext.BaseDirectory, "Resources", "SampleModel", "snapshot.png"));
			// A fixed second, since an image without a code must change nothing: no scene, no
			// link, no vibration.
			EngineHost.RunFor(1);
			Assert.True(Scene == "Scan" && Shown("scanScreen") && Application.openedURLs.Count == 0 && Handheld.vibrateCount == vibrations);

			Run("camera " + Qr("https://www.modelviewer.example/ar/abc123"), () => Application.openedURLs.Count == 1);
			Assert.Equal(Interop.zalraniaAR.playStoreUrl, Application.openedURLs[0]);
			AndroidJavaObject.installedPackages.Add("com.zalrania.ar");
			try
			{
				Run("camera " + Qr("https://www.modelviewer.example/ar/def456"), () => Application.openedURLs.Count == 2);
				Assert.Equal("kubityar://www.modelviewer.example/p/def456", Application.openedURLs[1]);
			}
			finally { AndroidJavaObject.installedPackages.Remove("com.zalrania.ar"); }

			// This /p/ link leaves through the mirror link with itself escaped; Scan keeps
			// scanning and each of the three opened links vibrated once.
			string pegged = "https://www.modelviewer.example/p/abc123_def456";
			Run("camera " + Qr(pegged), () => Application.openedURLs.Count == 3);
			Assert.StartsWith("https://mirror-link.example/?link=" + WWW.EscapeURL(pegged) + "&", Application.openedURLs[2]);
			Assert.True(Scene == "Scan" && Reader.shouldScan && Handheld.vibrateCount == vibrations + 3);
			// A /vr/ link is turned into the /p/ link of the same id and played.
			Run("camera " + Qr("https://www.modelviewer.example/vr/sample"), () => Scene == "Play" && Shown("playModeUI"), 15);
			Assert.Equal("https://www.modelviewer.example/p/sample", PlayUrl);
			Run("back", () => Scene == "Scan" && Shown("scanScreen"));

			Commands.Execute("network off");
			Run("camera " + Qr("http://www.zalrania.com/p/sample"), () => Shown("noNetworkScreen"));
			Assert.False(Shown("scanScreen"));
			Commands.Execute("network on");
			Run("click OnErrorReturnBtn", () => Shown("scanScreen") && CameraPlaying);
			Assert.Equal("Scan", Scene);
		}

		[Fact]
		public void PreviousModelOfferedAndOpened()
		{
			Download("sample");
			StartApp();
			Assert.True(EngineHost.RunUntil(() => UI.m_localModelText.text == "Previous model", 5));
			byte[] snapshot = StorageManager.ReadBinaryFile(StorageManager.GetModelPath(StorageManager.GetModelKey("sample")), "snapshot");
			Assert.True(Same(UI.m_localModelSnapshot.sprite, snapshot));
			Run("click OnLocalModelButton", () => Scene == "Play");
			Assert.Equal("sample", PlayConductor.modelDescriptor.id);
		}

		// The update answer decides the button: HTTP error → previous model; model gone from the portal → sample, unless timeout or offline.
		[Fact]
		public void LocalModelButtonFollowsUpdateAnswer()
		{
			Download("sample");
			string metadata = File.ReadAllText(Path.Combine(StorageManager.GetModelPath(StorageManager.GetModelKey("sample")), "metadata"));
			void Stored(string id, string host)
			{
				string dir = StorageManager.GetModelPath(StorageManager.GetModelKey(id));
				Directory.CreateDirectory(dir);
				StorageManager.SaveTextFile(dir, "metadata", metadata.Replace("\"id\":\"sample\"", "\"id\":\"" + id + "\"").Replace("\"key\":\"KUB_MDLsample\"", "\"key\":\"KUB_MDL" + id + "\"").Replace("http://www.zalrania.com\"", host + "\""));
				foreach (string file in new[] { "snapshot", "snapshotSocial" })
					File.Copy(Path.Combine(StorageManager.GetModelPath(StorageManager.GetModelKey("sample")), file), Path.Combine(dir, file), true);
				PlayerPrefs.SetString("lastModelId", id);
			}
			string Answer(double seconds = 3)
			{
				// Cleared first so the wait only ends on a fresh answer.
				UI.m_localModelText.text = "";
				Commands.Execute("send ScanConductor ToScanScreen");
				Assert.True(EngineHost.RunUntil(() => UI.m_localModelText.text != "", seconds));
				return UI.m_localModelText.text;
			}
			Stored("moved1", "http://www.zalrania.com/moved");
			Assert.Equal("Previous model", Answer());
			Stored("goneaway", "http://www.zalrania.com");
			Assert.Equal("Sample model", Answer());
			PortalServer.delayMs = 6000;
			var watch = System.Diagnostics.Stopwatch.StartNew();
			Assert.Equal("Previous model", Answer(8));
			// The portal answers after 6 seconds; an answer within 4.4 to 6 seconds shows the app
			// gave up before the reply and kept the previous model.
			Assert.InRange(watch.Elapsed.TotalSeconds, 4.4, 6);
			PortalServer.delayMs = 0;
			Commands.Execute("network off");
			Assert.Equal("Previous model", Answer());
		}

		[Fact]
		public void ScanScreenOpensDeckAndZalraniaApp()
		{
			StartApp();
			Run("click OnCallZalraniaAppDeckBtn", () => Application.openedURLs.Count == 1);
			Assert.Equal(Interop.zalraniaMobile.playStoreUrl, Application.openedURLs[0]);
			AndroidJavaObject.installedPackages.Add("com.zalrania.player");
			try { Run("click OnCallZalraniaAppDeckBtn", () => Application.openedURLs.Count == 2); }
			finally { AndroidJavaObject.installedPackages.Remove("com.zalrania.player"); }
			Assert.Equal("zalrania://www.modelviewer.example/interrop/com.zalrania.ar", Application.openedURLs[1]);
			Run("click OnAllModelsButton", () => Scene == "Deck");
		}

		[Fact]
		public void NoCameraScreenUntilCameraBack()
		{
			// Also cleared in Dispose, so a failure here cannot leave the camera missing for later
			// tests.
			Environment.SetEnvironmentVariable("UNITY_NO_CAMERA", "1");
			StartApp("noCameraScreen");
			Run("click OnOpenSettingBtn", () => AndroidJavaObject.calls.Any(c => c.Contains("APPLICATION_DETAILS_SETTINGS")));
			Assert.Contains(AndroidJavaObject.calls, c => c.Contains("startActivity"));
			Environment.SetEnvironmentVariable("UNITY_NO_CAMERA", null);
			Assert.True(EngineHost.RunUntil(() => Shown("scanScreen") && CameraPlaying, 2));
		}

		// Camera refused through the native callback, and storage not writable.
		[Fact]
		public void PermissionErrorScreens()
		{
			StartApp();
			Run("send ScanConductor HandleRequestCameraResponse false", () => Shown("noCameraScreen") && !Shown("scanScreen"));
			Run("send ScanConductor HandleRequestCameraResponse true", () => Shown("scanScreen") && CameraPlaying);

			string probe = Path.Combine(StorageManager.sharedCachePath, "ZalraniaGo");
			// A leftover file of that name would stop CreateDirectory; a folder in place of the
			// probe makes storage unwritable.
			File.Delete(probe);
			Directory.CreateDirectory(probe);
			StartApp("storageAccessScreen");
			Assert.False(Shown("scanScreen"));
			Run("click OnOpenSettingBtn", () => AndroidJavaObject.calls.Any(c => c.Contains("APPLICATION_DETAILS_SETTINGS")));
			Directory.Delete(probe);
			// The storage check runs again when the app returns to the foreground.
			Commands.Execute("background");
			Run("foreground", () => Shown("scanScreen") && !Shown("storageAccessScreen"));
		}

		[Fact]
		public void SettingsKeptAndClosedBackToScanning()
		{
			// 245, then 1.5 seconds held on up gives 250, and one down press gives 249.
			PlayerPrefs.SetInt("controllerHeight", 245);
			StartApp();
			Run("click ToSettingsScreen", () => Shown("settingsScreen") && !Shown("scanScreen"));
			Commands.Execute("background");
			Commands.Execute("foreground");
			Assert.True(Shown("settingsScreen") && !Shown("scanScreen"), "the app came back where it was");
			Assert.False(Reader.shouldScan || CameraPlaying);
			var code = Commands.Find("pairingCodeText").GetComponent<Text>();
			Assert.True(EngineHost.RunUntil(() => code.text != "", 3));
			// The pairing code shown must be one the portal registered.
			Assert.True(PortalServer.syncLists.ContainsKey(code.text));

			Commands.Execute("click toggleAutoGaze");
			Assert.Equal(1, PlayerPrefs.GetInt("isAutoGazeEnabled"));
			Assert.Equal("Enabled", Commands.Find("autoGazeEnabledText").GetComponent<Text>().text);
			Commands.Execute("click toggleMagicWindow");
			Assert.True(SettingsValues.isMagicWindowEnabled);

			var height = Commands.Find("heightText").GetComponent<Text>();
			Commands.Execute("press UpdateHeightValue(true)");
			EngineHost.RunFor(1.5);
			Commands.Execute("release UpdateHeightValue(true)");
			Assert.Equal("250", height.text);
			Commands.Execute("press UpdateHeightValue(false)");
			Commands.Execute("release UpdateHeightValue(false)");
			Assert.Equal("249", height.text);
			Assert.Equal(249, PlayerPrefs.GetInt("controllerHeight"));

			Commands.Execute("click OpenGetCardboardLink");
			Assert.Equal("https://vr.google.com/cardboard/get-cardboard/", Application.openedURLs.Single());
			Run("click CloseSettings", () => Shown("scanScreen") && !Shown("settingsScreen") && CameraPlaying && Reader.shouldScan);
		}

		[Fact]
		public void OnboardingStepsThroughCardsBackToScanning()
		{
			StartApp();
			Run("click ToOnboardingScreen", () => Shown("onboardingScreen") && Shown("card1"));
			Assert.False(Shown("scanScreen") || Shown("prevButton") || Reader.shouldScan);
			Run("click nextButton", () => Shown("card2") && !Shown("card1") && Shown("prevButton"));
			Run("click nextButton", () => Shown("card3") && !Shown("nextButton"));
			Run("click prevButton", () => Shown("card2") && Shown("nextButton"));
			Commands.Execute("click nextButton");
			Run("click OnEndOnboarding", () => Shown("scanScreen") && !Shown("onboardingScreen") && Reader.shouldScan);
		}

		// TestDeepLinking as written: a caught model id opens Play again; a link without one leads to the deck.
		[Fact]
		public void DeepLinkOpensPlayForThatModel()
		{
			StartApp();
			// False while no link is pending.
			Assert.False(Deeplinker.TestDeepLinking());
			Run("deeplink zalrania://www.zalrania.com/p/sample", () => Scene == "Play");
			Assert.Equal("https://www.zalrania.com/p/sample", PlayUrl);
			Assert.Equal("sample", Deeplinker.modelId);
			Assert.True(EngineHost.RunUntil(() => Shown("playScreen"), 10), "the linked model is fetched and played");
			Load("Scan");
			// After leaving Play, the caught link opens Play again, exactly once.
			Assert.True(Deeplinker.TestDeepLinking());
			Assert.True(EngineHost.RunUntil(() => Scene == "Play", 3));
			Assert.Equal("https://www.zalrania.com/p/sample", PlayUrl);
			Assert.False(Deeplinker.handlingURLScheme);
			Assert.False(Deeplinker.TestDeepLinking(), "the link was handled once");

			Load("Scan");
			// A link without a model still sets handlingURLScheme, and the next check leads to the
			// deck.
			Run("deeplink zalrania://www.zalrania.com/", () => Deeplinker.handlingURLScheme && Scene == "Play");
			Assert.True(Deeplinker.TestDeepLinking());
			Assert.True(EngineHost.RunUntil(() => Scene == "Deck", 3));
		}

		[Fact]
		public void NewerAppVersionShowsUpdateDialog()
		{
			// 9.0.0 makes the app out of date; Dispose puts the saved version back.
			PortalServer.LatestAppVersion = "9.0.0";
			StartApp();
			Assert.True(EngineHost.RunUntil(() => NativeDialog.last != null, 3));
			Assert.True(NativeDialog.last.shown);
			Assert.Equal("Update required", NativeDialog.last.title);
			Assert.Equal("https://play.google.com/store/apps/details?id=com.zalrania.kubitycardboard", NativeDialog.last.url);
		}
	}
}
