// The scenes of the build, by the names the code loads; Dispatcher is the first.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zalrania.Player
{
	public static partial class Scenes
	{
		static bool registered;

		public static void RegisterAll()
		{
			if (registered) return;
			registered = true;
			LayerMask.Register(8, "VRUI");
			LayerMask.Register(9, "ModelTransparent");
			Register("Dispatcher", Dispatcher);
			Register("Scan", Scan);
			Register("Play", Play);
			Register("Deck", Deck);
		}

		static void Register(string name, Action build)
		{
			SceneManager.Register(name, () =>
			{
				Builder.Begin();
				build();
				Builder.WireAll();
			});
		}

		// Dispatcher: sets the fetch settings and opens the next scene; the deep-link receiver stays for the
		// whole run, as the native plug-in's message target does.
		static void Dispatcher()
		{
			var go = Builder.Go("Dispatcher");
			Builder.On<Zalrania.Dispatcher.Dispatcher>(go);
			var deeplinker = Builder.Add<Zalrania.DeepLinker.Deeplinker>("Deeplinker");
			UnityEngine.Object.DontDestroyOnLoad(deeplinker.gameObject);
		}
	}
}
