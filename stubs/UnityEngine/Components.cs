// Stand-in for Unity's Component, Behaviour, MonoBehaviour and ScriptableObject (engine not rebuilt): life-cycle state, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal static GameObject s_Pending;
		internal bool m_Awoken, m_Live, m_Started, m_Queued;
		internal EngineHost.Messages m_Info;

		public Component() { gameObject = s_Pending; }

		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject?.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (this is Transform)
			{
				if (gameObject == null || gameObject.m_Dying) m_Destroyed = true;
				else Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			if (m_Live)
			{
				m_Live = false;
				EngineHost.Call(this, "OnDisable");
			}
			EngineHost.StopCoroutines(this);
			if (m_Awoken) EngineHost.Call(this, "OnDestroy");
			m_Destroyed = true;
			EngineHost.s_Dirty = true;
			gameObject?.m_Components.Remove(this);
		}
	}

	public partial class Behaviour : Component
	{
		internal bool m_Enabled = true;
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				EngineHost.Update1(this);
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy && !m_Destroyed; } }
	}

	public partial class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (gameObject == null || !gameObject.activeInHierarchy || m_Destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineHost.StartCoroutine(this, routine);
		}
	}

	public partial class ScriptableObject : Object
	{
		internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			so.Created();
			return so;
		}
		internal void Created()
		{
			s_Live.Add(this);
			EngineHost.Call(this, "Awake");
			EngineHost.Call(this, "OnEnable");
		}
		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			EngineHost.Call(this, "OnDisable");
			EngineHost.Call(this, "OnDestroy");
			m_Destroyed = true;
			s_Live.Remove(this);
		}
	}
}
