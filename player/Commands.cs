// The player's input commands: what a phone user does, typed one per line.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Zalrania.Player
{
	/// <summary>
	/// Each command line is parsed here and turned into faked device input, direct component
	/// changes or messages, with engine frames run between steps so the scene can react.
	/// </summary>
	public static class Commands
	{
		public const string Help = "commands: camera <image|none> | click <name> | press <name> | release <name> | type <name> <text> | slider <name> <value>"
			+ " | tap <x> <y> | drag <x1> <y1> <x2> <y2> | pinch <x> <y> <from> <to> | tilt <x> <y> <z> | turn landscape|portrait | shake | back | pad <button> | stick <axis> <value>"
			+ " | deeplink <url> | send <object> <method> [arg] | network on|off | background | foreground | wait <seconds> | show | quit";

		/// <summary>
		/// Invariant culture makes 0.5 parse the same on any machine; a malformed number throws a
		/// FormatException, which Execute reports.
		/// </summary>
		static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

		// Runs one command; false when the player should stop.
		public static bool Execute(string line)
		{
			string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0) return true;
			// rest keeps everything after the first space, inner spaces included: camera shots/a
			// b.png gives shots/a b.png.
			string rest = a.Length > 1 ? line.Trim().Substring(line.Trim().IndexOf(' ') + 1) : "";
			try
			{
				// Any failure inside, such as a missing argument, an unknown object or a missing
				// component, is printed and the player goes on.
				switch (a[0])
				{
					case "quit": return false;
					case "wait": EngineHost.RunFor(F(a[1])); break;
					case "show": Console.Write(Show()); break;
					case "camera": WebCamTexture.imagePath = rest == "none" ? null : rest; break;
					case "click": Click(Find(rest)); break;
					case "press": Pointer(Find(rest), EventTriggerType.PointerDown); break;
					case "release": Pointer(Find(rest), EventTriggerType.PointerUp); break;
					// The text is whatever follows the name: type password open sesame sets the
					// field to open sesame.
					case "type": Find(a[1]).GetComponent<InputField>().text = line.Trim().Substring(line.Trim().IndexOf(a[1]) + a[1].Length).Trim(); break;
					case "slider": Find(a[1]).GetComponent<Slider>().value = F(a[2]); break;
					case "tap": Touches(new[] { new Vector2(F(a[1]), F(a[2])) }, new[] { new Vector2(F(a[1]), F(a[2])) }, 2); break;
					case "drag": Touches(new[] { new Vector2(F(a[1]), F(a[2])) }, new[] { new Vector2(F(a[3]), F(a[4])) }, 20); break;
					case "pinch":
						{
							// Two fingers sit on the horizontal line through x, y, first from
							// apart, then to apart: pinch 500 800 200 400 moves them from 400 and
							// 600 to 300 and 700.
							float x = F(a[1]), y = F(a[2]), d0 = F(a[3]) / 2, d1 = F(a[4]) / 2;
							Touches(new[] { new Vector2(x - d0, y), new Vector2(x + d0, y) }, new[] { new Vector2(x - d1, y), new Vector2(x + d1, y) }, 20);
							break;
						}
					case "tilt": Tilt(Quaternion.Euler(F(a[1]), F(a[2]), F(a[3]))); EngineHost.RunFor(0.1); break;
					case "turn": Screen.orientation = a[1] == "landscape" ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait; EngineHost.RunFor(0.1); break;
					case "shake":
						for (int i = 0; i < 12; i++) { Input.acceleration = new Vector3(i % 2 == 0 ? 3 : -3, 0, 0); EngineHost.Frame(); }
						Input.acceleration = Vector3.zero; break;
					case "back": Input.SetKey(KeyCode.Escape, true); EngineHost.Frame(); Input.SetKey(KeyCode.Escape, false); EngineHost.Frame(); break;
					case "pad": Input.SetButton(a[1], true); EngineHost.RunFor(0.05); Input.SetButton(a[1], false); EngineHost.Frame(); break;
					case "stick": Input.SetAxis(a[1], F(a[2])); break;
					case "deeplink": Find("Deeplinker").SendMessage("SetDeepLinkingURL", rest); break;
					case "send": Find(a[1]).SendMessage(a[2], a.Length > 3 ? string.Join(" ", a.Skip(3)) : null); break;
					// off sets UNITY_OFFLINE to 1; on removes the variable, since a null value
					// deletes it.
					case "network": Environment.SetEnvironmentVariable("UNITY_OFFLINE", a[1] == "off" ? "1" : null); break;
					// Every object gets the pause message first, then the focus one; background
					// and foreground send opposite values.
					case "background": EngineHost.SendToAll("OnApplicationPause", true); EngineHost.SendToAll("OnApplicationFocus", false); break;
					case "foreground": EngineHost.SendToAll("OnApplicationPause", false); EngineHost.SendToAll("OnApplicationFocus", true); break;
					default: Console.WriteLine(Help); break;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("player >> " + a[0] + " >> " + e.Message);
			}
			return true;
		}

		// The phone held so that its camera looks that way (x down, y right, z roll; 0 0 0 = level, ahead).
		public static void Tilt(Quaternion view) => Input.gyro.attitude = Quaternion.Inverse(Quaternion.Euler(90, 0, 0)) * view * Quaternion.Inverse(Quaternion.Euler(0, 0, 180));

		// The active GameObject of that name (the last one built when several are active).
		// "name#2": the second of several active objects of that name, in the order show lists them (e.g. deck cards).
		public static GameObject Find(string name)
		{
			int hash = name.LastIndexOf('#'), n = 0;
			// The suffix counts only after a # that is not the first character and when it is
			// followed by an integer: Card#2 means the second Card, while #2 or Card#x are taken
			// as written.
			if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) name = name.Substring(0, hash);
			var all = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == name && g.activeInHierarchy).ToList();
			// Without a suffix n stays 0 and the last match is chosen; an index past the end gives
			// null and the exception below.
			GameObject go = n > 0 ? all.ElementAtOrDefault(n - 1) : all.LastOrDefault();
			if (go == null) throw new ArgumentException("no active object named " + name);
			return go;
		}

		public static void Click(GameObject go)
		{
			var toggle = go.GetComponent<Toggle>();
			// A toggle flips, a button is pressed, and anything else gets its PointerClick trigger
			// entries; an object with none of these throws inside Pointer.
			if (toggle != null) toggle.isOn = !toggle.isOn;
			else if (go.GetComponent<Button>() != null) go.GetComponent<Button>().Press();
			else Pointer(go, EventTriggerType.PointerClick);
			EngineHost.Frame();
		}

		static void Pointer(GameObject go, EventTriggerType type)
		{
			var data = new PointerEventData(EventSystem.current);
			// The event data carries no position; every entry of the requested type runs, in the
			// order it was added.
			foreach (var entry in go.GetComponent<EventTrigger>().triggers.Where(e => e.eventID == type)) entry.callback.Invoke(data);
			EngineHost.Frame();
		}

		// Fingers go from their start to their end positions over that many frames, then lift.
		static void Touches(Vector2[] from, Vector2[] to, int frames)
		{
			// a drag that starts on a UI element drags it, as the event system's touch input does
			var data = new PointerEventData(EventSystem.current) { position = from[0], pressPosition = from[0] };
			var hits = new System.Collections.Generic.List<RaycastResult>();
			// Only multi-frame gestures (drag, pinch) look for a UI element under the first
			// finger's starting point.
			if (frames > 2 && EventSystem.current != null) EventSystem.current.RaycastAll(data, hits);
			// The first hit in raycast order whose object, or one of its ancestors, handles
			// begin-drag becomes the dragged object.
			GameObject dragged = hits.Select(h => ExecuteEvents.GetEventHandler<IBeginDragHandler>(h.gameObject)).FirstOrDefault(g => g != null);
			for (int f = 0; f <= frames; f++)
			{
				var touches = new Touch[from.Length];
				for (int i = 0; i < from.Length; i++)
				{
					// Step gives the share of the path covered, and prev uses the sample before,
					// so the first delta is zero. Each move is 2f/(frames·(frames+1)) of the path:
					// with 20 frames, frame 1 moves 2/420 and frame 20 moves 40/420.
					Vector2 p = Vector2.Lerp(from[i], to[i], Step(f, frames)), prev = Vector2.Lerp(from[i], to[i], Step(Math.Max(f - 1, 0), frames));
					touches[i] = new Touch { fingerId = i, position = p, deltaPosition = p - prev, phase = f == 0 ? TouchPhase.Began : f == frames ? TouchPhase.Ended : TouchPhase.Moved };
				}
				Input.SetTouches(touches);
				Input.SetMouse(touches[0].position, f < frames);
				EngineHost.RunFor(1.0 / 60);
				if (dragged != null)
				{
					data.delta = touches[0].position - data.position;
					data.position = touches[0].position;
					// Events follow the event system's order: pointer down and begin drag at the
					// start, drag on each middle sample, end drag and pointer up at the last.
					if (f == 0) { ExecuteEvents.Execute(dragged, data, ExecuteEvents.pointerDownHandler); ExecuteEvents.Execute(dragged, data, ExecuteEvents.beginDragHandler); }
					else if (f < frames) ExecuteEvents.Execute(dragged, data, ExecuteEvents.dragHandler);
					else { ExecuteEvents.Execute(dragged, data, ExecuteEvents.endDragHandler); ExecuteEvents.Execute(dragged, data, ExecuteEvents.pointerUpHandler); }
				}
			}
			// With no arguments every touch is cleared, and one more frame lets the scene see the
			// fingers lift.
			Input.SetTouches();
			EngineHost.Frame();
		}

		// A finger speeds up along its path, as a real one does: no two moves are the same.
		static float Step(int f, int frames) => (float)(f * (f + 1)) / (frames * (frames + 1));

		// The active scene, its visible screens (active children of canvases), buttons and texts.
		public static string Show()
		{
			var sb = new StringBuilder("scene: " + SceneManager.GetActiveScene().name + "\n");
			foreach (var canvas in Object.FindObjectsOfType<Canvas>())
			{
				// There is one screens line per active canvas, nested ones included, so the play
				// screen's own canvas lists its panels on a line of its own.
				sb.Append("screens:");
				foreach (Transform child in canvas.transform) if (child.gameObject.activeSelf) sb.Append(" " + child.name);
				sb.Append("\n");
			}
			sb.Append("buttons:");
			// Every active Selectable is listed by object name; for buttons made by
			// Builder.Button, that name is the handler's.
			foreach (var b in Object.FindObjectsOfType<Selectable>()) sb.Append(" " + b.name);
			sb.Append("\n");
			foreach (var t in Object.FindObjectsOfType<Text>()) if (!string.IsNullOrEmpty(t.text)) sb.Append("  " + t.name + ": " + t.text + "\n");
			return sb.ToString();
		}
	}
}
