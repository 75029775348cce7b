/*
 * Drives the camera rig in three modes from touch drags, pinches, taps and gamepad sticks. Spin
 * orbits the bounds centre at a distance fitted to the camera's field of view. Walk keeps the eye
 * at controller height above a floor found by downward raycasts. Tour glides between the
 * metadata's points of view. Each mode places the rig through its own Apply method, adding
 * focusYaw and levelling the rotation when magic window is off. Integer tokens stop a running zoom
 * or tour once a newer one starts, and mode changes stop them too.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalrania.App;
using Zalrania.Fetch;
using Zalrania.Play;
using Zalrania.MobileVR.Exploration;

namespace Zalrania.MobileVR
{
	// Moves the camera rig (parent of VRManager's camera pivot): free spin around the model, tour of its scenes, walk on its floors.
	public class Explorer : MonoBehaviour
	{
		public enum MODE
		{
			SPIN,
			TOUR,
			WALK
		}

		public Transform rig;
		public Camera mainCamera;
		public UnpackerManager unpackerManager;
		public TouchInputManager touchInputManager;
		public CubeRenderer cubeRenderer;
		public Image fadeImage;
		public Vector3 defaultRotation = new Vector3(20f, 0f, 0f);
		public float rotateSpeed = 0.25f;
		public float padRotateSpeed = 90f;
		public float walkSpeed = 1.5f;
		public Color skyTop = new Color(0.55f, 0.75f, 0.95f, 1f);
		public Color skyBottom = new Color(0.95f, 0.95f, 0.95f, 1f);
		public Color claySkyTop = new Color(0.85f, 0.85f, 0.85f, 1f);
		public Color claySkyBottom = new Color(0.6f, 0.6f, 0.6f, 1f);

		/// <summary>
		/// Mode at start; OnModelBounds repositions the rig only while this is still spin.
		/// </summary>
		MODE mode = MODE.SPIN;
		/// <summary>
		/// A placeholder 2-unit cube, used for framing until the first unpack reports real bounds.
		/// </summary>
		Bounds bounds = new Bounds(Vector3.zero, Vector3.one * 2f);
		Vector3 target;
		float yaw;
		float pitch;
		float distance = 4f;
		float defaultDistance = 4f;
		/// <summary>
		/// Yaw offset added to every mode's rig rotation. The recentring methods set it to minus
		/// the head's yaw, so the current gaze counts as straight ahead.
		/// </summary>
		float focusYaw;
		Vector3 viewTarget;
		Vector3 walkFloor;
		float walkYaw;
		float walkPitch;
		Vector3 tourPos;
		Quaternion tourRot = Quaternion.identity;
		/// <summary>
		/// Each start of a tour or zoom takes a new token value, and a coroutine keeps running only
		/// while its own token is still current.
		/// </summary>
		int tourToken;
		int zoomToken;

		Camera Cam
		{
			get { return mainCamera != null ? mainCamera : Camera.main; }
		}

		int LayerMaskModel
		{
			get
			{
				int transparent = LayerMask.NameToLayer("ModelTransparent");
				// Raycasts skip the ModelTransparent layer, so translucent parts neither block
				// walking nor count as floor. If that layer is missing (NameToLayer gives -1),
				// every layer is hit.
				return transparent < 0 ? ~0 : ~(1 << transparent);
			}
		}

		void Start()
		{
			if (rig == null)
			{
				rig = transform;
			}
			if (touchInputManager == null)
			{
				touchInputManager = FindObjectOfType<TouchInputManager>();
			}
			if (fadeImage == null && cubeRenderer != null)
			{
				fadeImage = cubeRenderer.fadeImage;
			}
			if (unpackerManager != null)
			{
				unpackerManager.onUnpackComplete.AddListener(OnModelBounds);
			}
			if (touchInputManager != null)
			{
				touchInputManager.onSingleFingerTap.AddListener(OnTap);
			}
			// Framing is set up before any model arrives, so the rig starts in a sensible place
			// around the placeholder bounds.
			SetFraming(bounds);
			ResetFreePosition(false);
		}

		void OnModelBounds(Bounds modelBounds)
		{
			Debug.Log("Explorer >> OnModelBounds >> " + modelBounds);
			SetFraming(modelBounds);
			// In walk or tour, a new model only updates the framing and the rig stays where it is.
			if (mode == MODE.SPIN)
			{
				ResetFreePosition(false);
			}
		}

		void SetFraming(Bounds modelBounds)
		{
			bounds = modelBounds;
			// Radius is floored at 0.05 so an empty model doesn't put the camera at zero distance.
			// For example, extents (1,1,1) give a radius of 1.732. With a 60° field of view, sin
			// 30° is 0.5, so the default distance is 1.2 × 1.732 / 0.5, about 4.16.
			float radius = Mathf.Max(bounds.extents.magnitude, 0.05f);
			float fov = Cam != null ? Cam.fieldOfView : 60f;
			defaultDistance = 1.2f * radius / Mathf.Sin(0.5f * fov * Mathf.Deg2Rad);
		}

		void Update()
		{
			DeviceTouch touch = touchInputManager != null ? touchInputManager.Device : null;
			float dx = 0f, dy = 0f, pinch = 0f;
			bool doubleTap = false;
			if (touch != null)
			{
				dx = touch.GetRotateX();
				dy = touch.GetRotateY();
				pinch = touch.GetPinch();
				doubleTap = touch.OnDoubleTap();
				// While zooming, or while IsFire(1) is true, only the pinch passes, so a
				// two-finger pinch doesn't also turn the view.
				if (touch.IsZooming || touch.IsFire(1))
				{
					dx = dy = 0f;
				}
				// a finger that starts on a draggable UI element (the walk character) moves it, not the view
				if (Input.touchCount == 0) uiDrag = false;
				else if (Input.GetTouch(0).phase == TouchPhase.Began) uiDrag = OverDraggableUI(Input.GetTouch(0).position);
				// Touch input is cut entirely when input is off, when magic window is off (the
				// head then steers), or when the finger began on a draggable UI element.
				if (!TouchInputManager.inputActive || !VRManager.isMagicWindowEnabled || uiDrag)
				{
					dx = dy = pinch = 0f;
					doubleTap = false;
				}
			}

			if (mode == MODE.SPIN)
			{
				if (dx != 0f || dy != 0f || pinch != 0f)
				{
					yaw += dx * rotateSpeed;
					pitch = Mathf.Clamp(pitch - dy * rotateSpeed, -80f, 80f);
					// Pinch adds to a zoom factor of defaultDistance / distance, clamped to 1/3 to
					// 10. With a default of 4 at distance 4, a pinch of 0.5 gives a factor of 1.5
					// and a distance of about 2.67; the limits are distances of 12 and 0.4.
					float zoom = Mathf.Clamp(defaultDistance / distance + pinch, 1f / 3f, 10f);
					distance = defaultDistance / zoom;
					ApplyOrbit();
				}
				if (doubleTap)
				{
					// Double tap halves the distance while it is above 60% of the default, and
					// otherwise returns to the default. With a default of 4, one tap takes it from
					// 4 to 2, and since 2 is below 2.4, the next tap goes back to 4.
					float to = distance > defaultDistance * 0.6f ? distance * 0.5f : defaultDistance;
					Debug.Log("Explorer >> Update >> Double tap zoom >> " + to);
					StartCoroutine(ZoomCoroutine(to, ++zoomToken));
				}
			}
			else if (mode == MODE.WALK && (dx != 0f || dy != 0f))
			{
				// Walk drags turn the view with the opposite sign from spin, so dragging moves the
				// look rather than the model.
				walkYaw -= dx * rotateSpeed;
				walkPitch = Mathf.Clamp(walkPitch + dy * rotateSpeed, -80f, 80f);
				ApplyWalk();
			}
		}

		bool uiDrag;

		static bool OverDraggableUI(Vector2 position)
		{
			if (EventSystem.current == null) return false;
			var hits = new List<RaycastResult>();
			EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = position }, hits);
			return hits.Exists(h => ExecuteEvents.GetEventHandler<IBeginDragHandler>(h.gameObject) != null);
		}

		IEnumerator ZoomCoroutine(float to, int token)
		{
			float from = distance;
			// A 0.3 s eased zoom that stops as soon as a newer zoom starts or the mode leaves
			// spin.
			for (float t = 0f; t < 1f && token == zoomToken && mode == MODE.SPIN; t += Time.deltaTime / 0.3f)
			{
				distance = Mathf.Lerp(from, to, Mathf.SmoothStep(0f, 1f, t));
				ApplyOrbit();
				yield return null;
			}
			// The final snap applies only if this zoom is still the current one, so a cancelled
			// zoom leaves the distance to its successor.
			if (token == zoomToken && mode == MODE.SPIN)
			{
				distance = to;
				ApplyOrbit();
			}
		}

		// Gamepad: in spin the sticks turn around the model, in walk the left stick walks and the right one turns.
		public void PadMove(Vector2 move, Vector2 look)
		{
			if (move == Vector2.zero && look == Vector2.zero)
			{
				return;
			}
			float dt = Time.deltaTime;
			if (mode == MODE.SPIN)
			{
				// In spin both sticks turn the view, so their inputs are summed.
				Vector2 turn = move + look;
				yaw -= turn.x * padRotateSpeed * dt;
				pitch = Mathf.Clamp(pitch + turn.y * padRotateSpeed * dt, -80f, 80f);
				ApplyOrbit();
			}
			else if (mode == MODE.WALK)
			{
				Transform view = Cam != null ? Cam.transform : rig;
				// Movement follows the view's heading, flattened onto the ground plane, so looking
				// down doesn't slow or sink the walk.
				Vector3 forward = Vector3.ProjectOnPlane(view.forward, Vector3.up).normalized;
				Vector3 right = Vector3.ProjectOnPlane(view.right, Vector3.up).normalized;
				WalkBy((forward * move.y + right * move.x) * walkSpeed * dt);
				walkYaw += look.x * padRotateSpeed * dt;
				ApplyWalk();
			}
		}

		void WalkBy(Vector3 delta)
		{
			// Near-zero steps are dropped, which also avoids normalising a zero vector.
			if (delta.sqrMagnitude < 1e-8f)
			{
				return;
			}
			RaycastHit hit;
			Vector3 eye = walkFloor + Vector3.up * SettingsValues.controllerHeight;
			// A ray at eye height checks the step plus a 0.3 margin. Any hit cancels the whole
			// step, so walls stop the walker rather than letting it slide along them.
			if (Physics.Raycast(eye, delta.normalized, out hit, delta.magnitude + 0.3f, LayerMaskModel))
			{
				return;
			}
			Vector3 floor;
			// The floor is searched from half a unit above the destination, so a step up of under
			// half a unit is climbed. If no floor is found, the position stays unchanged.
			if (FindFloor(walkFloor + delta + Vector3.up * 0.5f, out floor))
			{
				walkFloor = floor;
			}
		}

		bool FindFloor(Vector3 from, out Vector3 floor)
		{
			RaycastHit hit;
			floor = from;
			if (Physics.Raycast(from, Vector3.down, out hit, Mathf.Infinity, LayerMaskModel))
			{
				floor = hit.point;
				return true;
			}
			return false;
		}

		bool FindDrop(Vector3 screenPoint, out Vector3 point)
		{
			point = Vector3.zero;
			if (Cam == null)
			{
				return false;
			}
			RaycastHit hit;
			Ray ray = Cam.ScreenPointToRay(screenPoint);
			if (!Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMaskModel))
			{
				return false;
			}
			// Only upward-facing hits count, with normal y above 0.5 (slopes under 60°). The floor
			// is then re-found from just above the hit point, so the drop lands on the surface
			// below it.
			return hit.normal.y > 0.5f && FindFloor(hit.point + Vector3.up * 0.05f, out point);
		}

		void OnTap(Vector3 screenPoint)
		{
			// Taps teleport only in walk mode and only while teleport is enabled.
			if (mode != MODE.WALK || !TouchInputManager.TeleportEnabled)
			{
				return;
			}
			if (!VRManager.isMagicWindowEnabled)
			{
				if (CameraRaycastManager.isOnVrButton)
				{
					return;
				}
				// Without magic window the tap aims where the gaze points, at the screen centre,
				// and it is ignored while the gaze rests on a VR button.
				screenPoint = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			}
			Vector3 point;
			if (FindDrop(screenPoint, out point))
			{
				Debug.Log("Explorer >> OnTap >> Teleport >> " + point);
				walkFloor = point;
				ApplyWalk();
			}
		}

		public bool TestDrop(Vector3 screenPoint)
		{
			Vector3 point;
			return FindDrop(screenPoint, out point);
		}

		public void Drop(Vector3 screenPoint)
		{
			Vector3 point;
			if (!FindDrop(screenPoint, out point))
			{
				Debug.Log("Explorer >> Drop >> No floor under " + screenPoint);
				return;
			}
			Debug.Log("Explorer >> Drop >> " + point);
			walkFloor = point;
			// Because the rig's yaw is walkYaw + focusYaw and the camera adds the head's yaw on
			// top, this choice keeps the camera's current heading after the drop.
			walkYaw = CameraYaw() - focusYaw - HeadYaw();
			walkPitch = 0f;
			ToWalk();
		}

		public void SetVrCapsulePosition()
		{
			Vector3 floor;
			// The floor straight below the camera becomes the walk position, with the heading kept
			// as Drop does.
			if (Cam != null && FindFloor(Cam.transform.position, out floor))
			{
				Debug.Log("Explorer >> SetVrCapsulePosition >> " + floor);
				walkFloor = floor;
				walkYaw = CameraYaw() - focusYaw - HeadYaw();
				walkPitch = 0f;
			}
		}

		public MODE GetMode()
		{
			return mode;
		}

		public void ToFree()
		{
			Debug.Log("Explorer >> ToFree");
			// Advancing the tour token stops any running tour; ToWalk does the same.
			tourToken++;
			mode = MODE.SPIN;
			ApplyOrbit();
		}

		public void ToWalk()
		{
			Debug.Log("Explorer >> ToWalk");
			tourToken++;
			mode = MODE.WALK;
			ApplyWalk();
		}

		public void ToTour()
		{
			Debug.Log("Explorer >> ToTour");
			mode = MODE.TOUR;
			tourPos = rig.position;
			// The stored tour rotation has focusYaw taken out, because ApplyTour multiplies it
			// back in; the tour therefore starts exactly where the rig is.
			tourRot = rig.rotation * Quaternion.Inverse(Quaternion.Euler(0f, focusYaw, 0f));
			StartCoroutine(TourCoroutine(++tourToken));
		}

		IEnumerator TourCoroutine(int token)
		{
			ModelData data = unpackerManager != null ? unpackerManager.modelData : null;
			ModelScene[] scenes = data != null && data.dataSkp != null ? data.dataSkp.scenes : null;
			// With no scenes, the tour ends at once, leaving the rig in place and the mode set to
			// tour.
			if (scenes == null || scenes.Length == 0)
			{
				Debug.Log("Explorer >> TourCoroutine >> No scene in the model");
				yield break;
			}
			// Without animation settings, a default AnimationScene supplies the transition, delay
			// and loop values.
			AnimationScene anim = data.dataSkp.modelGlobals != null && data.dataSkp.modelGlobals.animation != null ? data.dataSkp.modelGlobals.animation : new AnimationScene();
			float transition = anim.sceneTransitionEnabled ? anim.sceneTransitionDuration : 0f;
			bool first = true;
			int i = 0;
			while (token == tourToken)
			{
				ModelScene scene = scenes[i];
				Vector3 toPos;
				Quaternion toRot;
				// Scenes without a usable point of view are skipped, but the index still advances
				// past them.
				if (scene.pov != null && PovToWorld(scene.pov, out toPos, out toRot))
				{
					Debug.Log("Explorer >> TourCoroutine >> Scene " + (i + 1) + "/" + scenes.Length + " >> " + scene.name);
					Vector3 fromPos = tourPos;
					Quaternion fromRot = tourRot;
					// The first leg lasts at least 1 s, so the rig never jumps from the free view.
					// Later legs use the transition time, and a zero transition snaps straight to
					// the scene.
					float duration = first ? Mathf.Max(transition, 1f) : transition;
					for (float t = 0f; t < 1f && duration > 0f; t += Time.deltaTime / duration)
					{
						if (token != tourToken)
						{
							yield break;
						}
						float s = Mathf.SmoothStep(0f, 1f, t);
						tourPos = Vector3.Lerp(fromPos, toPos, s);
						tourRot = Quaternion.Slerp(fromRot, toRot, s);
						ApplyTour();
						yield return null;
					}
					if (token != tourToken)
					{
						yield break;
					}
					tourPos = toPos;
					tourRot = toRot;
					ApplyTour();
					first = false;
					for (float wait = 0f; wait < anim.sceneDelay; wait += Time.deltaTime)
					{
						if (token != tourToken)
						{
							yield break;
						}
						yield return null;
					}
				}
				i++;
				// After the last scene, the tour ends unless loop is set, in which case it wraps
				// to the first.
				if (i >= scenes.Length)
				{
					if (!anim.loop)
					{
						Debug.Log("Explorer >> TourCoroutine >> Tour done");
						yield break;
					}
					i = 0;
				}
				// Yielding once per scene keeps a looping tour whose scenes all lack a point of
				// view from spinning inside a single frame.
				yield return null;
			}
		}

		// A point of view of metadata.json is in the model's own space (that of its meshes under the model root).
		bool PovToWorld(PointOfView pov, out Vector3 pos, out Quaternion rot)
		{
			pos = Vector3.zero;
			rot = Quaternion.identity;
			// Position and direction each need at least three components; up is optional.
			if (pov.pos == null || pov.dir == null || pov.pos.Length < 3 || pov.dir.Length < 3)
			{
				return false;
			}
			pos = new Vector3(pov.pos[0], pov.pos[1], pov.pos[2]);
			Vector3 dir = new Vector3(pov.dir[0], pov.dir[1], pov.dir[2]);
			Vector3 up = pov.up != null && pov.up.Length >= 3 ? new Vector3(pov.up[0], pov.up[1], pov.up[2]) : Vector3.up;
			Transform root = unpackerManager != null ? unpackerManager.modelRoot : null;
			if (root != null)
			{
				pos = root.TransformPoint(pos);
				dir = root.TransformDirection(dir);
				up = root.TransformDirection(up);
			}
			if (dir.sqrMagnitude < 1e-8f)
			{
				return false;
			}
			// If dir is parallel to up, LookRotation has no valid up, so world up is used instead.
			if (Vector3.Cross(dir, up).sqrMagnitude < 1e-8f)
			{
				up = Vector3.up;
			}
			rot = Quaternion.LookRotation(dir, up);
			return true;
		}

		void ApplyOrbit()
		{
			Quaternion orbit = Quaternion.Euler(pitch, yaw, 0f);
			// The rig sits distance behind the target along the orbit. With pitch 20, yaw 0 and
			// distance 4, that is target + (0, 1.37, -3.76), looking down at the target.
			rig.position = target + orbit * new Vector3(0f, 0f, -distance);
			rig.rotation = Level(orbit * Quaternion.Euler(0f, focusYaw, 0f));
		}

		void ApplyWalk()
		{
			rig.position = walkFloor + Vector3.up * SettingsValues.controllerHeight;
			rig.rotation = Level(Quaternion.Euler(walkPitch, walkYaw, 0f) * Quaternion.Euler(0f, focusYaw, 0f));
		}

		void ApplyTour()
		{
			rig.position = tourPos;
			rig.rotation = Level(tourRot * Quaternion.Euler(0f, focusYaw, 0f));
		}

		// In Cardboard the rig keeps only its yaw (as VRManager's pivot): the head alone gives pitch and roll.
		static Quaternion Level(Quaternion rotation)
		{
			return VRManager.isMagicWindowEnabled ? rotation : Quaternion.Euler(0f, rotation.eulerAngles.y, 0f);
		}

		float CameraYaw()
		{
			Vector3 f = Cam != null ? Cam.transform.forward : rig.forward;
			// Yaw is taken from the forward vector's horizontal part; when looking straight up or
			// down, the rig's yaw is used instead.
			return Mathf.Abs(f.x) + Mathf.Abs(f.z) < 1e-4f ? rig.eulerAngles.y : Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
		}

		// Yaw of the camera relative to the rig (VRManager's pivot and the gyro)
		float HeadYaw()
		{
			if (Cam == null)
			{
				return 0f;
			}
			// The camera's forward, expressed in the rig's space, gives how far the head has
			// turned from the rig.
			Vector3 f = Quaternion.Inverse(rig.rotation) * Cam.transform.forward;
			return Mathf.Abs(f.x) + Mathf.Abs(f.z) < 1e-4f ? 0f : Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
		}

		public void ResetFreePosition(bool resetFocus)
		{
			Debug.Log("Explorer >> ResetFreePosition >> " + resetFocus);
			if (rig == null)
			{
				rig = transform;
			}
			if (resetFocus)
			{
				// Negating the head yaw makes the direction the head faces now count as forward.
				focusYaw = -HeadYaw();
			}
			target = bounds.center;
			pitch = defaultRotation.x;
			yaw = defaultRotation.y;
			distance = defaultDistance;
			if (mode == MODE.SPIN)
			{
				ApplyOrbit();
			}
		}

		public void ResetViewTargetPoint()
		{
			if (Cam == null)
			{
				return;
			}
			// Spin keeps the orbit target; the other modes store the point 2 units ahead of the
			// camera.
			viewTarget = mode == MODE.SPIN ? target : Cam.transform.position + Cam.transform.forward * 2f;
			Debug.Log("Explorer >> ResetViewTargetPoint >> " + viewTarget);
		}

		public void ResetViewTargetFocus()
		{
			Debug.Log("Explorer >> ResetViewTargetFocus");
			focusYaw = -HeadYaw();
			if (mode == MODE.SPIN)
			{
				ApplyOrbit();
			}
			else if (mode == MODE.WALK)
			{
				Vector3 look = viewTarget - rig.position;
				// Walk turns toward the stored point unless it lies straight above or below.
				if (Mathf.Abs(look.x) + Mathf.Abs(look.z) > 1e-4f)
				{
					walkYaw = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
				}
				ApplyWalk();
			}
			else
			{
				ApplyTour();
			}
		}

		// Fades the screen to black after a delay, then back: the view can be changed unseen in between.
		public IEnumerator LongFade(float delay, float fadeInDuration, float fadeOutDuration)
		{
			if (fadeImage == null)
			{
				yield break;
			}
			if (delay > 0f)
			{
				// The delay uses real time, so it runs even with time scale 0, while the fades
				// themselves advance with Time.deltaTime.
				yield return new WaitForSecondsRealtime(delay);
			}
			fadeImage.gameObject.SetActive(true);
			for (float t = 0f; t < fadeInDuration; t += Time.deltaTime)
			{
				SetFade(t / fadeInDuration);
				yield return null;
			}
			SetFade(1f);
			// One frame held at full black before fading back.
			yield return null;
			for (float t = 0f; t < fadeOutDuration; t += Time.deltaTime)
			{
				SetFade(1f - t / fadeOutDuration);
				yield return null;
			}
			// The fade ends at alpha 0, with the image object left active.
			SetFade(0f);
		}

		void SetFade(float alpha)
		{
			Color c = fadeImage.color;
			c.a = Mathf.Clamp01(alpha);
			fadeImage.color = c;
		}

		public void GenerateCubeMap()
		{
			if (cubeRenderer == null)
			{
				return;
			}
			Debug.Log("Explorer >> GenerateCubeMap");
			cubeRenderer.EnableSkyboxRendering();
			cubeRenderer.GenerateCubeMap();
		}

		public void LerpBackground()
		{
			StartCoroutine(LerpBackgroundCoroutine(UnpackerManager.isUsingClay ? claySkyTop : skyTop, UnpackerManager.isUsingClay ? claySkyBottom : skyBottom));
		}

		IEnumerator LerpBackgroundCoroutine(Color top, Color bottom)
		{
			Debug.Log("Explorer >> LerpBackground >> clay " + UnpackerManager.isUsingClay);
			// The start colours are read before the new ones overwrite them, so the blend starts
			// from the current sky.
			Color fromTop = cubeRenderer != null ? cubeRenderer.skyColor1 : top;
			Color fromBottom = cubeRenderer != null ? cubeRenderer.skyColor2 : bottom;
			if (cubeRenderer != null)
			{
				cubeRenderer.skyColor1 = top;
				cubeRenderer.skyColor2 = bottom;
			}
			// A half-second blend to the new colours.
			for (float t = 0f; t < 1f; t += Time.deltaTime / 0.5f)
			{
				SetBackground(Color.Lerp(fromTop, top, t), Color.Lerp(fromBottom, bottom, t));
				yield return null;
			}
			SetBackground(top, bottom);
		}

		void SetBackground(Color top, Color bottom)
		{
			if (Cam != null)
			{
				// The camera background is the midpoint of the top and bottom colours.
				Cam.backgroundColor = Color.Lerp(top, bottom, 0.5f);
			}
			if (RenderSettings.skybox != null)
			{
				// The skybox material is recoloured only when a skybox is set.
				RenderSettings.skybox.SetColor("_ColorT", top);
				RenderSettings.skybox.SetColor("_ColorB", bottom);
			}
		}
	}
}
