// The start: the host's part of the Unity player. It registers the scenes, loads Dispatcher, runs
// frames (~60 a second) and reads the user's commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zalrania.Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Scenes.RegisterAll();
			SceneManager.LoadScene("Dispatcher");
			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();
			EngineHost.RunFor(0.5);
			while (true)
			{
				string line;
				if (lines.TryTake(out line))
				{
					Console.WriteLine("> " + line);
					if (!Commands.Execute(line)) return 0;
				}
				else if (lines.IsCompleted) return 0;
				else EngineHost.RunFor(0.05);
			}
		}
	}
}
