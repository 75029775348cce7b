// Stand-in for Unity's UnityEngine.GameObject (engine not rebuilt): components, activation, Find, tag/layer, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed partial class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroy, m_Dying;
		internal int m_Scene;
		Transform m_Transform;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object", false) { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)))
		{
			foreach (var t in components)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}
		internal GameObject(string name, bool rect)
		{
			this.name = name;
			m_Scene = SceneManager.s_Current;
			s_All.Add(this);
			m_Transform = (Transform)AddRaw(rect ? typeof(RectTransform) : typeof(Transform));
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any value is kept here; Unity rejects a layer outside 0 to 31 with an error.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted and null becomes "Untagged"; Unity throws for a tag not defined
		/// in the project.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.gameObject.m_ActiveSelf) return false;
				return !m_Destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			EngineHost.Refresh(this);
		}

		// ---- components ----
		internal Component AddRaw(Type type)
		{
			var prev = Component.s_Pending;
			Component.s_Pending = this;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			finally { Component.s_Pending = prev; }
			c.gameObject = this;
			m_Components.Add(c);
			EngineHost.Register(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform)) return MakeRect();
				return m_Transform;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if (req == null) continue;
					if (typeof(RectTransform).IsAssignableFrom(req)) MakeRect();
					else if (GetComponent(req) == null) AddComponent(req);
				}
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
				return null;
			var comp = AddRaw(type);
			EngineHost.Update1(comp);
			return comp;
		}

		RectTransform MakeRect()
		{
			if (m_Transform is RectTransform r) return r;
			var old = m_Transform;
			int i = m_Components.IndexOf(old);
			m_Components.RemoveAt(i);
			var rt = (RectTransform)AddRaw(typeof(RectTransform));
			m_Components.Remove(rt);
			m_Components.Insert(i, rt);
			rt.TakeOver(old);
			old.m_Destroyed = true;
			m_Transform = rt;
			return rt;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c)); }
		public T[] GetComponents<T>() { return m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var result = new List<Component>();
			Collect(this, type, includeInactive, result);
			return result.ToArray();
		}
		static void Collect(GameObject go, Type type, bool includeInactive, List<Component> result)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			result.AddRange(go.GetComponents(type));
			foreach (var child in go.transform.m_Children.ToArray()) Collect(child.gameObject, type, includeInactive, result);
		}

		// ---- messages ----
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (var c in m_Components.ToArray())
				if (!c.m_Destroyed && c is MonoBehaviour && EngineHost.Send(c, methodName, value, true)) any = true;
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- find ----
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			var parts = name.Trim('/').Split('/');
			foreach (var go in s_All.ToArray())
			{
				if (go.m_Destroyed || go.name != parts[0] || !go.activeInHierarchy) continue;
				if (rooted && go.transform.m_Parent != null) continue;
				if (parts.Length == 1) return go;
				var t = go.transform.Find(string.Join("/", parts.Skip(1)));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed || m_Dying) return;
			m_Dying = true;
			if (activeInHierarchy)
			{
				m_ActiveSelf = false;
				EngineHost.Refresh(this);
			}
			foreach (var child in m_Transform.m_Children.ToArray()) child.gameObject.DestroyNow();
			foreach (var c in m_Components.ToArray()) if (c != m_Transform) c.DestroyNow();
			m_Transform.m_Destroyed = true;
			var parent = m_Transform.m_Parent;
			if (parent != null && !parent.gameObject.m_Dying) parent.m_Children.Remove(m_Transform);
			m_Destroyed = true;
			EngineHost.s_Dirty = true;
		}
	}
}
