using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;
using Xunit;
using ZXing;
using ZXing.Common;
using Zalrania.App;
using Zalrania.Fetch.UI;
using Zalrania.Player;
using Zalrania.SharedFetcher.Descriptors;
using Zalrania.Utils.Tools;
using Object = UnityEngine.Object;

namespace Zalrania.Tests
{
	// The Play scene of the player: fetch, loading, password, errors, play screen, share, photo, help, leaving.
	public class PlayTests : TestHost
	{
		const string Portal = "http://www.zalrania.com/p/";

		/// <summary>
		/// Every test starts on Scan after the Dispatcher ran, so the fetch settings are in place
		/// before any Play load.
		/// </summary>
		public PlayTests()
		{
			PortalFixture.Use();
			// Share checks expect exactly one entry, so entries from earlier tests are dropped
			// here.
			NativeSharing.shared.Clear();
			VRManager.isMagicWindowEnabled = true;
			// the app's start: Dispatcher sets the fetch settings and opens Scan
			Load("Dispatcher");
			Assert.True(Wait(() => Scene == "Scan", 5));
		}

		static string Scene => SceneManager.GetActiveScene().name;
		static T Get<T>(string name) where T : Component => Commands.Find(name).GetComponent<T>();
		static void Click(string name) => Commands.Click(Commands.Find(name));
		/// <summary>
		/// Returns false on timeout rather than throwing; every caller asserts the result.
		/// </summary>
		static bool Wait(Func<bool> condition, double seconds = 10) => EngineHost.RunUntil(condition, seconds);

		static void EnterPlay(string id = "sample", string from = null)
		{
			if (from != null) Load(from);
			PlayConductor.LoadPlayScene(Portal + id);
			// 15 seconds, because the model is fetched and unpacked before the play UI appears.
			Assert.True(Wait(() => Shown("playModeUI"), 15));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void LoadsTheModelAndEntersPlay(bool scanned)
		{
			// Starts in Cardboard with magic window off, so the end checks show that Play turns
			// magic window on and unloads the VR device.
			XRSettings.LoadDeviceByName("Cardboard");
			VRManager.isMagicWindowEnabled = false;
			if (scanned) PlayConductor.LoadPlayScene(Portal + "sample");
			else
			{
				// the Scan scene's sample model button: the stored-local descriptor
				var sample = JsonUtils.Deserialize<ModelDescriptor>(Builder.Asset("SampleModel/metadata.json").text);
				// The descriptor's pack points at the bundled pack in streaming assets, so nothing
				// is downloaded.
				sample.packKey = Application.streamingAssetsPath + "/DefaultModel";
				PlayConductor.LoadPlayScene(sample);
			}
			var texts = new List<string>();
			Sprite snapshot = null;
			Assert.True(Wait(() =>
			{
				var loading = Object.FindObjectOfType<LoadingManagerUI>();
				// Keeps each new progress text once, in order, and skips empty text, which
				// float.Parse would reject.
				if (loading != null && loading.ed_progress.text != "" && texts.LastOrDefault() != loading.ed_progress.text) texts.Add(loading.ed_progress.text);
				// The last sprite seen while the background is visible is the snapshot that gets
				// compared.
				if (loading != null && loading.ed_BGImage.gameObject.activeInHierarchy) snapshot = loading.ed_BGImage.sprite;
				return Shown("playModeUI");
			}, 15));

			// The 4x4 size is only a start; LoadImage resizes the texture to the PNG.
			var served = new Texture2D(4, 4);
			Assert.True(served.LoadImage(File.ReadAllBytes(Path.Combine(PortalServer.DataDir, "files", "snapshots", "sample"))));
			Assert.Equal(served.GetPixels32(), snapshot.texture.GetPixels32());
			// "12%", "55%", "100%" give [12, 55, 100]: at least three steps, never going down,
			// ending at 100.
			var progress = texts.Select(t => float.Parse(t.TrimEnd('%'))).ToList();
			Assert.True(progress.Count > 2, string.Join(" ", texts));
			Assert.Equal(progress.OrderBy(p => p), progress);
			Assert.Equal(100, progress.Last());
			Assert.Equal("Sample model", Get<Text>("modelName").text);
			Assert.False(Shown("loadingScreen"));
			var root = Object.FindObjectOfType<UnpackerManager>().modelRoot;
			Assert.Null(root.parent);
			Assert.NotEmpty(root.GetComponentsInChildren<MeshRenderer>());
			Assert.Equal("sample", PlayerPrefs.GetString("lastModelId"));
			// The switch to magic window may come a little after the play UI, so it gets up to 2
			// seconds.
			Assert.True(Wait(() => VRManager.isMagicWindowEnabled, 2));
			Assert.Equal("None", XRSettings.loadedDeviceName);
			// Only the link path logs scan_success; the local sample must not.
			Assert.Equal(scanned, Logged("scan_success"));
		}

		[Fact]
		public void PasswordIsAskedAgainUntilItIsRight()
		{
			PlayConductor.LoadPlayScene(Portal + "secret");
			Assert.True(Wait(() => Shown("askPassword")));
			Assert.True(TouchScreenKeyboard.visible);
			// Kept to show that confirming closes this keyboard and a wrong password opens a new
			// one.
			var first = TouchScreenKeyboard.last;

			Commands.Execute("type password 0000");
			Click("OnConfirmPasswordBtn");
			Assert.False(first.active);
			Assert.True(Wait(() => TouchScreenKeyboard.last != first && Shown("askPassword") && Shown("wrongPassword")));
			Assert.True(TouchScreenKeyboard.visible);
			Assert.False(Shown("playScreen"));

			Commands.Execute("type password 1234");
			Click("OnConfirmPasswordBtn");
			Assert.True(Wait(() => Shown("playModeUI"), 15));
			Assert.Equal("Secret model", Get<Text>("modelName").text);
		}

		// Each fetch error shows its screen; its return button (or the password's discard) goes back where the user came from.
		[Theory]
		[InlineData("abc", "wrongQRCodeErrorScreen", "Deck", "OnErrorReturnBtn")]
		[InlineData("nosuchmodel", "modelNotFoundErrorScreen", "Scan", "OnErrorReturnBtn")]
		[InlineData("goneaway", "modelNotFoundErrorScreen", "Deck", "OnErrorReturnBtn")]
		[InlineData("sample", "noNetworkErrorScreen", "Scan", "OnErrorReturnBtn")]
		[InlineData("sample", "notEnoughStorageErrorScreen", "Deck", "OnErrorReturnBtn")]
		[InlineData("oldpack", "somethingWrongErrorScreen", "Scan", "OnErrorReturnBtn")]
		[InlineData("secret", "askPassword", "Deck", "HandleDiscardPassword")]
		public void FetchErrorShowsItsScreenAndReturns(string id, string screen, string from, string button)
		{
			if (screen == "noNetworkErrorScreen") Commands.Execute("network off");
			if (screen == "notEnoughStorageErrorScreen")
			{
				// a file where the model's folder should go: nothing can be written there
				Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "cache"));
				// The folder name is the model key, "KUB_MDL" plus the id, e.g. KUB_MDLsample.
				File.WriteAllText(Path.Combine(Application.persistentDataPath, "cache", "KUB_MDL" + id), "");
			}
			// The scene loaded first is the one the return button must lead back to.
			Load(from);
			PlayConductor.LoadPlayScene(Portal + id);
			Assert.True(Wait(() => Shown(screen)));
			Assert.False(Shown("loadingScreen"));
			Assert.False(Shown("playScreen"));
			// The network comes back before returning, so the return itself does not depend on it.
			Commands.Execute("network on");
			Click(button);
			Assert.True(Wait(() => Scene == from, 2));
		}

