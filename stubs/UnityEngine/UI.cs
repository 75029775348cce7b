// Stand-in for Unity's UnityEngine.UI (engine not rebuilt): graphics and controls keep their state and raise their events; GraphicRaycaster hit-tests rectangles.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public partial class VertexHelper : IDisposable
	{
		internal readonly List<Vector3> m_Positions = new List<Vector3>();
		internal readonly List<Color32> m_Colors = new List<Color32>();
		internal readonly List<Vector2> m_Uv0 = new List<Vector2>();
		internal readonly List<int> m_Indices = new List<int>();
		public void Clear() { m_Positions.Clear(); m_Colors.Clear(); m_Uv0.Clear(); m_Indices.Clear(); }
		public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { m_Positions.Add(position); m_Colors.Add(color); m_Uv0.Add(uv0); }
		public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
		public void Dispose() { Clear(); }
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract partial class Graphic : UIBehaviour
	{
		static Material s_DefaultMaterial;
		public static Material defaultGraphicMaterial => s_DefaultMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
		public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
		public virtual Material defaultMaterial => defaultGraphicMaterial;
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform => transform as RectTransform;
		public Canvas canvas
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					var c = t.GetComponent<Canvas>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}
		// the last mesh built by OnPopulateMesh
		public VertexHelper mesh { get; private set; }

		protected override void OnEnable() { SetAllDirty(); }
		public virtual void SetAllDirty() { SetVerticesDirty(); }
		/// <summary>
		/// The mesh is rebuilt at once on every call, whereas Unity only marks the graphic dirty
		/// and rebuilds it during the next canvas update.
		/// </summary>
		public virtual void SetVerticesDirty()
		{
			var vh = new VertexHelper();
			OnPopulateMesh(vh);
			mesh = vh;
		}
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			if (rectTransform == null) return;
			Rect r = rectTransform.rect;
			Color32 c = color;
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0, 0));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0, 1));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1, 1));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1, 0));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
		/// <summary>
		/// The alpha is written into color immediately, ignoring duration and ignoreTimeScale,
		/// whereas Unity tweens the CanvasRenderer's alpha over time and leaves color unchanged.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
	}

	public abstract partial class MaskableGraphic : Graphic
	{
	}

	public partial class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		TextGenerator m_Generator;
		public virtual string text { get { return m_Text; } set { value ??= ""; if (m_Text != value) { m_Text = value; SetVerticesDirty(); } } }
		public int fontSize { get; set; } = 14;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
		public float lineSpacing { get; set; } = 1f;
		public TextGenerator cachedTextGenerator => m_Generator != null && m_Generator.m_Owner == this ? m_Generator : (m_Generator = new TextGenerator(this));
		/// <summary>
		/// Text produces no vertices in this stub, unlike Unity, which builds a quad for each glyph
		/// from its TextGenerator.
		/// </summary>
		protected override void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
	}

	public partial class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;
		public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
		/// <summary>
		/// fillAmount, sprite and preserveAspect are stored, but Image keeps the plain rectangle
		/// from Graphic.OnPopulateMesh; Unity shapes the mesh from them, so a fillAmount of 0.5 on
		/// a filled image draws only half of it.
		/// </summary>
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public bool preserveAspect { get; set; }
	}

	public partial class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	[RequireComponent(typeof(RectTransform))]
	public partial class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		public Graphic targetGraphic { get; set; }
		protected virtual void Awake() { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); }

		// interactable, and not inside a CanvasGroup that turns interaction off
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (var g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) return true;
				}
			return true;
		}
		public virtual void Select()
		{
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}
		internal bool CanPress => isActiveAndEnabled && IsInteractable();
	}

	public partial class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		// host helper: a tap on the button (ignored when inactive, disabled or not interactable)
		public void Press()
		{
			if (!CanPress) return;
			m_OnClick.Invoke();
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}
	}

	public partial class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public Graphic graphic;

		public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
		void Set(bool value, bool notify)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (graphic != null) graphic.CrossFadeAlpha(value ? 1f : 0f, 0f, true);
			if (notify) onValueChanged.Invoke(value);
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			if (CanPress) isOn = !isOn;
		}
	}

	public partial class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		[SerializeField] float m_Value, m_MinValue, m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
		void Set(float input, bool notify)
		{
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (notify) m_OnValueChanged.Invoke(v);
		}
	}

	public partial class InputField : Selectable, IPointerClickHandler
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum InputType { Standard, AutoCorrect, Password }
		[SerializeField] string m_Text = "";
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		public ContentType contentType { get; set; }
		public InputType inputType { get; set; }
		public int characterLimit { get; set; }
		public Graphic placeholder { get; set; }
		public Text textComponent { get; set; }
		public bool isFocused { get; private set; }

		public string text
		{
			get { return m_Text; }
			set { SetText(value, true); }
		}
		void SetText(string value, bool notify)
		{
			value ??= "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (m_Text == value) return;
			m_Text = value;
			bool hidden = inputType == InputType.Password || contentType == ContentType.Password || contentType == ContentType.Pin;
			if (textComponent != null) textComponent.text = hidden ? new string('*', value.Length) : value;
			if (placeholder != null) placeholder.enabled = value.Length == 0;
			if (notify) m_OnValueChanged.Invoke(value);
		}
		/// <summary>
		/// Focus is set at once here, whereas Unity's ActivateInputField defers activation to the
		/// field's next update, so there isFocused is still false right after the call.
		/// </summary>
		public void ActivateInputField() { if (CanPress) isFocused = true; }
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!CanPress) return;
			Select();
			ActivateInputField();
		}
	}

	public partial class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
		public ScreenMatchMode screenMatchMode { get; set; }
		public float matchWidthOrHeight { get; set; }
		public float scaleFactor { get; set; } = 1f;

		// the scale Unity applies to the canvas for the current screen size
		public float ComputeScale()
		{
			// ConstantPhysicalSize also returns scaleFactor here, unlike Unity, which derives the
			// scale from Screen.dpi and the chosen physical unit.
			if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
			float sw = Screen.width, sh = Screen.height, rw = referenceResolution.x, rh = referenceResolution.y;
			if (rw <= 0 || rh <= 0) return 1f;
			switch (screenMatchMode)
			{
				case ScreenMatchMode.Expand: return Mathf.Min(sw / rw, sh / rh);
				case ScreenMatchMode.Shrink: return Mathf.Max(sw / rw, sh / rh);
				default:
					float lw = Mathf.Log(sw / rw, 2), lh = Mathf.Log(sh / rh, 2);
					return Mathf.Pow(2, Mathf.Lerp(lw, lh, matchWidthOrHeight));
			}
		}
		protected virtual void Update()
		{
			var c = GetComponent<Canvas>();
			if (c == null || c.renderMode == RenderMode.WorldSpace) return;
			c.scaleFactor = ComputeScale();
			c.Drive();
		}
	}

	[RequireComponent(typeof(Canvas))]
	public partial class GraphicRaycaster : BaseRaycaster
	{
		public bool ignoreReversedGraphics = true;
		Canvas m_Canvas;
		Canvas canvas => m_Canvas != null ? m_Canvas : (m_Canvas = GetComponent<Canvas>());
		public override Camera eventCamera
		{
			get
			{
				var c = canvas;
				if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
				return c.worldCamera != null ? c.worldCamera : Camera.main;
			}
		}

		// graphics of this canvas whose rectangle holds the pointer, front-most (deepest, latest sibling) first
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var c = canvas;
			if (c == null || !c.isActiveAndEnabled || eventData == null) return;
			c.Drive();
			Camera cam = eventCamera;
			Vector2 pos = eventData.position;
			var corners = new Vector3[4];
			var screen = new Vector2[4];
			var hits = new List<RaycastResult>();
			Graphic[] all = c.GetComponentsInChildren<Graphic>();
			for (int i = 0; i < all.Length; i++)
			{
				Graphic g = all[i];
				// No mask or raycast filter is consulted, so a graphic clipped away by a Mask or
				// RectMask2D still counts as a hit, whereas Unity's Graphic.Raycast asks each
				// ICanvasRaycastFilter up the hierarchy.
				if (!g.isActiveAndEnabled || !g.raycastTarget || g.canvas != c || g.rectTransform == null || Blocked(g.transform)) continue;
				g.rectTransform.GetWorldCorners(corners);
				float distance = 0f;
				if (cam == null)
					for (int k = 0; k < 4; k++) screen[k] = new Vector2(corners[k].x, corners[k].y);
				else
				{
					if (ignoreReversedGraphics && Vector3.Dot(cam.transform.forward, g.transform.forward) <= 0f) continue;
					bool behind = false;
					for (int k = 0; k < 4; k++)
					{
						Vector3 s = cam.WorldToScreenPoint(corners[k]);
						if (s.z <= 0f) behind = true;
						screen[k] = new Vector2(s.x, s.y);
					}
					if (behind) continue;
					Ray ray = cam.ScreenPointToRay(pos);
					Vector3 n = g.transform.forward;
					float den = Vector3.Dot(n, ray.direction);
					distance = Mathf.Abs(den) < 1e-6f ? 0f : Vector3.Dot(n, corners[0] - ray.origin) / den;
					if (distance < 0f) continue;
				}
				if (!Inside(screen, pos)) continue;
				hits.Add(new RaycastResult
				{
					gameObject = g.gameObject, module = this, distance = distance, depth = i, screenPosition = pos,
					sortingOrder = c.sortingOrder, worldNormal = -g.transform.forward,
				});
			}
			hits.Sort((a, b) => b.depth.CompareTo(a.depth));
			for (int i = 0; i < hits.Count; i++)
			{
				var r = hits[i];
				r.index = resultAppendList.Count;
				resultAppendList.Add(r);
			}
		}

		static bool Blocked(Transform t)
		{
			for (; t != null; t = t.parent)
				foreach (var g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.blocksRaycasts) return true;
					if (g.ignoreParentGroups) return false;
				}
			return false;
		}

		// point in the (convex) quad, either winding
		static bool Inside(Vector2[] q, Vector2 p)
		{
			int sign = 0;
			for (int k = 0; k < 4; k++)
			{
				Vector2 a = q[k], b = q[(k + 1) % 4];
				float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
				if (Mathf.Abs(cross) < 1e-6f) continue;
				int s = cross > 0 ? 1 : -1;
				if (sign == 0) sign = s;
				else if (s != sign) return false;
			}
			return sign != 0;
		}
	}
}
