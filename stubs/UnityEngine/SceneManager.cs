// Stand-in for Unity's UnityEngine.SceneManagement (engine not rebuilt): scenes are builders registered by the host, loaded at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public partial struct Scene
	{
		readonly int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }
		public string name { get { return SceneManager.NameOf(m_Handle); } }
		public override bool Equals(object o) { return o is Scene s && s.m_Handle == m_Handle; }
		public override int GetHashCode() { return m_Handle; }
	}

	public static partial class SceneManager
	{
		static readonly List<(string name, Action build)> s_Scenes = new List<(string, Action)>();
		internal static int s_Current = -2;
		static int s_Pending = -2;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static void Register(string name, Action build)
		{
			int i = s_Scenes.FindIndex(s => s.name == name);
			if (i >= 0) s_Scenes[i] = (name, build);
			else s_Scenes.Add((name, build));
		}

		internal static string NameOf(int handle)
		{
			if (handle == -1) return "DontDestroyOnLoad";
			return handle >= 0 && handle < s_Scenes.Count ? s_Scenes[handle].name : "";
		}

		public static Scene GetActiveScene() { return new Scene(s_Current); }

		/// <summary>
		/// Only a registered name is matched here, unlike Unity, which also accepts a scene path.
		/// </summary>
		public static void LoadScene(string sceneName)
		{
			int i = s_Scenes.FindIndex(s => s.name == sceneName);
			if (i < 0)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			s_Pending = i;
		}

		internal static void ResetState() { s_Pending = -2; s_Current = -2; }

		internal static void DoPendingLoad()
		{
			if (s_Pending < 0) return;
			int index = s_Pending;
			s_Pending = -2;
			foreach (var go in GameObject.s_All.ToArray())
				if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroy) go.DestroyNow();
			GameObject.s_All.RemoveAll(g => g.m_Destroyed);
			s_Current = index;
			EngineHost.s_Defer++;
			try { s_Scenes[index].build(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { EngineHost.s_Defer--; }
			EngineHost.FlushDeferred();
			try { sceneLoaded?.Invoke(new Scene(index), LoadSceneMode.Single); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}
}
