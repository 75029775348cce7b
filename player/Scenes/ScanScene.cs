// Scan scene: ScanConductor and its managers, the scan, settings, onboarding and error screens with their buttons.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalrania.App;
using Zalrania.GUI;
using Zalrania.Scan;
using Zalrania.Utils.Tools;
using Zalrania.Utils.UI;

namespace Zalrania.Player
{
	public static partial class Scenes
	{
		/// <summary>
		/// Builds the Scan scene's objects and wires their references. RegisterAll registers it
		/// under "Scan", so it runs between Builder.Begin and Builder.WireAll.
		/// </summary>
		static void Scan()
		{
			// Tagged MainCamera so Camera.main finds it.
			Builder.Add<Camera>("Main Camera").tag = "MainCamera";
			var conductor = Builder.Add<ScanConductor>("ScanConductor");
			conductor.analyser = Builder.Go("Analyser").AddComponent<Analyser>();
			Builder.Add<VersionManager>("VersionManager");
			var scanManager = Builder.Add<ScanManager>("ScanManager");
			// The QR code reader is added on the ScanManager's own object, and its reference is
			// handed to the manager.
			var reader = Builder.On<QRCodeReader>(scanManager.gameObject);
			scanManager.qrCodeReader = reader;
			// The sample model's metadata and snapshot reach the conductor through Builder.Asset,
			// by path.
			conductor.sampleModelMetadata = Builder.Asset("SampleModel/metadata.json");
			conductor.sampleModelSnapshot = Builder.Asset("SampleModel/snapshot.png");
			var canvas = Builder.Canvas();

			// Scan screen: the camera view, the local model button, settings, onboarding, deck and app buttons
			var scan = conductor.scanScreen = Builder.Go("scanScreen", canvas, false);
			reader.cameraView = Builder.Add<RawImage>("cameraView", scan.transform);
			conductor.noCameraBackground = Builder.Go("noCameraBackground", scan.transform, false);
			var ui = Builder.Add<ScanManagerUI>("ScanManagerUI", scan.transform);
			ui.m_localModelBtn = Builder.Button("OnLocalModelButton", conductor, scan.transform);
			// The local model button starts hidden. Its snapshot image and text are its children,
			// so they show and hide with it.
			ui.m_localModelBtn.gameObject.SetActive(false);
			ui.m_localModelSnapshot = Builder.Add<Image>("m_localModelSnapshot", ui.m_localModelBtn.transform, false);
			ui.m_localModelText = Builder.Add<Text>("m_localModelText", ui.m_localModelBtn.transform);
			// Four more conductor buttons share the scan screen with the camera view.
			Builder.Buttons(conductor, scan.transform, "ToSettingsScreen", "ToOnboardingScreen", "OnAllModelsButton", "OnCallZalraniaAppDeckBtn");

			// Error screens: back to scanning, or to the app's system settings for a permission
			conductor.noNetworkScreen = ScanError(canvas, "noNetworkScreen", conductor, "OnErrorReturnBtn", "No network");
			// Each error screen is one message and one button. Camera and storage access open
			// settings through OnOpenSettingBtn, and the other five return through
			// OnErrorReturnBtn.
			conductor.noCameraScreen = ScanError(canvas, "noCameraScreen", conductor, "OnOpenSettingBtn", "No camera access");
			conductor.somethingWrongScreen = ScanError(canvas, "somethingWrongScreen", conductor, "OnErrorReturnBtn", "Something went wrong");
			conductor.wrongQrcodeScreen = ScanError(canvas, "wrongQrcodeScreen", conductor, "OnErrorReturnBtn", "Wrong QR code");
			conductor.storageScreen = ScanError(canvas, "storageScreen", conductor, "OnErrorReturnBtn", "Not enough storage");
			conductor.storageAccessScreen = ScanError(canvas, "storageAccessScreen", conductor, "OnOpenSettingBtn", "No storage access");
			conductor.modelNotFoundScreen = ScanError(canvas, "modelNotFoundScreen", conductor, "OnErrorReturnBtn", "Model not found");

			// Settings screen: the manager shows and hides its own object
			var settingsGo = conductor.settingsScreen = Builder.Go("settingsScreen", canvas, false);
			// SettingsManager sits on the settings screen object itself.
			var settings = Builder.On<SettingsManager>(settingsGo);
			// Only the auto-gaze toggle is kept in a field. The magic-window toggle is reached
			// only through its listener.
			settings.toggleAutoGaze = ScanToggle(settingsGo.transform, "toggleAutoGaze", settings, "UpdateAutoGazeValue", "Auto gaze");
			ScanToggle(settingsGo.transform, "toggleMagicWindow", settings, "UpdateMagicWindowValue", "Magic window");
			// The controller height row holds the height text and two held buttons, decrease first
			// and then increase.
			var height = Builder.Go("controllerHeight", settingsGo.transform).transform;
			settings.heightText = Builder.Add<Text>("heightText", height);
			ScanHeightButton(height, settings, false);
			ScanHeightButton(height, settings, true);
			settings.pairingCodeText = Builder.Add<Text>("pairingCodeText", settingsGo.transform);
			Builder.Buttons(settings, settingsGo.transform, "OpenGetCardboardLink", "CloseSettings");

			// Onboarding screen: cards stepped with previous/next, the last one ends the onboarding
			var onboardingGo = conductor.onboardingScreen = Builder.Go("onboardingScreen", canvas, false);
			var onboarding = Builder.On<OnboardingManager>(onboardingGo);
			var cards = onboarding.onboardingCards = Builder.Add<CardUiManager>("onboardingCards", onboardingGo.transform);
			// Card panels and titles are matched by index, so the two arrays must have the same
			// length.
			var panels = new GameObject[3];
			string[] titles = { "Scan the QR code of a 3D model", "Explore it with your fingers", "Put your phone in a Cardboard viewer" };
			for (int i = 0; i < panels.Length; i++)
			{
				panels[i] = Builder.Go("card" + (i + 1), cards.transform, false);
				Builder.Add<Text>("Text", panels[i].transform).text = titles[i];
			}
			// The "Start" button on the last card ends the onboarding.
			Builder.Button("OnEndOnboarding", onboarding, panels[panels.Length - 1].transform, "Start");
			// The card manager's panels and navigation buttons are set through Builder.Set by
			// field name.
			Builder.Set(cards, "panels", panels);
			Builder.Set(cards, "prevButton", ScanPlain("prevButton", cards.transform));
			Builder.Set(cards, "nextButton", ScanPlain("nextButton", cards.transform));
			// AddUiHelpers runs last because it collects buttons and toggles from the canvas as
			// they are at call time; anything added after it would get no filler or label
			// equalizer.
			AddUiHelpers(canvas);
		}

