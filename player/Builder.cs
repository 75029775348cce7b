// Scene building helpers: what the Unity editor's scene files hold (objects, components, inspector fields,
// button handlers), made in code. Unset inspector references are filled generically.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zalrania.Player
{
	/// <summary>
	/// Every component made through Add or On is recorded in built, so that WireAll can later fill
	/// the inspector references nobody set by hand.
	/// </summary>
	public static class Builder
	{
		static readonly List<Component> built = new List<Component>();

		/// <summary>
		/// Call this before building each scene, or WireAll revisits the components of an earlier
		/// build and may pick one of them as a scene's manager.
		/// </summary>
		public static void Begin() { built.Clear(); }

		public static GameObject Go(string name, Transform parent = null, bool active = true)
		{
			// A child of a UI object gets a RectTransform of its own, so callers can cast its
			// transform; under a plain parent, or none, it keeps a plain Transform.
			var go = parent != null && parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			if (parent != null) go.transform.SetParent(parent, false);
			go.SetActive(active);
			return go;
		}

		public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component => (T)Add(typeof(T), name, parent, active);

		public static Component Add(Type type, string name, Transform parent = null, bool active = true)
		{
			var go = Go(name, parent, active);
			// Transform comes from the object itself; any other component the new object already
			// holds, such as the RectTransform made under a UI parent, is reused rather than added
			// twice.
			var c = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
			built.Add(c);
			return c;
		}

		public static T On<T>(GameObject go) where T : Component
		{
			var c = go.GetComponent<T>() ?? go.AddComponent<T>();
			built.Add(c);
			return c;
		}

		// A screen-space canvas with its raycaster, and the scene's event system.
		public static Transform Canvas(string name = "Canvas")
		{
			var canvas = Add<Canvas>(name, null);
			canvas.gameObject.AddComponent<CanvasScaler>();
			canvas.gameObject.AddComponent<GraphicRaycaster>();
			var rt = (RectTransform)canvas.transform;
			// Size and centre are taken from the screen at build time; a later resolution or
			// orientation change is not followed here.
			rt.sizeDelta = new Vector2(Screen.width, Screen.height);
			rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
			// An event system is added only when none exists yet, so the Play scene's Effects
			// canvas reuses the first one.
			if (UnityEngine.Object.FindObjectOfType<EventSystem>() == null) Add<EventSystem>("EventSystem");
			return canvas.transform;
		}

		// A button named after the handler it calls on target (inspector-wired, survives Instantiate).
		public static Button Button(string method, Component target, Transform parent, string label = null)
		{
			// Naming the object after the handler lets the click command reach it by that name,
			// e.g. click OnBackButton.
			var b = Add<Button>(method, parent);
			b.gameObject.AddComponent<Image>();
			b.onClick.AddPersistentListener(target, method);
			if (label != null) Add<Text>("Text", b.transform).text = label;
			return b;
		}

		public static Button Buttons(Component target, Transform parent, params string[] methods)
		{
			Button last = null;
			foreach (var m in methods) last = Button(m, target, parent);
			return last;
		}

		public static EventTrigger Trigger(GameObject go, EventTriggerType type, UnityEngine.Object target, string method)
		{
			// Each call appends a new entry even for an event type already present, so several
			// handlers on one type run in the order they were added.
			var trigger = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
			var entry = new EventTrigger.Entry { eventID = type };
			entry.callback.AddPersistentListener(target, method);
			trigger.triggers.Add(entry);
			return trigger;
		}

		// An inspector field, private ones too, set by name as the scene file would; returns the value.
		public static T Set<T>(object target, string field, T value)
		{
			// A private field declared on a base class is not found; any unknown name makes
			// GetField return null, so SetValue throws a NullReferenceException.
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
			return value;
		}

		public static TextAsset Asset(string path) => new TextAsset(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", path)));

		static IEnumerable<FieldInfo> InspectorFields(Type t)
		{
			// Walks from the runtime type up to, but not including, MonoBehaviour; DeclaredOnly
			// makes each class give only its own fields, so none is yielded twice. Kept: public or
			// [SerializeField] fields that are neither readonly nor [NonSerialized].
			for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
						yield return f;
		}

		/// <summary>
		/// A MonoBehaviour from outside the engine's assembly that is not a UI graphic; Wire reuses
		/// an existing instance of such a type rather than making one per field.
		/// </summary>
		static bool IsProjectManager(Type t) => typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly != typeof(MonoBehaviour).Assembly && !typeof(Graphic).IsAssignableFrom(t);

		// Fills every unset inspector reference of the components built so far: the scene's single instance
		// of a project manager type, else a fresh child object named after the field.
		public static void WireAll()
		{
			// built.Count is read on each pass, so components that Wire adds while filling fields
			// are wired later in the same loop.
			for (int i = 0; i < built.Count; i++) Wire(built[i]);
		}

		public static void Wire(Component c)
		{
			if (c == null || c.GetType().Assembly == typeof(MonoBehaviour).Assembly) return;
			foreach (var f in InspectorFields(c.GetType()))
			{
				var value = f.GetValue(c);
				Type t = f.FieldType;
				if (t.IsArray && value == null) { f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0)); continue; }
				// Only Unity object fields that are still unset go on; the cast and != use Unity's
				// equality, so a destroyed object also counts as unset.
				if (!typeof(UnityEngine.Object).IsAssignableFrom(t) || (value as UnityEngine.Object) != null) continue;
				if (t == typeof(GameObject)) f.SetValue(c, Go(f.Name, c.transform));
				else if (t == typeof(Sprite)) f.SetValue(c, Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)));
				else if (t == typeof(Texture2D) || t == typeof(Texture)) f.SetValue(c, new Texture2D(4, 4));
				else if (t == typeof(Material)) f.SetValue(c, new Material(Shader.Find("Standard")));
				else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
				{
					// A manager type takes the first recorded instance of it or a subclass; other
					// component types, or a manager with none built yet, get a new child named
					// after the field. Abstract types stay null.
					Component existing = IsProjectManager(t) ? built.FirstOrDefault(b => b != null && t.IsInstanceOfType(b)) : null;
					f.SetValue(c, existing ?? Add(t, f.Name, c.transform));
				}
			}
		}
	}
}
