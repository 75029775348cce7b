// Stand-in for the Unity player loop (engine not rebuilt): frames, life-cycle messages, destroy queue, scene loads; driven by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		internal static int s_Defer;
		static readonly List<Component> s_Deferred = new List<Component>();
		static readonly List<(Object obj, double at)> s_DestroyQueue = new List<(Object, double)>();

		public static int frameCount { get; private set; }

		public static void Frame()
		{
			frameCount++;
			Time.NewFrame();
			Compact();
			for (int i = 0; i < s_Framed.Count; i++)
			{
				var c = s_Framed[i];
				if (!c.m_Live || c.m_Started || c.m_Destroyed) continue;
				c.m_Started = true;
				if (c.m_Info.Start != null && Invoke(c, c.m_Info.Start, null, false) is IEnumerator e && c is MonoBehaviour mb && mb.isActiveAndEnabled) mb.StartCoroutine(e);
			}
			XR.XRSettings.TrackHead();
			int n = s_Framed.Count;
			for (int i = 0; i < n; i++)
			{
				var c = s_Framed[i];
				if (c.m_Live && c.m_Started && !c.m_Destroyed && c.m_Info.Update != null) Invoke(c, c.m_Info.Update, null, false);
			}
			RunCoroutines(false);
			n = s_Framed.Count;
			for (int i = 0; i < n; i++)
			{
				var c = s_Framed[i];
				if (c.m_Live && c.m_Started && !c.m_Destroyed && c.m_Info.LateUpdate != null) Invoke(c, c.m_Info.LateUpdate, null, false);
			}
			RunCoroutines(true);
			var due = s_DestroyQueue.Where(d => d.at <= Time.timeAsDouble).ToList();
			s_DestroyQueue.RemoveAll(d => d.at <= Time.timeAsDouble);
			foreach (var d in due) d.obj.DestroyNow();
			SceneManager.DoPendingLoad();
		}

		public static bool RunUntil(Func<bool> condition, double timeoutSeconds)
		{
			var sw = Stopwatch.StartNew();
			while (sw.Elapsed.TotalSeconds < timeoutSeconds)
			{
				if (condition()) return true;
				PacedFrame(sw);
			}
			return condition();
		}

		public static void RunFor(double seconds)
		{
			var sw = Stopwatch.StartNew();
			while (sw.Elapsed.TotalSeconds < seconds) PacedFrame(sw);
		}

		static void PacedFrame(Stopwatch sw)
		{
			double start = sw.Elapsed.TotalMilliseconds;
			Frame();
			int rest = (int)(16 - (sw.Elapsed.TotalMilliseconds - start));
			if (rest > 0) Thread.Sleep(rest);
		}

		public static void Reset()
		{
			s_Defer = 0;
			s_Deferred.Clear();
			s_DestroyQueue.Clear();
			foreach (var c in s_Coroutines) c.m_Done = true;
			s_Coroutines.Clear();
			foreach (var go in GameObject.s_All.ToArray()) if (go.transform.m_Parent == null) go.DestroyNow();
			foreach (var so in ScriptableObject.s_Live.ToArray()) so.DestroyNow();
			GameObject.s_All.Clear();
			s_Framed.Clear();
			SceneManager.ResetState();
		}

		public static void SendToAll(string message, object arg)
		{
			Compact();
			foreach (var c in GameObject.s_All.SelectMany(g => g.m_Components).Where(c => c.m_Live && c is MonoBehaviour).ToList())
				if (c.m_Live && !c.m_Destroyed) Send(c, message, arg, arg != null);
		}

		// ---- components and activation ----
		// components having Start, Update or LateUpdate, in creation order; destroyed ones dropped at the next frame
		static readonly List<Component> s_Framed = new List<Component>();
		internal static bool s_Dirty;

		internal sealed class Messages { public MethodInfo Start, Update, LateUpdate; }
		static readonly Dictionary<Type, Messages> s_Info = new Dictionary<Type, Messages>();

		internal static void Register(Component c)
		{
			if (!s_Info.TryGetValue(c.GetType(), out var info))
			{
				var t = c.GetType();
				s_Info[t] = info = new Messages { Start = Find(t, "Start", false), Update = Find(t, "Update", false), LateUpdate = Find(t, "LateUpdate", false) };
			}
			c.m_Info = info;
			if (info.Start != null || info.Update != null || info.LateUpdate != null) s_Framed.Add(c);
		}

		static void Compact()
		{
			if (!s_Dirty) return;
			s_Dirty = false;
			GameObject.s_All.RemoveAll(g => g.m_Destroyed);
			s_Framed.RemoveAll(c => c.m_Destroyed);
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		// brings one component's Awake/OnEnable/OnDisable state in line with its object's activity
		internal static void Update1(Component c)
		{
			if (c.m_Destroyed || c.gameObject == null) return;
			if (s_Defer > 0)
			{
				if (!c.m_Queued) { c.m_Queued = true; s_Deferred.Add(c); }
				return;
			}
			bool active = c.gameObject.activeInHierarchy;
			if (active && !c.m_Awoken)
			{
				c.m_Awoken = true;
				Call(c, "Awake");
				if (c.m_Destroyed) return;
				active = c.gameObject.activeInHierarchy;
			}
			bool want = active && (!(c is Behaviour b) || b.m_Enabled);
			if (want && !c.m_Live)
			{
				c.m_Live = true;
				Call(c, "OnEnable");
			}
			else if (!want && c.m_Live)
			{
				c.m_Live = false;
				Call(c, "OnDisable");
			}
			if (!active) StopCoroutines(c);
		}

		internal static void Refresh(GameObject go)
		{
			var list = new List<Component>();
			Gather(go, list);
			foreach (var c in list) Update1(c);
		}
		static void Gather(GameObject go, List<Component> list)
		{
			list.AddRange(go.m_Components);
			foreach (var t in go.transform.m_Children) Gather(t.gameObject, list);
		}

		internal static void FlushDeferred()
		{
			while (s_Defer == 0 && s_Deferred.Count > 0)
			{
				var list = s_Deferred.ToList();
				s_Deferred.Clear();
				foreach (var c in list) { c.m_Queued = false; Update1(c); }
			}
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			s_DestroyQueue.Add((obj, t > 0 ? Time.timeAsDouble + t : double.NegativeInfinity));
		}

		// ---- messages ----
		static readonly Dictionary<(Type, string, bool), MethodInfo> s_Methods = new Dictionary<(Type, string, bool), MethodInfo>();

		// the most derived method of that name, any access; without an argument only a parameterless one, with one the one-parameter form first
		static MethodInfo Find(Type type, string name, bool hasArg)
		{
			lock (s_Methods)
			{
				if (s_Methods.TryGetValue((type, name, hasArg), out var m)) return m;
				for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name && x.GetParameters().Length <= (hasArg ? 1 : 0) && !x.IsGenericMethodDefinition)
						.OrderBy(x => -x.GetParameters().Length).FirstOrDefault();
				return s_Methods[(type, name, hasArg)] = m;
			}
		}

		internal static object Call(Object target, string name) { return Call(target, name, null, false); }

		internal static object Call(Object target, string name, object arg, bool hasArg)
		{
			var m = Find(target.GetType(), name, hasArg);
			if (m == null) return null;
			return Invoke(target, m, arg, hasArg);
		}

		// sends a message; true when the receiver has the method
		internal static bool Send(Object target, string name, object arg, bool hasArg)
		{
			var m = Find(target.GetType(), name, hasArg);
			if (m == null) return false;
			Invoke(target, m, arg, hasArg);
			return true;
		}

		static object Invoke(Object target, MethodInfo m, object arg, bool hasArg)
		{
			var ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				args = new[] { arg != null && pt.IsInstanceOfType(arg) ? arg : pt.IsValueType ? Activator.CreateInstance(pt) : null };
			}
			try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Debug.LogException(e, target); return null; }
		}
	}
}
