// Stand-in for Unity's UnityEngine.Events (engine not rebuilt): UnityEvent with inspector-wired (persistent) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract partial class UnityEventBase
	{
		internal struct Persistent { public Object target; public string method; public object argument; public bool hasArgument; }
		internal List<Persistent> m_Persistent = new List<Persistent>();
		internal List<Delegate> m_Calls = new List<Delegate>();

		// an inspector-wired listener: calls the named public method on target (with the event's arguments, or none)
		public void AddPersistentListener(Object target, string methodName)
		{
			m_Persistent.Add(new Persistent { target = target, method = methodName });
		}
		// an inspector-wired listener with a fixed argument (Unity's "static parameter")
		public void AddPersistentListener(Object target, string methodName, object argument)
		{
			m_Persistent.Add(new Persistent { target = target, method = methodName, argument = argument, hasArgument = true });
		}
		public void RemoveAllListeners() { m_Calls.Clear(); }

		protected void AddCall(Delegate d) { if (d != null) m_Calls.Add(d); }
		protected void RemoveCall(Delegate d) { int i = m_Calls.LastIndexOf(d); if (i >= 0) m_Calls.RemoveAt(i); }
		protected Delegate[] Calls() { return m_Calls.ToArray(); }

		internal UnityEventBase CloneRemapped(IDictionary<object, object> map)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			copy.m_Persistent = m_Persistent.Select(p => { if (p.target != null && map.TryGetValue(p.target, out var t)) p.target = (Object)t; return p; }).ToList();
			return copy;
		}

		/// <summary>
		/// Listeners are matched by name through reflection on every call. One without a fixed
		/// argument falls back from the event's full argument list to no arguments, then to the
		/// first argument alone. Unity instead binds each persistent call to one stored signature.
		/// </summary>
		protected void InvokePersistent(params object[] args)
		{
			foreach (var p in m_Persistent.ToArray())
			{
				if (p.target == null) continue;
				var methods = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == p.method).ToArray();
				object[] callArgs = null;
				MethodInfo method = null;
				if (p.hasArgument)
				{
					method = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && (p.argument == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(p.argument)));
					callArgs = new[] { p.argument };
				}
				else
				{
					method = methods.FirstOrDefault(m => Fits(m, args));
					callArgs = args;
					if (method == null)
					{
						method = methods.FirstOrDefault(m => m.GetParameters().Length == 0);
						callArgs = new object[0];
					}
					if (method == null && args.Length > 1)
					{
						method = methods.FirstOrDefault(m => Fits(m, args.Take(1).ToArray()));
						callArgs = args.Take(1).ToArray();
					}
				}
				if (method == null)
				{
					Debug.LogError("UnityEvent >> no method " + p.method + " on " + p.target.GetType().Name + " fitting the event");
					continue;
				}
				method.Invoke(p.target, BindingFlags.DoNotWrapExceptions, null, callArgs, null);
			}
		}

		static bool Fits(MethodInfo m, object[] args)
		{
			var ps = m.GetParameters();
			if (ps.Length != args.Length) return false;
			for (int i = 0; i < ps.Length; i++)
				if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
			return true;
		}
	}

	[Serializable]
	public partial class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void Invoke()
		{
			InvokePersistent();
			foreach (UnityAction c in Calls()) c();
		}
	}

	[Serializable]
	public partial class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0)
		{
			InvokePersistent(arg0);
			foreach (UnityAction<T0> c in Calls()) c(arg0);
		}
	}

	[Serializable]
	public partial class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
		public void Invoke(T0 arg0, T1 arg1)
		{
			InvokePersistent(arg0, arg1);
			foreach (UnityAction<T0, T1> c in Calls()) c(arg0, arg1);
		}
	}

	[Serializable]
	public partial class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			InvokePersistent(arg0, arg1, arg2);
			foreach (UnityAction<T0, T1, T2> c in Calls()) c(arg0, arg1, arg2);
		}
	}

	[Serializable]
	public partial class UnityEvent<T0, T1, T2, T3> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddCall(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
		{
			InvokePersistent(arg0, arg1, arg2, arg3);
			foreach (UnityAction<T0, T1, T2, T3> c in Calls()) c(arg0, arg1, arg2, arg3);
		}
	}
}