		[Theory]
		[InlineData("click OnBackButton")]
		[InlineData("back")]
		public void LeavingPlayReturnsToThePreviousScene(string command)
		{
			EnterPlay(from: "Deck");
			// A background and foreground round trip must keep the user in Play.
			Commands.Execute("background");
			Commands.Execute("foreground");
			Assert.True(Logged("PlayManager >> HandleAppReturnFromBackground"));
			Assert.Equal("Play", Scene);
			Commands.Execute(command);
			Assert.True(Wait(() => Scene == "Deck", 2));
		}

		[Fact]
		public void ShareButtonOpensTheSharePanelAndSheet()
		{
			EnterPlay();
			Click("BurgerMenu");
			Click("OnShareButton");
			Assert.True(Wait(() => NativeSharing.shared.Count == 1, 2));
			Assert.True(Shown("sharePanel"));
			Assert.False(Shown("OnHelpButton"), "no help button over the share panel");
			Assert.StartsWith("text=https://models.example/p/sample |", NativeSharing.lastShared);
			var qr = (Texture2D)Get<RawImage>("qrCode").texture;
			// RGB24 needs three bytes per pixel with alpha dropped, e.g. 256x256 pixels give
			// 196608 bytes.
			var rgb = qr.GetPixels32().SelectMany(c => new[] { c.r, c.g, c.b }).ToArray();
			var code = new ZXing.QrCode.QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(rgb, qr.width, qr.height, RGBLuminanceSource.BitmapFormat.RGB24))));
			Assert.Equal(Portal + "sample", code.Text);
			Assert.True(Logged("Analytics >> event >> share model_id=sample"));
			Click("OnShareBackBtn");
			Assert.True(Wait(() => !Shown("sharePanel"), 1));
		}

		static void TakePhoto()
		{
			bool flashed = false;
			Click("OnPhotoBtn");
			// The flash may be gone before the panel shows, so once it is seen it stays counted.
			Assert.True(Wait(() => (flashed |= Shown("flashOverlay")) && Shown("photoPanel"), 5));
		}

		[Fact]
		public void PhotoIsTakenThenDeletedSavedOrShared()
		{
			EnterPlay();
			string pictures = Path.Combine(Application.persistentDataPath, "Pictures", "Zalrania");
			TakePhoto();
			var shot = Commands.Find("photoVisual").GetComponentInChildren<Image>().sprite.texture;
			Assert.Equal((Screen.width, Screen.height), (shot.width, shot.height));
			Assert.All(shot.GetPixels32(), c => Assert.Equal(new Color32(0, 0, 0, 255), c));
			Click("OnPhotoDeleteBtn");
			Assert.True(Wait(() => !Shown("photoPanel") && Shown("playModeUI"), 1));
			// The folder may not exist at all; either way, deleting must leave no picture.
			Assert.False(Directory.Exists(pictures) && Directory.GetFiles(pictures).Length > 0);

			TakePhoto();
			Click("OnPhotoPanelSaveBtn");
			Assert.True(Shown("saveLabelContainer"));
			string saved = Assert.Single(Directory.GetFiles(pictures, "ZalraniaArPicture_*.png"));
			var png = new Texture2D(4, 4);
			Assert.True(png.LoadImage(File.ReadAllBytes(saved)));
			Assert.Equal(Screen.height, png.height);
			Assert.True(Wait(() => !Shown("photoPanel"), 1));

			TakePhoto();
			Click("OnPhotoShareBtn");
			Assert.True(Wait(() => NativeSharing.shared.Count == 1, 1));
			// Sharing writes its own file next to the saved one; Single requires exactly one new
			// file.
			string shared = Directory.GetFiles(pictures).Except(new[] { saved }).Single();
			Assert.Contains("| file=" + shared + " |", NativeSharing.lastShared);
			Assert.True(Logged("Analytics >> event >> share_photo model_id=sample"));
		}

		[Fact]
		public void PhotoWithoutLibraryAccessShowsStorageDenied()
		{
			EnterPlay();
			// Permission.granted is shared by all tests, so the finally block always restores it.
			Permission.granted.Remove(Permission.ExternalStorageWrite);
			try
			{
				Click("OnPhotoBtn");
				// A fixed half second, not a wait, so the check also covers a photo panel or flash
				// that would appear late.
				EngineHost.RunFor(0.5);
				Assert.True(Shown("photoDeniedPanel"));
				Assert.False(Shown("photoPanel") || Shown("flashOverlay"));
				Click("OnOpenSettingBtn");
				Assert.True(Wait(() => !Shown("photoDeniedPanel") && Shown("playModeUI"), 2));
			}
			finally
			{
				Permission.granted.Add(Permission.ExternalStorageWrite);
			}
		}

		[Fact]
		public void HelpShowsTheModesPanelAndMenuHidesOnTapOutside()
		{
			EnterPlay();
			Assert.False(Shown("watermarkLabel"));
			foreach (var page in new[] { "Drag to turn", "Pinch", "Double tap", "Tour", "Walk" })
			{
				Assert.StartsWith(page, Commands.Find("spinOnboarding").GetComponentInChildren<Text>().text);
				Click("Next");
			}
			// After the last page the onboarding has no text left.
			Assert.Null(Commands.Find("spinOnboarding").GetComponentInChildren<Text>());
			Click("BurgerMenu");
			Commands.Execute("tap 880 1660");
			Assert.True(Shown("dropMenu"));
			Commands.Execute("tap 540 300");
			Assert.True(Wait(() => !Shown("dropMenu"), 1));

			Click("OnHelpButton");
			Assert.True(Wait(() => Shown("helpPanelFree"), 1));
			// One more short run so the help button's hiding has taken effect.
			EngineHost.RunFor(0.1);
			Assert.False(Shown("OnHelpButton"), "no help button over the help");
			Click("OnHelpBackButton");
			Assert.True(Wait(() => !Shown("helpPanelFree"), 1));
			Click("OnTourButton");
			Assert.True(Wait(() => Shown("tourModeUI"), 1));
			Click("OnHelpButton");
			Assert.True(Wait(() => Shown("helpPanelTour"), 1));
			Assert.False(Shown("helpPanelFree"));
			Click("OnHelpBackButton");
			Assert.True(Wait(() => !Shown("helpPanelTour"), 1));
		}
	}
}
