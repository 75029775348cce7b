using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;
using Xunit;
using Zalrania.App;
using Zalrania.MobileVR;
using Zalrania.MobileVR.Exploration;
using Zalrania.Play;
using Zalrania.Player;
using Zalrania.SharedFetcher.Descriptors;
using Zalrania.Utils.Tools;
using static Zalrania.MobileVR.Explorer.MODE;
using Object = UnityEngine.Object;

namespace Zalrania.Tests
{
	// The Play scene with the sample model (floor 20x20 m at y=0, bounds centre (0,1,0)), explored as a user would.
	public class ExploreTests : TestHost
	{
		static readonly Vector3 centre = new Vector3(0, 1, 0);
		static Explorer Ex => Object.FindObjectOfType<Explorer>();
		static PlayManagerUI Ui => Object.FindObjectOfType<PlayManagerUI>();
		static Transform Cam => Camera.main.transform;
		static InGameButton Btn(string kind) => Commands.Find("Vr" + kind).GetComponent<InGameButton>();
		/// <summary>
		/// Reads a public or private instance field by reflection; a wrong name makes GetField
		/// return null, so the call throws.
		/// </summary>
		static T F<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
		static bool Near(Vector3 a, Vector3 b, float d = 0.05f) => Vector3.Distance(a, b) < d;
		static bool LooksAt(Vector3 p) => Vector3.Angle(Cam.forward, p - Cam.position) < 0.5f;
		// the user turns the phone (or the head, in Cardboard) so that the camera looks that way
		static void Look(Vector3 dir) => Commands.Tilt(Quaternion.Inverse(Cam.parent.rotation) * Quaternion.LookRotation(dir));

		static void Run(string command, Func<bool> until, double seconds = 2)
		{
			Commands.Execute(command);
			Assert.True(EngineHost.RunUntil(until, seconds), command);
		}