		/// <summary>
		/// Makes one error screen under the canvas, with a message text and a single button whose
		/// handler name and target are passed in, and returns it for the conductor's field.
		/// </summary>
		static GameObject ScanError(Transform canvas, string name, Component target, string button, string message)
		{
			var screen = Builder.Go(name, canvas, false);
			Builder.Add<Text>("Text", screen.transform).text = message;
			Builder.Button(button, target, screen.transform);
			return screen;
		}

		// A toggle whose inspector-wired listener hands the toggle itself to the handler.
		static Toggle ScanToggle(Transform parent, string name, Component target, string method, string label)
		{
			var toggle = Builder.Add<Toggle>(name, parent);
			// An Image on the toggle itself gives it a target graphic to tint.
			toggle.targetGraphic = toggle.gameObject.AddComponent<Image>();
			// The persistent listener passes the toggle itself to the named handler.
			toggle.onValueChanged.AddPersistentListener(target, method, toggle);
			Builder.Add<Text>("Label", toggle.transform).text = label;
			return toggle;
		}

		// Held button: pointer down starts the repeating change, pointer up stops it.
		static void ScanHeightButton(Transform parent, SettingsManager settings, bool positive)
		{
			// The direction is part of the name, so positive false gives
			// "UpdateHeightValue(false)".
			var button = ScanPlain("UpdateHeightValue(" + (positive ? "true" : "false") + ")", parent);
			var trigger = button.gameObject.AddComponent<EventTrigger>();
			var down = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
			// Pointer down calls UpdateHeightValue with the direction, and the pointer-up trigger
			// below calls OnPointerUp.
			down.callback.AddPersistentListener(settings, "UpdateHeightValue", positive);
			trigger.triggers.Add(down);
			Builder.Trigger(button.gameObject, EventTriggerType.PointerUp, settings, "OnPointerUp");
		}

		/// <summary>
		/// A plain button with its own Image. Because it has a Graphic, AddButtonFillers leaves it
		/// alone.
		/// </summary>
		static Button ScanPlain(string name, Transform parent)
		{
			var button = Builder.Add<Button>(name, parent);
			button.gameObject.AddComponent<Image>();
			return button;
		}
	}
}
