// Stand-in for Unity's UnityEngine.Application and its enums (engine not rebuilt): paths and settings from the environment, log callback, OpenURL record.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		public static readonly List<string> openedURLs = new List<string>();

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			try
			{
				logMessageReceived?.Invoke(condition, stackTrace, type);
			}
			catch (Exception e) { Console.Out.WriteLine("[Exception] in logMessageReceived handler: " + e); }
		}

		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p))
					p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Zalrania");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string streamingAssetsPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH");
				return string.IsNullOrEmpty(p) ? Path.Combine(AppContext.BaseDirectory, "StreamingAssets") : p;
			}
		}
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		/// <summary>
		/// Always Android in this stub, whereas Unity reports the platform the player actually runs
		/// on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static NetworkReachability internetReachability
		{
			get { return Environment.GetEnvironmentVariable("UNITY_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
		}
		public static string identifier { get { return "com.zalrania.kubitycardboard"; } }
		public static string version { get { return "1.0.0"; } }

		/// <summary>
		/// Only logs and records the address here; Unity hands it to the operating system to open.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application >> OpenURL >> " + url);
			openedURLs.Add(url);
		}
	}
}
