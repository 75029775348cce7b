using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZXing;
using Zalrania.App;
using Zalrania.Deck;
using Zalrania.Player;
using Zalrania.SharedFetcher.Tools;
using Object = UnityEngine.Object;

namespace Zalrania.Tests
{
	public class DeckTests : TestHost
	{
		/// <summary>
		/// An empty behaviour, only there to run fetch coroutines.
		/// </summary>
		sealed class Runner : MonoBehaviour { }

		static DeckManagerUI Ui => Object.FindObjectOfType<DeckManagerUI>();
		static string ModelDir(string id) => StorageManager.GetModelPath(StorageManager.GetModelKey(id));
		static string Title(ModelCard card) => card.transform.Find("modelTitle").GetComponent<Text>().text;
		static Color32[] Shown(Image image) => image.sprite.texture.GetPixels32();
		static void Click(string name) => Commands.Execute("click " + name);
		/// <summary>
		/// Loads finish at the end of a frame, so the scene name is waited for rather than read at
		/// once.
		/// </summary>
		static bool Scene(string name) => EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == name, 10);

		static Color32[] Pixels(byte[] png)
		{
			// The 2 x 2 size is replaced by whatever LoadImage decodes.
			var texture = new Texture2D(2, 2);
			Assert.True(texture.LoadImage(png));
			return texture.GetPixels32();
		}

		// Downloads models (descriptor, snapshots, pack) from the portal stand-in as the Play scene does.
		static void Download(params string[] ids)
		{
			PortalFixture.Use();
			FetchManager.packVersionCompatibility = DeviceInfo.AppPackVersion;
			var runner = new GameObject("fetch").AddComponent<Runner>();
			foreach (string id in ids)
			{
				bool done = false;
				runner.StartCoroutine(Fetch(id, () => done = true));
				// One model at a time, each allowed 15 s; CheckModel confirms it is stored before
				// the next starts.
				Assert.True(EngineHost.RunUntil(() => done, 15));
				Assert.True(FetchManager.CheckModel(id));
			}
			Object.Destroy(runner.gameObject);
		}

		static IEnumerator Fetch(string id, Action done)
		{
			yield return new FetchManager().FetchModel(id, DeviceInfo.GetDefaultEndpointDomain());
			done();
		}

