// Deck scene: DeckManager and DeckManagerUI, the deck, loading, no-model, no-storage and share screens, and the ModelCard prefab.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zalrania.Deck;
using Zalrania.Utils.Tools;

namespace Zalrania.Player
{
	public static partial class Scenes
	{
		static void Deck()
		{
			Builder.Add<Camera>("Main Camera").tag = "MainCamera";
			var manager = Builder.Add<DeckManager>("DeckManager");
			var ui = manager.deckManagerUI = Builder.Add<DeckManagerUI>("DeckManagerUI");
			ui.sampleModelSnapshotData = Builder.Asset("SampleModel/snapshot.png");
			(ui.onBack = new UnityEvent()).AddPersistentListener(manager, "ToScanScene");
			(ui.onNoModelToScan = new UnityEvent()).AddPersistentListener(manager, "ToScanScene");
			var canvas = Builder.Canvas();

			// Deck screen: back, refresh and the cards (laid out by the scroll view in the app)
			var deck = Builder.Go("deckScreen", canvas).transform;
			Builder.Buttons(ui, deck, "OnBackButtonPressed", "StartUpdateModelsCoroutine");
			ui.cardContainer = Builder.Go("cardContainer", deck);
			ui.loadingScreen = DeckPanel(canvas, "loadingScreen", "Updating models...");
			Builder.Button("OnNoModelToScanButtonPressed", ui, (ui.noModelErrorPanel = DeckPanel(canvas, "noModelErrorPanel", "No model on this phone yet")).transform, "Scan a model");
			Builder.Button("OnGoToSettingsClick", manager, (ui.noStorageAccessErrorPanel = DeckPanel(canvas, "noStorageAccessErrorPanel", "Zalrania needs access to the storage")).transform, "Go to settings");

			// Share screen: title, HD snapshot, QR code of the model's link, share sheet and close
			var share = (ui.shareModelPanel = Builder.Go("shareModelPanel", canvas, false)).transform;
			ui.shareModelText = Builder.Add<Text>("shareModelText", share);
			ui.shareModelSnapshot = Builder.Add<Image>("shareModelSnapshot", share);
			ui.qrCode = Builder.Add<QRCodeGenerator>("qrCode", share);
			ui.qrCode.qrRawImage = Builder.On<RawImage>(ui.qrCode.gameObject);
			Builder.Buttons(ui, share, "NatShare", "HideSharePanel");

			// ModelCard prefab: an asset outside the scene (kept under an inactive holder), copied into cardContainer
			var holder = new GameObject("Prefabs", typeof(RectTransform));
			holder.SetActive(false);
			var card = ui.modelCardPrefab = Builder.Add<ModelCard>("ModelCard", holder.transform);
			var root = (RectTransform)card.transform;
			root.sizeDelta = new Vector2(1000, 500);
			var actions = Builder.On<DropDownMenuActions>(card.gameObject);
			card.modelButton = Builder.Add<Button>("modelButton", root);
			((RectTransform)card.modelButton.transform).sizeDelta = root.sizeDelta;
			card.modelButton.gameObject.AddComponent<Image>();
			Builder.Set(card, "modelSnapshot", Builder.Add<Image>("modelSnapshot", root));
			Builder.Set(card, "modelTitle", Builder.Add<Text>("modelTitle", root));
			card.lockIcon = Builder.Add<Image>("lockIcon", root, false).gameObject;
			Builder.Add<Text>("status", card.lockIcon.transform).text = "Locked";
			card.modelNotAvailablePanel = Builder.Go("modelNotAvailablePanel", root, false);
			Builder.Add<Text>("status", card.modelNotAvailablePanel.transform).text = "Not available";
			card.notAvailableButton = Builder.Add<Button>("notAvailableButton", card.modelNotAvailablePanel.transform);
			card.menuButton = Builder.Button("DisplayBurgerMenu", card, root).gameObject;
			card.menuButton.transform.localPosition = new Vector3(440, 200, 0);

			// Burger menus: the full one, and the one of a model the portal no longer has
			card.menuPanel = DeckMenu(root, "menuPanel", actions, "OnSharePressed", "OnARPressed", "OnVRPressed", "OnMirrorPressed", "OnRemovePressed");
			card.notAvailableMenuPanel = DeckMenu(root, "notAvailableMenuPanel", actions, "OnRemovePressed");
			AddUiHelpers(canvas);
			AddButtonFillers(holder.transform);
		}

		static GameObject DeckPanel(Transform canvas, string name, string message)
		{
			var panel = Builder.Go(name, canvas, false);
			Builder.Add<Text>("Text", panel.transform).text = message;
			return panel;
		}

		// A menu dropping below its burger button (DisplayBurgerMenu moves it above when the card is low on the screen).
		static Canvas DeckMenu(Transform card, string name, DropDownMenuActions actions, params string[] methods)
		{
			var menu = Builder.Add<Canvas>(name, card, false);
			var rt = (RectTransform)menu.transform;
			rt.sizeDelta = new Vector2(400, 100 * methods.Length);
			rt.anchoredPosition = new Vector2(240, 150 - rt.sizeDelta.y / 2);
			Builder.Buttons(actions, rt, methods);
			return menu;
		}
	}
}
