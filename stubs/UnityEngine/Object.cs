// Stand-in for Unity's UnityEngine.Object (engine not rebuilt): identity, null when destroyed, Destroy, Instantiate deep copy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public partial class Object
	{
		static int s_nextId;
		int m_InstanceID = --s_nextId;
		internal bool m_Destroyed;
		string m_Name = "";
		public HideFlags hideFlags { get; set; }

		public string name
		{
			get { return this is Component c && c.gameObject is GameObject g ? g.name : m_Name; }
			set { if (this is Component c && c.gameObject is GameObject g) g.name = value; else m_Name = value ?? ""; }
		}

		public override int GetHashCode() { return m_InstanceID; }
		public override bool Equals(object other) { return other is Object o ? ReferenceEquals(this, o) : other == null && m_Destroyed; }
		public override string ToString() { return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		// ---- destruction ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineHost.QueueDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is ignored in this stub; Unity refuses to destroy an asset
			// unless it is true.
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}

		internal virtual void DestroyNow() { m_Destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.m_DontDestroy = true;
		}

		// ---- find ----
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object FindObjectOfType(Type type) { return FindAll(type).FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type) { return FindAll(type).ToArray(); }

		static IEnumerable<Object> FindAll(Type type)
		{
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				return ScriptableObject.s_Live.Where(s => !s.m_Destroyed && type.IsInstanceOfType(s)).Cast<Object>();
			var gos = GameObject.s_All.Where(g => !g.m_Destroyed && g.activeInHierarchy).ToList();
			// Asking for Object gives only the active GameObjects here, while Unity returns every
			// loaded Object, components included.
			if (type == typeof(GameObject) || type == typeof(Object)) return gos.Cast<Object>();
			return gos.SelectMany(g => g.m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c))).Cast<Object>();
		}

		// ---- instantiate ----
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, true, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				// An object that is neither a GameObject nor a Component is copied field by field,
				// so its reference fields stay shared with the original; Unity copies its
				// serialized data instead.
				var copy = (Object)original.MemberwiseClone();
				copy.m_InstanceID = --s_nextId;
				copy.m_Name = original.m_Name + "(Clone)";
				if (copy is ScriptableObject so) so.Created();
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			EngineHost.s_Defer++;
			GameObject root;
			try
			{
				root = CopyTree(srcGo, map, pairs);
				foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
				foreach (var (src, dst) in pairs) EngineHost.Update1(dst);
				root.name = srcGo.name + "(Clone)";
				if (parent != null) root.transform.SetParent(parent, false);
				if (place) { root.transform.position = position; root.transform.rotation = rotation; }
			}
			finally { EngineHost.s_Defer--; }
			EngineHost.FlushDeferred();
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(src.name, src.transform is RectTransform);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.layer = src.layer;
			go.tag = src.tag;
			go.hideFlags = src.hideFlags;
			map[src] = go;
			foreach (var c in src.m_Components)
			{
				if (c.m_Destroyed) continue;
				Component d = c is Transform ? go.transform : go.AddRaw(c.GetType());
				map[c] = d;
				pairs.Add((c, d));
			}
			foreach (Transform child in src.transform.m_Children.ToArray())
				CopyTree(child.gameObject, map, pairs).transform.SetParentRaw(go.transform);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		internal static FieldInfo[] CopyableFields(Type t)
		{
			lock (s_Fields)
			{
				if (s_Fields.TryGetValue(t, out var f)) return f;
				var list = new List<FieldInfo>();
				for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
				{
					if (x == typeof(Object) || x == typeof(Component) || x == typeof(Behaviour) || x == typeof(MonoBehaviour) || x == typeof(Transform)) continue;
					// Every instance field is taken, private and [NonSerialized] ones included;
					// Unity's Instantiate copies only public or [SerializeField] fields.
					list.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				}
				return s_Fields[t] = list.ToArray();
			}
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			dst.hideFlags = src.hideFlags;
			if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
			if (src is Transform st)
			{
				var dt = (Transform)dst;
				dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
			}
			foreach (var f in CopyableFields(src.GetType()))
			{
				object v = f.GetValue(src);
				if (v != null && IsPlainReference(v) && f.GetValue(dst) != null) continue;
				f.SetValue(dst, MapValue(v, map, 0));
			}
		}

		// a reference Unity would not serialize (e.g. a cache made by the constructor): the copy keeps its own when it has one
		static bool IsPlainReference(object v)
		{
			Type t = v.GetType();
			return !t.IsValueType && !(v is Object || v is string || v is Array || v is UnityEventBase || v is Delegate)
				&& !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && !IsSerializableClass(t);
		}
		static bool IsSerializableClass(Type t) { return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"); }

		static object MapValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			// Past depth ten the original reference is returned, so the copy shares it; Unity's
			// serializer stops at that depth.
			if (depth > 10) return v;
			if (v is UnityEventBase ev) return ev.CloneRemapped(map);
			if (v is Array a)
			{
				var copy = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType)
					for (int i = 0; i < a.Length; i++) copy.SetValue(MapValue(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var src = (IList)v;
				var dst = (IList)Activator.CreateInstance(t);
				foreach (var e in src) dst.Add(MapValue(e, map, depth + 1));
				return dst;
			}
			if (IsSerializableClass(t))
			{
				// A serializable object reached through several fields yields one shared copy
				// here; Unity serializes such classes inline, giving each field its own copy.
				if (map.TryGetValue(v, out var done)) return done;
				object c = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				map[v] = c;
				for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
					foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(c, MapValue(f.GetValue(v), map, depth + 1));
				return c;
			}
			return v;
		}
	}
}
