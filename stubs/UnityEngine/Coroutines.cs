// Stand-in for Unity's coroutines and yield instructions (engine not rebuilt): scheduler resumed by EngineHost.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_Frame;
		internal double m_ResumeAt;
		internal bool m_Done;
		internal Coroutine() { }
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }

	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public partial class WaitForSecondsRealtime : CustomYieldInstruction
	{
		double m_Until = -1;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_Until < 0) m_Until = Time.realtimeSinceStartupAsDouble + waitTime;
				if (Time.realtimeSinceStartupAsDouble < m_Until) return true;
				m_Until = -1;
				return false;
			}
		}
	}

	public partial class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		public virtual bool isDone { get { return m_IsDone; } }
		// marks the operation done (if not overridden)
		internal void InvokeCompleted()
		{
			m_IsDone = true;
		}
	}

	public static partial class EngineHost
	{
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { m_Owner = owner };
			co.m_Stack.Push(routine);
			s_Coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(Component owner)
		{
			foreach (var c in s_Coroutines)
				if (c.m_Owner == (object)owner) c.m_Done = true;
		}

		static void Advance(Coroutine co)
		{
			while (!co.m_Done)
			{
				var top = co.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					co.m_Done = true;
					Debug.LogException(e, co.m_Owner);
					return;
				}
				if (co.m_Done) return;
				if (!more)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count > 0) continue;
					co.m_Done = true;
					foreach (var waiter in s_Coroutines.Where(c => !c.m_Done && c.m_Wait == co).ToList()) Advance(waiter);
					return;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					co.m_Stack.Push(nested);
					continue;
				}
				co.m_Wait = y;
				co.m_Frame = frameCount;
				if (y is WaitForSeconds w) co.m_ResumeAt = Time.timeAsDouble + w.m_Seconds;
				return;
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.m_Wait;
			if (w is WaitForEndOfFrame) return endOfFrame && frameCount >= co.m_Frame;
			if (endOfFrame) return false;
			switch (w)
			{
				case WaitForSeconds _: return frameCount > co.m_Frame && Time.timeAsDouble >= co.m_ResumeAt;
				case Coroutine other: return other.m_Done;
				case AsyncOperation op: return op.isDone;
				// WaitForFixedUpdate also lands here, so it resumes like a null yield on a later
				// frame, whereas Unity resumes it after the next FixedUpdate step.
				default: return frameCount > co.m_Frame;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var co in s_Coroutines.ToList())
			{
				if (co.m_Done) continue;
				if (co.m_Owner == null || co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
				if (Ready(co, endOfFrame)) Advance(co);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}
	}
}
