// Stand-in for Unity's UnityEngine.PlayerPrefs (engine not rebuilt): typed keys kept in PlayerPrefs.json under persistentDataPath, saved at each change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public partial class PlayerPrefs
	{
		static readonly object s_Lock = new object();
		static string s_Path;
		static JObject s_Data = new JObject();

		static JObject Data
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (path != s_Path)
				{
					s_Path = path;
					s_Data = new JObject();
					try { if (File.Exists(path)) s_Data = JObject.Parse(File.ReadAllText(path)); }
					catch (System.Exception e) { Debug.LogWarning("PlayerPrefs >> unreadable " + path + ": " + e.Message); }
				}
				return s_Data;
			}
		}

		static void Set(string key, JToken value)
		{
			// Every Set writes the whole file to disk immediately, whereas Unity keeps changes in
			// memory until Save is called or the application quits.
			lock (s_Lock) { Data[key] = value; Save(); }
		}
		static JToken Get(string key, JTokenType type)
		{
			lock (s_Lock) { var t = Data[key]; return t != null && t.Type == type ? t : null; }
		}

		public static bool HasKey(string key) { lock (s_Lock) return Data[key] != null; }
		public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
		public static void SetString(string key, string value) { Set(key, new JValue(value ?? "")); }
		public static int GetInt(string key, int defaultValue = 0) { var t = Get(key, JTokenType.Integer); return t == null ? defaultValue : (int)t; }
		public static string GetString(string key, string defaultValue = "") { var t = Get(key, JTokenType.String); return t == null ? defaultValue : (string)t; }
		public static void Save()
		{
			lock (s_Lock)
			{
				var d = Data;
				File.WriteAllText(s_Path, d.ToString());
			}
		}
	}
}
