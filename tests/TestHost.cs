using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalrania.Tests
{
	// A fresh engine and phone storage for each test; the player's scenes registered; logs captured.
	public abstract class TestHost : IDisposable
	{
		protected readonly List<string> logs = new List<string>();
		readonly Application.LogCallback capture;

		/// <summary>
		/// Tests run one at a time: the engine, environment variables and static values are shared
		/// by all of them.
		/// </summary>
		protected TestHost()
		{
			EngineHost.Reset();
			// A new temp folder for each test, so downloads, cache and pictures never carry over.
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("zalrania").FullName);
			Environment.SetEnvironmentVariable("UNITY_OFFLINE", null);
			Zalrania.Player.Scenes.RegisterAll();
			// Adding and reading both lock logs, so Logged never reads while a message is added.
			capture = (condition, stack, type) => { lock (logs) logs.Add(condition); };
			Application.logMessageReceived += capture;
		}

		// an object of that name is active (on screen)
		protected static bool Shown(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.name == name && t.gameObject.activeInHierarchy);

		protected bool Logged(string part) { lock (logs) return logs.Exists(l => l.Contains(part)); }

		protected static void Load(string scene)
		{
			SceneManager.LoadScene(scene);
			// One frame so the new scene is active before the caller looks at it.
			EngineHost.Frame();
		}

		public virtual void Dispose()
		{
			// Unhooked before the reset, so logs from the next test never land in this list.
			Application.logMessageReceived -= capture;
			EngineHost.Reset();
		}
	}
}