		// The sample model kept on the phone as the app ships it (stored-local: its snapshot is the app's own).
		static void StoreSample()
		{
			Directory.CreateDirectory(ModelDir("sample"));
			// Only the metadata is stored; the snapshot shown for the sample comes from the app's
			// resources.
			File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "SampleModel", "metadata.json"), Path.Combine(ModelDir("sample"), "metadata"));
		}

		static DeckManagerUI OpenDeck(int cards)
		{
			Load("Deck");
			var ui = Ui;
			// Cards are built while the loading screen shows, so both the count and the hidden
			// screen are awaited.
			Assert.True(EngineHost.RunUntil(() => ui.modelCards?.Count == cards && !ui.loadingScreen.activeSelf, 10));
			return ui;
		}

		/// <summary>
		/// The portal is not reached, so the deck is built from stored models only.
		/// </summary>
		static void Offline() => Environment.SetEnvironmentVariable("UNITY_OFFLINE", "1");

		public override void Dispose()
		{
			PortalServer.delayMs = 0;
			AndroidJavaObject.installedPackages.Clear();
			base.Dispose();
		}

		[Fact]
		public void OpenDeckShowsEachModelWithThePortalsUpdates()
		{
			Download("sample", "oldpack");
			// since the download the portal renamed sample, and removed goneaway (a copy of oldpack's files)
			string meta = Path.Combine(ModelDir("sample"), "metadata");
			// The stored title is changed, so the card can only show "Sample model" from the
			// portal's answer.
			File.WriteAllText(meta, File.ReadAllText(meta).Replace("Sample model", "Old title"));
			Directory.CreateDirectory(ModelDir("goneaway"));
			foreach (string f in Directory.GetFiles(ModelDir("oldpack"))) File.Copy(f, Path.Combine(ModelDir("goneaway"), Path.GetFileName(f)));
			meta = Path.Combine(ModelDir("goneaway"), "metadata");
			// The id and key are rewritten, so goneaway is a model of its own that the portal does
			// not know.
			File.WriteAllText(meta, File.ReadAllText(meta).Replace("oldpack\",\"title", "goneaway\",\"title").Replace("KUB_MDLoldpack", "KUB_MDLgoneaway"));

			// A 600 ms portal delay keeps the loading screen up long enough to be seen.
			PortalServer.delayMs = 600;
			Load("Deck");
			var ui = Ui;
			Assert.True(EngineHost.RunUntil(() => ui.loadingScreen.activeSelf, 5));
			// The unknown model still gets a card, three in all.
			Assert.True(EngineHost.RunUntil(() => ui.modelCards?.Count == 3 && !ui.loadingScreen.activeSelf, 10));
			var cards = ui.modelCards.ToDictionary(c => c.modelDescriptor.id);
			Assert.Equal("Sample model", Title(cards["sample"]));
			Assert.False(cards["sample"].lockIcon.activeSelf || cards["sample"].modelNotAvailablePanel.activeSelf);
			Assert.True(cards["oldpack"].lockIcon.activeSelf);
			Assert.True(cards["goneaway"].modelNotAvailablePanel.activeSelf);
			// Images are compared as decoded pixels, not as file bytes.
			Assert.Equal(Pixels(File.ReadAllBytes(Path.Combine(ModelDir("oldpack"), "snapshot"))), Shown(cards["oldpack"].transform.Find("modelSnapshot").GetComponent<Image>()));
		}

		[Fact]
		public void TappingACardOpensItInPlayButNotWhileAMenuIsOpen()
		{
			StoreSample();
			Offline();
			OpenDeck(1);
			Click("DisplayBurgerMenu");
			Click("modelButton");
			EngineHost.RunFor(0.2);
			Assert.Equal("Deck", SceneManager.GetActiveScene().name);
			// A tap low on the screen, away from the menu, closes it; only then does the card open
			// Play.
			Commands.Execute("tap 1000 1850");
			Click("modelButton");
			Assert.True(Scene("Play"));
			Assert.Equal("sample", PlayConductor.modelDescriptor.id);
		}

		[Fact]
		public void BurgerMenuOpensUpwardLowOnTheScreenAndClosesOnATapOutside()
		{
			StoreSample();
			Offline();
			var card = OpenDeck(1).modelCards[0];
			var menu = (RectTransform)card.menuPanel.transform;
			// The position of a menu dropped below the button, to compare after scrolling.
			float dropped = menu.anchoredPosition.y;
			Click("DisplayBurgerMenu");
			Assert.True(card.menuPanel.gameObject.activeSelf);
			// Low on the screen the menu is raised above the button, by its height less 40.
			Assert.Equal(menu.rect.height - 40f, menu.anchoredPosition.y);
			var corners = new Vector3[4];
			menu.GetWorldCorners(corners);
			// World corners 0 and 2 are bottom-left and top-right, so this taps the menu's centre,
			// which must not close it.
			Commands.Execute(FormattableString.Invariant($"tap {(corners[0].x + corners[2].x) / 2} {(corners[0].y + corners[2].y) / 2}"));
			Assert.True(card.menuPanel.gameObject.activeSelf);
			Commands.Execute("tap 1000 1850");
			Assert.False(card.menuPanel.gameObject.activeSelf);
			// Closing the menu also clears the card that opened it.
			Assert.True(DeckManagerUI.modelMenuModelCard == null);

			// scrolled to the upper half, the card drops its menu below the button
			card.transform.position = new Vector3(540, 1500, 0);
			Click("DisplayBurgerMenu");
			Assert.Equal(dropped, menu.anchoredPosition.y);
		}

		[Fact]
		public void ShareShowsTitleHdSnapshotAndQrCodeOfTheLinkAndSendsIt()
		{
			Download("sample");
			// A 3 x 2 image unlike the stored snapshot, so the panel must show the hd file.
			var hd = new Texture2D(3, 2);
			File.WriteAllBytes(Path.Combine(ModelDir("sample"), "snapshot_hd"), hd.EncodeToPNG());
			var ui = OpenDeck(1);
			Click("DisplayBurgerMenu");
			Click("OnSharePressed");
			Assert.True(ui.shareModelPanel.activeSelf);
			Assert.True(DeckManagerUI.modelMenuModelCard == null);
			Assert.Equal("Sample model", ui.shareModelText.text);
			Assert.Equal(hd.GetPixels32(), Shown(ui.shareModelSnapshot));

			var qr = (Texture2D)ui.qrCode.qrRawImage.texture;
			Color32[] px = qr.GetPixels32();
			var gray = new byte[px.Length];
			// GetPixels32 lists rows from the bottom and the reader wants them from the top, so
			// row r goes to height - 1 - r; green serves as grey.
			for (int i = 0; i < px.Length; i++) gray[(qr.height - 1 - i / qr.width) * qr.width + i % qr.width] = px[i].g;
			string link = new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(gray, qr.width, qr.height, RGBLuminanceSource.BitmapFormat.Gray8))?.Text;
			Assert.EndsWith("/p/sample", link);

			Click("NatShare");
			// The shared text starts with "text=", then the link, then " |".
			Assert.StartsWith("text=" + link + " |", NativeSharing.lastShared);
			Click("HideSharePanel");
			Assert.False(ui.shareModelPanel.activeSelf);
		}

		[Fact]
		public void CompanionAppsOpenTheModelOrTheirStorePage()
		{
			StoreSample();
			Offline();
			OpenDeck(1);
			Application.openedURLs.Clear();
			Click("DisplayBurgerMenu");
			// The AR app is not installed, so its store page opens; the VR app is installed next,
			// so its own link opens.
			Click("OnARPressed");
			AndroidJavaObject.installedPackages.Add("com.zalrania.kubitycardboard");
			Click("DisplayBurgerMenu");
			Click("OnVRPressed");
			Click("DisplayBurgerMenu");
			Click("OnMirrorPressed");
			Assert.True(DeckManagerUI.modelMenuModelCard == null);
			Assert.Equal(3, Application.openedURLs.Count);
			Assert.Equal("https://play.google.com/store/apps/details?id=com.zalrania.ar", Application.openedURLs[0]);
			Assert.Equal("kubitycardboard://www.viewer.example/p/sample", Application.openedURLs[1]);
			// The link parameter is URL-encoded, so it is unescaped before comparing; the apn part
			// is checked on the raw URL.
			Assert.StartsWith("https://mirror-link.example/?link=https://www.viewer.example/p/sample&", Uri.UnescapeDataString(Application.openedURLs[2]));
			Assert.Contains("&apn=com.zalrania.kmir", Application.openedURLs[2]);
		}

		[Fact]
		public void RemoveDeletesModelAndPackAndTheLastShowsNoModel()
		{
			Download("sample", "oldpack");
			var ui = OpenDeck(2);
			Click("DisplayBurgerMenu");
			Click("OnRemovePressed");
			// Removing a model also deletes its pack.
			Assert.False(Directory.Exists(ModelDir("sample")) || Directory.Exists(StorageManager.GetPackPath(StorageManager.GetPackKey("sample"))));
			// The card goes away over frames, so its count is waited for.
			Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<ModelCard>().Length == 1, 2));
			Assert.False(ui.noModelErrorPanel.activeSelf);
			Click("DisplayBurgerMenu");
			Click("OnRemovePressed");
			Assert.False(Directory.Exists(ModelDir("oldpack")));
			Assert.True(ui.noModelErrorPanel.activeSelf);
			Assert.Empty(StorageManager.GetInstalledModels());
		}

		[Fact]
		public void OfflineTheDeckShowsTheStoredModels()
		{
			StoreSample();
			Offline();
			var card = OpenDeck(1).modelCards[0];
			Assert.Equal("Sample model", Title(card));
			Assert.False(card.modelNotAvailablePanel.activeSelf);
			Assert.Equal(Pixels(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "SampleModel", "snapshot.png"))), Shown(card.transform.Find("modelSnapshot").GetComponent<Image>()));
		}

		[Fact]
		public void BackReturnsToScan()
		{
			Load("Deck");
			Click("OnBackButtonPressed");
			Assert.True(Scene("Scan"));
		}

		[Fact]
		public void NoModelOffersToScanOne()
		{
			Load("Deck");
			var ui = Ui;
			Assert.True(EngineHost.RunUntil(() => ui.noModelErrorPanel.activeSelf, 5));
			Click("OnNoModelToScanButtonPressed");
			Assert.True(Scene("Scan"));
		}

		[Fact]
		public void NoStorageAccessShowsItsPanelOpensSettingsAndReloadsOnReturn()
		{
			// A data path under a plain file cannot be made into a folder, so the deck finds no
			// storage access.
			string blocker = Path.Combine(Application.persistentDataPath, "file");
			File.WriteAllText(blocker, "");
			// The real path, put back when the user "returns from settings".
			string phone = Application.persistentDataPath;
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(blocker, "phone"));
			Load("Deck");
			var ui = Ui;
			Assert.True(EngineHost.RunUntil(() => ui.noStorageAccessErrorPanel.activeSelf, 5));
			AndroidJavaObject.calls.Clear();
			Click("OnGoToSettingsClick");
			Assert.Contains(AndroidJavaObject.calls, c => c.Contains("android.settings.APPLICATION_DETAILS_SETTINGS"));
			Assert.Contains(AndroidJavaObject.calls, c => c.Contains("startActivity"));

			// the user grants access in the settings and comes back
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", phone);
			Commands.Execute("foreground");
			// Back in the foreground the deck reloads and finds storage but no model.
			Assert.True(EngineHost.RunUntil(() => !ui.noStorageAccessErrorPanel.activeSelf && ui.noModelErrorPanel.activeSelf, 5));
		}
	}
}
