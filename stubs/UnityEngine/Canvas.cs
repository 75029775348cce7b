// Stand-in for Unity's UnityEngine.Canvas, CanvasGroup and TextGenerator (engine not rebuilt): UI state only, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	[RequireComponent(typeof(RectTransform))]
	public partial class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public float planeDistance { get; set; } = 100f;
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
		public bool isRootCanvas => parentCanvas == null;
		Canvas parentCanvas
		{
			get
			{
				for (Transform t = transform.parent; t != null; t = t.parent)
				{
					var c = t.GetComponent<Canvas>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		// as Unity drives a root screen-space canvas: sized to the screen (over scaleFactor); overlay world units are screen pixels
		void OnEnable() { Drive(); }
		void LateUpdate() { Drive(); }
		internal void Drive()
		{
			var rt = transform as RectTransform;
			if (rt == null || renderMode == RenderMode.WorldSpace || !isRootCanvas) return;
			Camera cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
			float s = scaleFactor > 0f ? scaleFactor : 1f, w = cam != null ? cam.pixelWidth : Screen.width, h = cam != null ? cam.pixelHeight : Screen.height;
			Vector3 pos = new Vector3(w * 0.5f, h * 0.5f, 0f);
			Quaternion rot = Quaternion.identity;
			float scale = s;
			if (cam != null)
			{
				pos = cam.transform.position + cam.transform.forward * planeDistance;
				rot = cam.transform.rotation;
				float worldH = cam.orthographic ? 2f * cam.orthographicSize : 2f * planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
				scale = worldH / h * s;
			}
			var size = new Vector2(w / s, h / s);
			if (rt.sizeDelta != size) rt.sizeDelta = size;
			if (rt.pivot != new Vector2(0.5f, 0.5f)) rt.pivot = new Vector2(0.5f, 0.5f);
			if (rt.position != pos) rt.position = pos;
			if (rt.rotation != rot) rt.rotation = rot;
			if (rt.localScale != new Vector3(scale, scale, scale)) rt.localScale = new Vector3(scale, scale, scale);
		}
	}

	public partial class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	// what Unity's text layout reports; measured with a plain monospace model (char width 0.5*size, line height 1.15*size)
	public partial class TextGenerator
	{
		internal readonly UI.Text m_Owner;
		internal TextGenerator(UI.Text owner) { m_Owner = owner; }

		public int fontSizeUsedForBestFit
		{
			get
			{
				if (m_Owner == null) return 0;
				if (!m_Owner.resizeTextForBestFit) return m_Owner.fontSize;
				Rect r = m_Owner.rectTransform.rect;
				int min = m_Owner.resizeTextMinSize, max = m_Owner.resizeTextMaxSize;
				for (int s = max; s >= min; s--)
					if (LineCount(m_Owner.text, r.width, s) * 1.15f * s * m_Owner.lineSpacing <= r.height + 1e-3f) return s;
				return min;
			}
		}

		internal static int LineCount(string text, float width, int size)
		{
			int perLine = Math.Max(1, (int)Math.Floor(width / (0.5f * size) + 1e-4f));
			if (width < 0.5f * size) return int.MaxValue / 4;
			int lines = 0;
			foreach (string para in (text ?? "").Replace("\r", "").Split('\n'))
			{
				int used = 0;
				lines++;
				foreach (string w in para.Split(' '))
				{
					int len = w.Length;
					if (used > 0 && used + 1 + len <= perLine) { used += 1 + len; continue; }
					if (used > 0) { lines++; used = 0; }
					while (len > perLine) { lines++; len -= perLine; }
					used = len;
				}
			}
			return lines;
		}
	}
}
