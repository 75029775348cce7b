// The Play scene: PlayConductor's screens, PlayManager and its UI, the model root, the exploration rig and inputs.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalrania.App;
using Zalrania.Fetch.UI;
using Zalrania.MobileVR;
using Zalrania.MobileVR.Exploration;
using Zalrania.Play;
using Zalrania.Utils.Tools;

namespace Zalrania.Player
{
	public static partial class Scenes
	{
		/// <summary>
		/// Builds the Play scene in order: managers, then the main canvas and its screens, the
		/// effects canvas, the camera rig, inputs and the VR interface. References a component
		/// needs to point at a particular object are set explicitly.
		/// </summary>
		static void Play()
		{
			// the phone held level (VRManager, and the headset in Cardboard, turn the camera by the gyro)
			Commands.Tilt(Quaternion.identity);
			var conductor = Builder.Add<PlayConductor>("PlayConductor");
			conductor.defaultModelSnapshot = Builder.Asset("SampleModel/snapshot.png");
			Builder.Add<PlayManager>("PlayManager");
			var ui = Builder.Add<PlayManagerUI>("PlayManagerUI");
			var unpacker = Builder.Add<UnpackerManager>("UnpackerManager");
			// Built with no parent, so the model root has a plain Transform and sits outside any
			// canvas.
			unpacker.modelRoot = Builder.Go("Model").transform;
			Builder.Add<Analyser>("Analyser");
			Builder.Add<NativeSharing>("NativeSharing");
			// The canvas comes before every panel because Panel casts its object's transform to
			// RectTransform, and that cast only holds under a UI parent.
			var canvas = Builder.Canvas();

			// loading and password screens
			var loading = conductor.loadingScreen = Panel("loadingScreen", canvas);
			// The loading and password UI scripts sit on root objects of their own; only the
			// fields they are given point into the screens.
			var lm = Builder.Add<LoadingManagerUI>("LoadingManagerUI");
			lm.ed_BGImage = Full(Builder.Add<Image>("snapshot", loading.transform));
			lm.ed_progress = Builder.Add<Text>("progress", loading.transform);
			var pw = Builder.Add<PasswordManagerUI>("PasswordManagerUI");
			var pws = (conductor.passwordScreen = Panel("passwordScreen", canvas)).transform;
			// The three password steps are children of passwordScreen, and all of them start
			// inactive.
			pw.m_antechamberScreen = Panel("antechamber", pws);
			pw.m_askScreen = Panel("askPassword", pws);
			pw.m_successScreen = Panel("passwordSuccess", pws);
			var ask = pw.m_askScreen.transform;
			pw.m_passwordInput = Builder.Add<InputField>("password", ask);
			// The wrong-password line exists from the start but stays hidden.
			pw.m_wrongPasswordText = Label("wrongPassword", ask, "Wrong password").gameObject;
			pw.m_wrongPasswordText.SetActive(false);
			// Confirming goes to the password UI, while cancelling goes to the conductor.
			Builder.Button("OnConfirmPasswordBtn", pw, ask, "OK");
			Builder.Button("HandleDiscardPassword", conductor, ask, "Cancel");
			Builder.Button("OnAntechamberBtn", pw, pw.m_antechamberScreen.transform, "Enter password");
			Builder.Button("OnDismissPassword", conductor, pw.m_antechamberScreen.transform, "Cancel");

			// play screen (own canvas: `show` lists its panels)
			var play = (conductor.playScreen = Panel("playScreen", canvas)).transform;
			play.gameObject.AddComponent<Canvas>();
			// A nested canvas needs its own raycaster for its buttons to receive pointer events.
			play.gameObject.AddComponent<GraphicRaycaster>();
			var onboarding = (conductor.onboardingScreen = Panel("onboardingScreen", canvas)).transform;
			// each onboarding a sequence of pages: a line and a button to the next
			foreach (var (f, lines) in new[] {
				("spinOnboarding", new[] { "Drag to turn around the model", "Pinch to zoom", "Double tap to zoom in and out", "Tour visits the model's scenes", "Walk: drop the character onto the model" }),
				("tourOnboarding", new[] { "The tour goes from scene to scene", "Back returns to free spin" }),
				("walkDropOnboarding", new[] { "Drag the character onto the floor" }),
				("walkOnboarding", new[] { "Drag to look around", "Tap the floor to go there" }) })
			{
				// Each sequence is stored in the PlayManagerUI field that has its name and starts
				// inactive; Set returns it for the page loop.
				var sequence = Builder.Set(ui, f, Builder.Add<OnboardingSequence>(f, onboarding, false));
				foreach (var line in lines)
				{
					// Every page is named page and every button on it Next, so click Next reaches
					// the last active one and Next#2 the second.
					var page = Builder.Go("page", sequence.transform).transform;
					Label("text", page, line);
					Builder.Button("Next", sequence, page, "Next");
				}
			}

			// error screens, each with its return button
			foreach (var e in new[] { ("wrongQRCodeErrorScreen", "Wrong QR code"), ("modelNotFoundErrorScreen", "Model not found or removed"),
				("noNetworkErrorScreen", "No network"), ("notEnoughStorageErrorScreen", "Not enough storage"), ("somethingWrongErrorScreen", "Something went wrong") })
			{
				// The screen name doubles as the conductor's field name, so a name with no
				// matching field makes Set throw.
				var s = Builder.Set(conductor, e.Item1, Panel(e.Item1, canvas)).transform;
				Label("message", s, e.Item2);
				// All five return buttons share one name; a #n suffix picks among the active ones.
				Builder.Button("OnErrorReturnBtn", conductor, s, "Back");
			}

			Builder.Set(ui, "modelName", Builder.Add<Text>("modelName", play));
			Builder.Set(ui, "backButton", Builder.Button("OnBackButton", ui, play, "Back").gameObject);
			// Kept so that the burger button's listener can hide the help button.
			var help = Builder.Set(ui, "helpButton", Builder.Button("OnHelpButton", ui, play, "?").gameObject);
			var slider = ui.timeOfDayValueSlider = Builder.Add<Slider>("timeOfDaySlider", play);
			// The range runs from 0 to 24, with minValue left at its default, and the value starts
			// at 14.
			slider.maxValue = 24;
			slider.value = 14;
			// The listener is added after the initial value is set, so that assignment does not
			// call OnTimeChanged during the build.
			slider.onValueChanged.AddPersistentListener(ui, "OnTimeChanged");
			// The same slider fills two fields: the Slider one above and this GameObject one.
			Builder.Set(ui, "timeOfDaySlider", slider.gameObject);
			Builder.Set(ui, "watermarkLabel", Label("watermarkLabel", play, "Zalrania").gameObject);

			// free mode: walk, tour, VR, photo and the burger menu (share, reset, clay)
			var free = Builder.Set(ui, "playModeUI", Panel("playModeUI", play)).transform;
			var walkBtn = Builder.Button("OnWalkButton", ui, free, "Walk");
			// These are the button's own Image and, through GetComponentInChildren, the Text child
			// that Builder.Button made for the label.
			Builder.Set(ui, "walkIcon", walkBtn.GetComponent<Image>());
			Builder.Set(ui, "walkIconText", walkBtn.GetComponentInChildren<Text>());
			Builder.Button("OnTourButton", ui, free, "Tour");
			Builder.Button("OnVRButton", ui, free, "VR");
			Builder.Button("OnPhotoBtn", ui, free, "Photo");
			var menu = Builder.Set(ui, "dropMenu", Panel("dropMenu", play));
			var menuRect = Builder.Set(ui, "dropMenuRect", (RectTransform)menu.transform);
			// The menu is 360 by 400, with its centre 340 right of and 700 above the play screen's
			// centre under default anchors.
			menuRect.sizeDelta = new Vector2(360, 400);
			menuRect.anchoredPosition = new Vector2(340, 700);
			var burger = Builder.Add<Button>("BurgerMenu", free);
			burger.gameObject.AddComponent<Image>();
			// This button is not named after a handler: its runtime listener opens the drop menu
			// and hides the help button, and click BurgerMenu reaches it.
			burger.onClick.AddListener(() => { menu.SetActive(true); help.SetActive(false); });
			Builder.Button("OnShareButton", ui, menu.transform, "Share");
			Builder.Button("OnResetButton", ui, menu.transform, "Reset");
			var clayBtn = Builder.Button("OnClayButton", ui, menu.transform, "Clay");
			Builder.Set(ui, "clayIcon", clayBtn.GetComponent<Image>());
			Builder.Set(ui, "clayIconText", clayBtn.GetComponentInChildren<Text>());
			Builder.Set(ui, "normalTextColor", Color.white);
			Builder.Set(ui, "highlightTextColor", new Color(0.2f, 0.6f, 1f, 1f));

			// tour, walk (the character is pressed or dragged out of the walk panel onto the model)
			Label("title", Builder.Set(ui, "tourModeUI", Panel("tourModeUI", play)).transform, "Tour");
			var walk = Builder.Set(ui, "walkModeUI", Panel("walkModeUI", play)).transform;
			var character = ui.draggableCharacterUI = Builder.Add<DraggableCharacterUI>("DraggableCharacter", walk);
			// Alpha 0 makes the character invisible, but its Image still takes raycasts, so a drag
			// that starts on it still finds it.
			character.GetComponent<CanvasGroup>().alpha = 0;
			character.gameObject.AddComponent<Image>();
			character.dropShadow = Builder.Add<CanvasGroup>("dropShadow", character.transform);
			character.dropShadow.alpha = 0;
			character.dropShadow.gameObject.AddComponent<Image>();
			Label("hint", walk, "Drag the character (DraggableCharacter) onto the model");
			var cg = character.gameObject;
			// Several entries share an event type and run in order: pointer down calls OnWalkDrag
			// then ToWalkFirstPerson, and begin drag calls the character's OnBeginDrag then
			// OnWalkDrag.
			Builder.Trigger(cg, EventTriggerType.PointerDown, ui, "OnWalkDrag");
			Builder.Trigger(cg, EventTriggerType.PointerDown, ui, "ToWalkFirstPerson");
			Builder.Trigger(cg, EventTriggerType.BeginDrag, character, "OnBeginDrag");
			Builder.Trigger(cg, EventTriggerType.BeginDrag, ui, "OnWalkDrag");
			Builder.Trigger(cg, EventTriggerType.Drag, ui, "OnWalkDrag");
			// a drag that ends puts the character back in the walk panel, to be dragged again
			var home = character.transform.localPosition;
			// triggers.Last() is the EndDrag entry just added, so the reset listener runs on the
			// same event as OnWalkDrop.
			Builder.Trigger(cg, EventTriggerType.EndDrag, ui, "OnWalkDrop").triggers.Last().callback.AddListener(_ => character.transform.localPosition = home);

			// help panels, turn-your-phone panel
			foreach (var f in new[] { "helpPanelFree", "helpPanelTour", "helpPanelWalk", "vrFlipPanel" })
				Builder.Button("OnHelpBackButton", ui, Builder.Set(ui, f, Panel(f, play)).transform, "Back");

			// share panel: the model's QR code and the share sheet
			var share = Builder.Set(ui, "sharePanel", Panel("sharePanel", play)).transform;
			var qr = Builder.Add<QRCodeGenerator>("qrCode", share);
			qr.qrRawImage = qr.gameObject.AddComponent<RawImage>();
			Builder.Button("OnNativeShareBtn", ui, share, "Share link");
			Builder.Button("OnShareBackBtn", ui, share, "Back");

			// photo: logo, flash, photo panel, saved label, storage denied
			var photo = Builder.Set(ui, "photoPanel", Panel("photoPanel", play)).transform;
			var visual = Builder.Set(ui, "photoVisualContainer", Panel("photoVisualContainer", photo));
			Builder.Set(ui, "photoVisual", Builder.Add<SnapshotVisualManager>("photoVisual", visual.transform));
			Builder.Button("OnPhotoPanelSaveBtn", ui, photo, "Save");
			Builder.Button("OnPhotoShareBtn", ui, photo, "Share");
			Builder.Button("OnPhotoDeleteBtn", ui, photo, "Delete");
			Builder.Set(ui, "zalraniaLogo", Panel("zalraniaLogo", play));
			// The inactive full-screen flash image is shared: PlayManagerUI gets it here and
			// PhotoManagerUI gets it below.
			var flash = Builder.Set(ui, "flashOverlay", Full(Builder.Add<Image>("flashOverlay", play, false)));
			Label("label", Builder.Set(ui, "saveLabelContainer", Panel("saveLabelContainer", play)).transform, "Photo saved");
			var denied = Builder.Set(ui, "photoDeniedPanel", Panel("photoDeniedPanel", play));
			// The storage-denied panel fills two fields at once.
			Builder.Set(ui, "photoStorageError", denied);
			Label("message", denied.transform, "No access to photos");
			Builder.Button("OnOpenSettingBtn", conductor, denied.transform, "Settings");
			Builder.Set(Builder.Add<PhotoManagerUI>("PhotoManagerUI"), "flashOverlay", flash);

			// screen effects: the frozen frame behind, the fade in front
			var fx = Builder.Canvas("Effects");
			// Builder.Canvas finds the existing event system for this second canvas and adds none.
			var frozen = Full(Builder.Add<RawImage>("FrozenFrame", fx));
			frozen.color = new Color(1, 1, 1, 0);
			var fade = Full(Builder.Add<Image>("Fade", fx));
			fade.color = new Color(0, 0, 0, 0);
			// Both images start fully transparent and are not raycast targets, so though
			// screen-sized they never catch a tap.
			frozen.raycastTarget = fade.raycastTarget = false;

			// camera rig: Explorer → VRManager's camera pivot → Main Camera
			var explorer = Builder.Add<Explorer>("Explorer");
			// The rig is the Explorer's own transform, the root of the chain described above.
			explorer.rig = explorer.transform;
			var vr = Builder.Add<VRManager>("VRManager");
			vr.cameraPivot = Builder.Go("CameraPivot", explorer.transform).transform;
			var cam = Builder.Add<Camera>("Main Camera", vr.cameraPivot);
			cam.tag = "MainCamera";
			// One camera, tagged MainCamera so that Camera.main returns it, serves both VRManager
			// and Explorer.
			vr.mainCam = explorer.mainCamera = cam;
			vr.magicWindowCanvas = canvas.gameObject;
			var ssao = Builder.On<AmplifyOcclusionEffect>(cam.gameObject);
			var cube = Builder.Add<CubeRenderer>("CubeRenderer");
			cube.SSAO = ssao;
			cube.ZalraniaCubed = Shader.Find("ZalraniaCubed");
			cube.skyMaterial = new Material(Shader.Find("Zalrania/Sky"));
			// A single fade image serves both the explorer and the cube renderer.
			explorer.fadeImage = cube.fadeImage = fade;
			var freezer = Builder.On<FrameFreezer>(cam.gameObject);
			Builder.Set(freezer, "cameraObject", cam);
			Builder.Set(freezer, "rawImage", frozen);
			// These private fields are set by name; the tracked transforms run from the camera up
			// to the rig root.
			Builder.Set(freezer, "renderTextureOnlyScripts", new MonoBehaviour[] { ssao });
			Builder.Set(freezer, "trackedTransforms", new[] { cam.transform, vr.cameraPivot, explorer.transform });
			var sun = Builder.Add<SunManager>("SunManager");
			sun.sun = Builder.Add<Light>("Sun");
			sun.sun.type = LightType.Directional;
			sun.sun.gameObject.AddComponent<Sunshine.Sunshine>();

			// inputs
			var touch = Builder.Add<TouchInputManager>("TouchInputManager");
			Builder.Add<InputManager>("InputManager").explorer = explorer;
			Builder.Add<EscapeButtonManager>("EscapeButtonManager");
			var shake = Builder.Add<ShakeInputManager>("ShakeInputManager");
			// The shake manager gets the main canvas's raycaster and the event system that
			// Builder.Canvas made.
			Builder.Set(shake, "graphicRaycaster", canvas.GetComponent<GraphicRaycaster>());
			Builder.Set(shake, "eventSystem", UnityEngine.Object.FindObjectOfType<EventSystem>());

			// VR: the reticle in front of the camera (gaze); the buttons below the view, brought up by DeployMenu
			var reticle = Builder.Add<Canvas>("Reticle", cam.transform);
			reticle.renderMode = RenderMode.WorldSpace;
			// The reticle sits two units in front of the camera; at scale 0.002, 500 canvas units
			// span one world unit.
			reticle.transform.localPosition = new Vector3(0, 0, 2);
			reticle.transform.localScale = Vector3.one * 0.002f;
			var gaze = Builder.On<GazeInputManager>(reticle.gameObject);
			gaze.reticleBorder = Builder.Add<Image>("reticleBorder", reticle.transform);
			// Gazing notifies the touch input manager's OnGaze.
			gaze.onGaze.AddPersistentListener(touch, "OnGaze");
			ui.reticle = reticle.gameObject;
			// The VR button manager starts inactive.
			var raycast = Builder.Add<CameraRaycastManager>("VrButtonManager", null, false);
			raycast.reticle = reticle.transform;
			var deploy = Builder.On<DeployMenu>(raycast.gameObject);
			// One pivot fills both VRManager's and DeployMenu's fields, 10 units below and 7 ahead
			// of the button manager.
			var pivot = vr.vrUiPivot = deploy.CanvasPivot = Builder.Go("CanvasPivot", raycast.transform).transform;
			pivot.localPosition = new Vector3(0, -10, 7);
			var vrui = Builder.Add<Canvas>("VRUI", pivot);
			vrui.renderMode = RenderMode.WorldSpace;
			vrui.transform.localRotation = Quaternion.Euler(55, 0, 0);
			// At scale 0.01 the 900 by 200 canvas spans 9 by 2 world units, tilted 55 degrees
			// about x.
			vrui.transform.localScale = Vector3.one * 0.01f;
			((RectTransform)vrui.transform).sizeDelta = new Vector2(900, 200);
			raycast.raycaster = vrui.gameObject.AddComponent<GraphicRaycaster>();
			deploy.panelBackground = Builder.Go("panelBackground", vrui.transform, false);
			// Each entry in kinds must match an InGameButton.BUTTONS name, or Enum.Parse throws.
			// Each entry in fields is a prefix of DeployMenu's field names, e.g. reset gives
			// resetBackgroundImage, resetIconImage and resetText.
			string[] kinds = { "Menu", "Reset", "Free", "Walk", "Tour", "Help" }, fields = { "deck", "reset", "free", "walk", "tour", "help" };
			var buttons = new InGameButton[6];
			for (int i = 0; i < 6; i++)
			{
				var bg = Builder.Add<Image>("Vr" + kinds[i], vrui.transform);
				bg.gameObject.layer = LayerMask.NameToLayer("VRUI");
				bg.rectTransform.sizeDelta = new Vector2(120, 120);
				// x = (i - 2.5) * 140 centres the row, running from -350 for i = 0 to 350 for i =
				// 5 and leaving 20 between buttons 120 wide.
				bg.rectTransform.anchoredPosition = new Vector2((i - 2.5f) * 140, 0);
				var b = buttons[i] = Builder.On<InGameButton>(bg.gameObject);
				b.button = (InGameButton.BUTTONS)Enum.Parse(typeof(InGameButton.BUTTONS), kinds[i]);
				b.background = bg;
				Builder.Set(deploy, fields[i] + "BackgroundImage", bg);
				Builder.Set(deploy, fields[i] + "IconImage", Builder.Add<Image>("Icon", bg.transform));
				Builder.Set(deploy, fields[i] + "Text", Label("Text", bg.transform, kinds[i]));
			}
			// By index: 0 Menu, 2 Free (also set as currentActivatedButton), 3 Walk, 4 Tour and 5
			// Help; Reset, at index 1, goes to no PlayManagerUI field.
			ui.clayVrButton = buttons[0];
			ui.freeButton = ui.currentActivatedButton = buttons[2];
			ui.walkButton = buttons[3];
			ui.tourButton = buttons[4];
			ui.helpVrButton = buttons[5];
			var panels = Builder.Add<FollowCameraRotation>("VrPanels", raycast.transform).transform;
			// Five inactive panels sit under the FollowCameraRotation object, each stored in the
			// PlayManagerUI field that has its name.
			foreach (var f in new[] { "walkAlert", "vrOnboarding", "tourCanvas", "vrHelp", "vrHelpTour" })
				Builder.Set(ui, f, Builder.Go(f, panels, false));
			foreach (var os in new[] { "IOS", "AND" })
			{
				// This fills fields like vrHelpTourIOS and vrHelpSpinAND, one inactive object per
				// mode and platform.
				var p = Builder.Set(ui, "helpPivot" + os, Builder.Go("helpPivot" + os, raycast.transform));
				foreach (var m in new[] { "Tour", "Walk", "Spin" })
					Builder.Set(ui, "vrHelp" + m + os, Builder.Go("vrHelp" + m + os, p.transform, false));
			}
			// These run last, once every object above exists.
			AddUiHelpers(canvas, false);
			AddPlayHelpers(ui, canvas);
			// a full-screen UI panel, inactive unless said
			GameObject Panel(string name, Transform parent, bool active = false)
			{
				// The panel is sized to the screen at build time; the cast below needs a UI
				// parent, which every caller passes.
				var go = Builder.Go(name, parent, active);
				((RectTransform)go.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
				return go;
			}
			T Full<T>(T graphic) where T : Graphic
			{
				graphic.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
				return graphic;
			}
			Text Label(string name, Transform parent, string text)
			{
				var t = Builder.Add<Text>(name, parent);
				// Returns the Text component, so callers can take its gameObject or store it in a
				// field.
				t.text = text;
				return t;
			}
		}
	}
}
