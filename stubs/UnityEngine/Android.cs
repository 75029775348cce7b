// Stand-in for Unity's Android bridge (AndroidJavaObject/Class/Exception) and UnityEngine.Android.Permission: logs each call, answers the few the game reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	// the Android UI thread runs it (the stand-in: at once)
	public delegate void AndroidJavaRunnable();

	public partial class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message, string javaStackTrace = "") : base(message) { JavaStackTrace = javaStackTrace; }
		public string JavaStackTrace { get; }
	}

	public partial class AndroidJavaObject : IDisposable
	{
		// host API: the apps installed on the phone; none unless env UNITY_INSTALLED_APPS names them (comma list)
		public static HashSet<string> installedPackages = new HashSet<string>((Environment.GetEnvironmentVariable("UNITY_INSTALLED_APPS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries));
		public static int sdkInt = 28;
		public static bool hasVibrator = true;
		public static bool hasAmplitudeControl = false;
		public static List<string> calls = new List<string>();

		internal string className;
		internal string path;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			Log("<init>", args);
		}

		internal AndroidJavaObject(string className, bool silent) { this.className = className; }

		public void Call(string methodName, params object[] args) => Answer(methodName, args, typeof(void));
		public T Call<T>(string methodName, params object[] args) => (T)Answer(methodName, args, typeof(T));
		public T CallStatic<T>(string methodName, params object[] args) => (T)Answer(methodName, args, typeof(T));
		public T GetStatic<T>(string fieldName) => (T)Answer(fieldName, null, typeof(T));
		/// <summary>
		/// Does nothing here. Unity releases the Java reference.
		/// </summary>
		public void Dispose() { }
		public override string ToString() => path ?? className;

		void Log(string member, object[] args)
		{
			string line = className + "." + member + (args == null ? "" : "(" + string.Join(", ", args.Select(Show)) + ")");
			calls.Add(line);
			Debug.Log("Android >> " + line);
		}

		static string Show(object a)
		{
			if (a == null) return "null";
			if (a is string s) return "\"" + s + "\"";
			if (a is IEnumerable e) return "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]";
			return a.ToString();
		}

		static AndroidJavaObject Obj(string className) => new AndroidJavaObject(className, true);

		object Answer(string member, object[] args, Type type)
		{
			Log(member, args);
			string arg0 = args != null && args.Length > 0 ? args[0] as string : null;
			switch (member)
			{
				case "currentActivity": return Obj("android.app.Activity");
				case "runOnUiThread": ((AndroidJavaRunnable)args[0])(); return null;
				case "SDK_INT": return sdkInt;
				case "DIRECTORY_PICTURES": return "Pictures";
				case "getPackageName": return Application.identifier;
				case "getPackageManager": return Obj("android.content.pm.PackageManager");
				case "getSystemService": return Obj(arg0 == "vibrator" ? "android.os.Vibrator" : "java.lang.Object");
				case "hasVibrator": return hasVibrator;
				case "hasAmplitudeControl": return hasAmplitudeControl;
				case "createOneShot": case "createWaveform": return Obj("android.os.VibrationEffect");
				case "getExternalStoragePublicDirectory":
				case "getExternalStorageDirectory":
					string dir = Path.Combine(Application.persistentDataPath, arg0 ?? "");
					Directory.CreateDirectory(dir);
					return new AndroidJavaObject("java.io.File", true) { path = dir };
				case "getAbsolutePath":
				case "getPath":
				case "toString":
					return path ?? className;
				case "getPackageInfo":
					if (arg0 != null && installedPackages.Contains(arg0)) return Obj("android.content.pm.PackageInfo");
					throw new AndroidJavaException("android.content.pm.PackageManager$NameNotFoundException: " + arg0);
			}
			// Unknown members give null, zero or a placeholder object here. Unity calls into Java
			// and throws when the member is missing.
			if (type == typeof(void)) return null;
			if (typeof(AndroidJavaObject).IsAssignableFrom(type)) return Obj("java.lang.Object");
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}
	}

	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true) { }
	}
}

namespace UnityEngine.Android
{
	public partial struct Permission
	{
		public const string Camera = "android.permission.CAMERA";
		public const string Microphone = "android.permission.RECORD_AUDIO";
		public const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";
		public const string CoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
		public const string ExternalStorageRead = "android.permission.READ_EXTERNAL_STORAGE";
		public const string ExternalStorageWrite = "android.permission.WRITE_EXTERNAL_STORAGE";

		// host API: granted permissions; all known ones at start except those in env UNITY_DENIED_PERMISSIONS (comma list)
		public static HashSet<string> granted = new HashSet<string>(new[] { Camera, Microphone, FineLocation, CoarseLocation, ExternalStorageRead, ExternalStorageWrite }.Where(p => !Denied(p)));

		// a denied entry may be the full name ("android.permission.CAMERA") or its last part ("CAMERA")
		static bool Denied(string permission)
		{
			string env = Environment.GetEnvironmentVariable("UNITY_DENIED_PERMISSIONS") ?? "";
			return env.Split(',').Select(s => s.Trim()).Any(s => s.Length > 0 && (string.Equals(s, permission, StringComparison.OrdinalIgnoreCase)
				|| string.Equals("android.permission." + s, permission, StringComparison.OrdinalIgnoreCase)));
		}

		public static bool HasUserAuthorizedPermission(string permission) => granted.Contains(permission);

		/// <summary>
		/// The answer is decided at once from the environment. Android shows the user a prompt and
		/// answers later.
		/// </summary>
		public static void RequestUserPermission(string permission)
		{
			bool ok = !Denied(permission);
			Debug.Log("Permission >> RequestUserPermission >> " + permission + " >> " + (ok ? "granted" : "denied"));
			if (ok) granted.Add(permission);
		}
	}
}