		// The floor point under a screen point, where a walker would stand.
		static Vector3 Stand(Vector2 screen)
		{
			// Only upward-facing hits count as floor (normal.y above 0.5, slopes under 60
			// degrees); the eye is then raised by the controller height.
			Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(screen), out RaycastHit hit) && hit.normal.y > 0.5f);
			return hit.point + Vector3.up * SettingsValues.controllerHeight;
		}

		static void Play()
		{
			PortalFixture.Use();
			Load("Dispatcher");
			PlayConductor.LoadPlayScene(JsonUtils.Deserialize<ModelDescriptor>(Builder.Asset("SampleModel/metadata.json").text));
			Assert.True(EngineHost.RunUntil(() => Ex != null && Shown("playModeUI") && LooksAt(centre), 15), "play");
			EngineHost.RunFor(0.6);
		}

		// The finger takes the character out of the walk panel and lifts at p; the drop shadow's alpha over p is returned.
		// (Pointer events come from Unity's input module, which the player has not: the drag event is sent here.)
		static float Drop(Vector2 p)
		{
			// The walk panel is opened only when the character is hidden, so Drop can be called
			// twice in a row.
			if (!Shown("DraggableCharacter")) Run("click OnWalkButton", () => Shown("DraggableCharacter"));
			var character = Commands.Find("DraggableCharacter");
			Input.SetMouse(character.transform.position, true);
			Commands.Execute("press DraggableCharacter");
			Input.SetMouse(p, true);
			// One frame lets the new finger position be read before the drag event reaches the
			// character.
			EngineHost.Frame();
			ExecuteEvents.Execute(character, new PointerEventData(EventSystem.current), ExecuteEvents.dragHandler);
			// Read while the finger is still down; the tests expect 1 over the floor and 0 over
			// the sky.
			float shadow = Ui.draggableCharacterUI.dropShadow.alpha;
			Input.SetMouse(p, false);
			EngineHost.RunFor(0.1);
			return shadow;
		}

		static void Vr()
		{
			// Cardboard needs landscape; in portrait the VR button shows the flip panel instead.
			Commands.Execute("turn landscape");
			Run("click OnVRButton", () => !VRManager.isMagicWindowEnabled && StereoscopyManager.stereoscopyEnabled);
			EngineHost.RunFor(0.6);
		}

		// The Cardboard head turns until the reticle is on the button (the XR stand-in has no head tracking: the pose is set here).
		static void Aim(InGameButton b)
		{
			// The panels follow the camera's yaw, so each turn moves the button; the aim is taken
			// again every frame until the reticle is over it.
			Assert.True(EngineHost.RunUntil(() => { Look(b.transform.position - Cam.position); return b.isOver; }, 3), b.button + " not aimed at");
		}

		/// <summary>
		/// Static input, VR and screen state outlives a test, so everything is set back to a
		/// portrait 1080x1920 phone with no gamepad.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			Environment.SetEnvironmentVariable("UNITY_GAMEPAD", null);
			VRManager.isMagicWindowEnabled = TouchInputManager.inputActive = TouchInputManager.TeleportEnabled = true;
			UnpackerManager.isUsingClay = CameraRaycastManager.isOnVrButton = StereoscopyManager.isActive = false;
			XRSettings.LoadDeviceByName("None");
			Input.SetTouches();
			Input.SetMouse(Vector3.zero, false);
			Input.acceleration = Vector3.down;
			Input.SetAxis("Android_LeftStickX", 0);
			Input.SetAxis("Android_LeftStickY", 0);
			// In portrait, 540 960 is the screen centre; in landscape it is 960 540.
			Screen.SetResolution(1080, 1920, true);
			Screen.orientation = ScreenOrientation.Portrait;
		}

		[Fact]
		public void FreeSpinTurnsZoomsAndResets()
		{
			Play();
			Vector3 first = Cam.position;
			float d0 = Vector3.Distance(first, centre);
			Commands.Execute("drag 300 1000 800 900");
			Assert.True(LooksAt(centre) && Vector3.Distance(Cam.position, first) > 5, "drag turns around the model");
			// A drag orbits at a constant distance from the centre.
			Assert.Equal(d0, Vector3.Distance(Cam.position, centre), 2);
			// Fingers spread from 200 to 300 px, a ratio of 1.5, so the distance shrinks by 1.5:
			// 12 m becomes 8 m.
			Commands.Execute("pinch 540 960 200 300");
			float d1 = Vector3.Distance(Cam.position, centre);
			Assert.InRange(d1, d0 / 1.5f * 0.95f, d0 / 1.5f * 1.05f);
			Commands.Execute("tap 540 960");
			// The second tap of a pair makes a double tap, which halves the distance.
			Run("tap 540 960", () => Math.Abs(Vector3.Distance(Cam.position, centre) - d1 / 2) < 0.01f);
			EngineHost.RunFor(0.6);
			Commands.Execute("tap 540 960");
			// Another double tap returns to d0, the distance before the pinch, not to d1.
			Run("tap 540 960", () => Math.Abs(Vector3.Distance(Cam.position, centre) - d0) < 0.01f);
			Commands.Execute("click BurgerMenu");
			Run("click OnResetButton", () => Near(Cam.position, first) && LooksAt(centre));
		}

		[Fact]
		public void TourVisitsEachSceneThenFreeSpins()
		{
			Play();
			// First tour scene; the camera moves there over up to 4 s.
			Run("click OnTourButton", () => Near(Cam.position, new Vector3(0, 1.6f, -8)) && Vector3.Angle(Cam.forward, new Vector3(0, -0.1f, 0.995f)) < 0.5f, 4);
			Assert.Equal(TOUR, Ex.GetMode());
			Assert.True(Shown("tourModeUI"));
			// With no input, the tour moves on to its second scene within 5 s.
			Assert.True(EngineHost.RunUntil(() => Near(Cam.position, new Vector3(7, 3, 2)) && Vector3.Angle(Cam.forward, new Vector3(-0.93f, -0.27f, -0.25f)) < 0.5f, 5), "second scene");
			Run("click OnBackButton", () => Ex.GetMode() == SPIN && LooksAt(centre) && Shown("playModeUI"));
			Vector3 free = Cam.position;
			EngineHost.RunFor(2.5);
			// Once the camera is back in free spin, the tour must not move it again.
			Assert.True(Near(Cam.position, free), "the tour goes on after free");
		}

		[Fact]
		public void WalkDropsTheCharacterOnTheFloorAndTapsMoveIt()
		{
			Play();
			Vector3 spin = Cam.position;
			// Over the sky the shadow stays hidden and the explorer neither changes mode nor moves
			// the camera.
			Assert.Equal(0, Drop(new Vector2(540, 1500)));
			Assert.True(Ex.GetMode() == SPIN && Near(Cam.position, spin), "dropped on the sky");
			// Taken before the drop, since the camera moves after it and the same screen point
			// would hit elsewhere.
			Vector3 stand = Stand(new Vector2(540, 700));
			Assert.Equal(1, Drop(new Vector2(540, 700)));
			Assert.Equal(WALK, Ex.GetMode());
			Assert.True(Near(Cam.position, stand) && Math.Abs(Cam.forward.y) < 0.01f, "stands on the floor, looking ahead");
			// Taken from the walker's view, before the tap moves it.
			stand = Stand(new Vector2(540, 300));
			Run("tap 540 300", () => Near(Cam.position, stand));
		}

		[Fact]
		public void DraggingTheCharacterOnScreenDropsTheWalker()
		{
			Play();
			Run("click OnWalkButton", () => Shown("DraggableCharacter"));
			// Both taken while the camera is still in spin, before either drag.
			Vector3 from = Commands.Find("DraggableCharacter").transform.position, stand = Stand(new Vector2(540, 700));
			Run($"drag {from.x} {from.y} 540 1500", () => Logged("Explorer >> Drop >> No floor under"));
			Run("click OnWalkButton", () => Shown("DraggableCharacter"));
			Run($"drag {from.x} {from.y} 540 700", () => Ex.GetMode() == WALK && Near(Cam.position, stand));
		}

		[Fact]
		public void ClayButtonSwitchesLookAndIconBack()
		{
			Play();
			var unpacker = Object.FindObjectOfType<UnpackerManager>().unpacker;
			var icon = F<Image>(Ui, "clayIcon");
			Commands.Execute("click BurgerMenu");
			Commands.Execute("click OnClayButton");
			Assert.True(UnpackerManager.isUsingClay && icon.sprite == F<Sprite>(Ui, "clayOn"));
			// Clay gives every renderer a clay or alpha material.
			Assert.All(unpacker.renderers, r => Assert.Contains(r.sharedMaterial.name, new[] { "clay", "alpha" }));
			Commands.Execute("click OnClayButton");
			Assert.True(!UnpackerManager.isUsingClay && icon.sprite == F<Sprite>(Ui, "clayOff"));
			// Turning clay off puts back each renderer's own stored material, index for index.
			for (int i = 0; i < unpacker.renderers.Count; i++) Assert.Same(unpacker.materials[i], unpacker.renderers[i].sharedMaterial);
		}

		[Fact]
		public void TimeSliderTurnsTheSun()
		{
			Play();
			Light sun = Object.FindObjectOfType<SunManager>().sun;
			Commands.Execute("slider timeOfDaySlider 12");
			// At 12 the sun points straight down, with soft shadows.
			Assert.True(sun.transform.forward.y < -0.9f && Math.Abs(sun.transform.forward.x) < 0.01f && sun.intensity > 0.7f && sun.shadows == LightShadows.Soft, "noon");
			Commands.Execute("slider timeOfDaySlider 7");
			Assert.True(sun.transform.forward.x < -0.8f && sun.transform.forward.y < 0, "morning light goes west");
			Commands.Execute("slider timeOfDaySlider 23");
			// At 23 the sun gives no light and casts no shadows.
			Assert.True(sun.intensity == 0 && sun.shadows == LightShadows.None, "night");
		}

		[Fact]
		public void CardboardAsksLandscapeAndBackLeaves()
		{
			Play();
			Commands.Execute("drag 540 1200 540 700");
			Vector3 ahead = Cam.forward;
			Commands.Execute("tilt 0 30 0");
			Assert.Equal(30, Vector3.Angle(ahead, Cam.forward), 0);
			Commands.Execute("click OnVRButton");
			Assert.True(Shown("vrFlipPanel") && !StereoscopyManager.stereoscopyEnabled, "portrait asks to turn the phone");
			Commands.Execute("turn landscape");
			Assert.True(EngineHost.RunUntil(() => !VRManager.isMagicWindowEnabled && StereoscopyManager.stereoscopyEnabled && !Shown("vrFlipPanel"), 2), "turned: Cardboard");
			EngineHost.RunFor(0.6);
			Commands.Execute("tilt 0 0 0");
			// In Cardboard, a level phone gives a level view with no roll.
			Assert.True(Vector3.Angle(Cam.forward, Vector3.ProjectOnPlane(Cam.forward, Vector3.up)) < 0.5f && Math.Abs(Cam.right.y) < 0.01f, "a level head sees level");
			Assert.False(Shown("panelBackground"));
			// a menu with one background image left unset still deploys
			Object.FindObjectOfType<DeployMenu>().helpBackgroundImage = null;
			// Looking down 50 degrees deploys the menu and pauses stereoscopy.
			Run("tilt 50 0 0", () => Shown("panelBackground") && !StereoscopyManager.isActive);
			// The first back leaves Cardboard for magic window; the second leaves Play for Scan.
			Run("back", () => VRManager.isMagicWindowEnabled && XRSettings.loadedDeviceName == "None" && Shown("playModeUI"));
			Run("back", () => SceneManager.GetActiveScene().name == "Scan", 3);
		}

		[Fact]
		public void VrButtonsHighlightAndPressByTapPadOrGaze()
		{
			Play();
			Vr();
			var panel = F<GameObject>(Object.FindObjectOfType<DeployMenu>(), "panelBackground");
			Assert.False(panel.activeSelf);
			// Pitch 60 degrees down, yaw unchanged.
			Look(Quaternion.Euler(60, Cam.eulerAngles.y, 0) * Vector3.forward);
			Assert.True(EngineHost.RunUntil(() => panel.activeSelf && !StereoscopyManager.isActive, 2), "looking down deploys the menu");

			Aim(Btn("Tour"));
			Assert.True(Btn("Tour").outline.activeSelf && !Btn("Free").isOver && Btn("Tour").transform.localScale.x > 1);
			// In landscape, a tap at 960 540 presses the button under the reticle.
			Run("tap 960 540", () => Ex.GetMode() == TOUR && Btn("Tour").buttonSelected && Shown("tourCanvas"));
			Assert.True(EngineHost.RunUntil(() => Near(Cam.position, new Vector3(0, 1.6f, -8)), 4));
			Aim(Btn("Walk"));
			Run("pad Android_A", () => Ex.GetMode() == WALK && Math.Abs(Cam.position.y - SettingsValues.controllerHeight) < 0.01f);

			SettingsValues.isAutoGazeEnabled = true;
			Aim(Btn("Free"));
			// With auto gaze, keeping the reticle on the button presses it after a while; it is
			// switched off again so later aims do not press.
			Assert.True(EngineHost.RunUntil(() => { Look(Btn("Free").transform.position - Cam.position); return Ex.GetMode() == SPIN; }, 3), "gaze");
			SettingsValues.isAutoGazeEnabled = false;
			Vector3 spin = Cam.position;

			Aim(Btn("Walk"));
			// Walk from spin in Cardboard shows the walk alert, and the mode stays SPIN.
			Run("tap 960 540", () => Shown("walkAlert"));
			Assert.Equal(SPIN, Ex.GetMode());
			Aim(Btn("Help"));
			Run("tap 960 540", () => Shown("vrHelp") && Btn("Help").buttonSelected);
			Aim(Btn("Menu"));
			Run("tap 960 540", () => UnpackerManager.isUsingClay && Btn("Menu").buttonSelected);
			Commands.Execute("stick Android_LeftStickX 1");
			EngineHost.RunFor(0.3);
			Commands.Execute("stick Android_LeftStickX 0");
			// Full stick for 0.3 s moves the camera more than 1 m.
			Assert.False(Near(Cam.position, spin, 1));
			Aim(Btn("Reset"));
			Run("tap 960 540", () => Near(Cam.position, spin));
		}

		[Fact]
		public void GamepadStartHelpsAndStickWalks()
		{
			// Set before Play so the scene starts with a gamepad present.
			Environment.SetEnvironmentVariable("UNITY_GAMEPAD", "Gamepad");
			Play();
			Vr();
			Assert.True(Shown("vrHelpSpinAND") && !Shown("vrOnboarding"), "Cardboard with a gamepad shows its help");
			Run("back", () => VRManager.isMagicWindowEnabled && Shown("playModeUI"));
			Commands.Execute("turn portrait");
			Run("pad Android_Menu", () => Shown("helpPanelFree"));
			Drop(new Vector2(540, 700));
			Assert.Equal(WALK, Ex.GetMode());
			Vector3 from = Cam.position, ahead = Vector3.ProjectOnPlane(Cam.forward, Vector3.up);
			Commands.Execute("stick Android_LeftStickY 1");
			EngineHost.RunFor(1);
			Commands.Execute("stick Android_LeftStickY 0");
			Vector3 walked = Cam.position - from;
			// Full stick for 1 s walks 1.2 to 1.8 m, about 1.5 m/s, level and along the horizontal
			// forward.
			Assert.True(walked.y == 0 && walked.magnitude > 1.2f && walked.magnitude < 1.8f && Vector3.Angle(walked, ahead) < 1, "walked " + walked);
		}

		[Fact]
		public void ShakeFrameFreezeAndFollowingPanels()
		{
			Play();
			int shakes = 0;
			Object.FindObjectOfType<ShakeInputManager>().onShake.AddListener(() => shakes++);
			EngineHost.RunFor(0.3);
			// A phone held still raises no shake.
			Assert.Equal(0, shakes);
			Commands.Execute("shake");
			Assert.True(shakes > 0);

			var frozen = Commands.Find("FrozenFrame").GetComponent<RawImage>();
			Assert.Equal(0, frozen.color.a); // in magic window the gyro sets the camera each frame
			Vr();
			// Frozen: a render texture is shown and the camera draws only layers 0 and 5 (mask
			// 33).
			Assert.True(EngineHost.RunUntil(() => frozen.color.a == 1 && frozen.texture is RenderTexture && Camera.main.cullingMask == (1 << 5 | 1), 2), "a still view freezes");
			Look(Quaternion.Euler(10, 40, 0) * Vector3.forward);
			EngineHost.Frame();
			// A mask of -1 is every layer.
			Assert.True(frozen.color.a == 0 && Camera.main.cullingMask == -1, "a moving view thaws");
			// The VR panels follow the camera's yaw to within 1 degree.
			Assert.Equal(0, Mathf.DeltaAngle(Commands.Find("VrPanels").transform.eulerAngles.y, Cam.eulerAngles.y), 1);
		}
	}
}
