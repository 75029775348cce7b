// Stand-in for Unity's device classes (engine not rebuilt): SystemInfo, Handheld, TouchScreenKeyboard, WebCamTexture (frames from an image file) and XR.XRSettings (Cardboard head pose from the gyro).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using StbImageSharp;

namespace UnityEngine
{
	public static partial class SystemInfo
	{
		/// <summary>
		/// Fixed, settable values in this stub; Unity reports the device's own model and operating
		/// system and gives these properties no setter.
		/// </summary>
		public static string deviceModel { get; set; } = "Zalrania Phone";
		public static string operatingSystem { get; set; } = "Android OS 9 / API-28";

		// stable for a given persistentDataPath (one "device" per data folder)
		public static string deviceUniqueIdentifier
		{
			get
			{
				// Hashes the data folder path, so every stub "device" using the same folder shares
				// one id; Unity derives the id from the device instead.
				byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}

	public partial class Handheld
	{
		public static int vibrateCount;

		/// <summary>
		/// Only counts calls and logs; no motor runs.
		/// </summary>
		public static void Vibrate()
		{
			vibrateCount++;
			Debug.Log("Handheld >> Vibrate");
		}
	}

	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, NintendoNetworkAccount, Social, Search, DecimalPad, OneTimeCode }

	public partial class TouchScreenKeyboard
	{
		public static bool hideInput { get; set; }
		public static TouchScreenKeyboard last { get; set; }
		public static bool visible => last != null && last.active;

		public string text { get; set; }
		public bool active { get; set; } = true;
		public TouchScreenKeyboardType type { get; private set; }
		public bool secure { get; private set; }
		public int characterLimit { get; set; }

		/// <summary>
		/// No keyboard is shown, and autocorrection, alert and textPlaceholder are ignored. The
		/// text changes only when the caller sets it, unlike Unity, where the user types into the
		/// system keyboard.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
		{
			Debug.Log("TouchScreenKeyboard >> Open >> " + keyboardType + (secure ? " secure" : "") + (multiline ? " multiline" : ""));
			last = new TouchScreenKeyboard { text = text ?? "", type = keyboardType, secure = secure, characterLimit = characterLimit };
			return last;
		}
	}

	public partial struct WebCamDevice
	{
		public WebCamDevice(string name, bool isFrontFacing) { this.name = name; this.isFrontFacing = isFrontFacing; }
		public string name { get; }
		public bool isFrontFacing { get; }
	}

	public partial class WebCamTexture : Texture
	{
		// host API: the image file the camera sees (null, missing or unreadable → no frame)
		public static string imagePath;

		public static WebCamDevice[] devices => Environment.GetEnvironmentVariable("UNITY_NO_CAMERA") == "1"
			? new WebCamDevice[0] : new[] { new WebCamDevice("Camera 0", false) };

		string loadedPath;
		DateTime loadedTime;
		Color32[] pixels;
		int pw, ph;
		int updatedFrame = -1;
		bool firstFrame;

		public string deviceName { get; set; }
		public int requestedWidth { get; set; }
		public int requestedHeight { get; set; }
		public float requestedFPS { get; set; }
		public bool isPlaying { get; private set; }

		public WebCamTexture(string deviceName) : this(deviceName, 0, 0, 0) { }
		/// <summary>
		/// The requested size and rate are only stored; the frame takes the image file's own size.
		/// </summary>
		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS = 0)
		{
			WebCamDevice[] all = devices;
			this.deviceName = string.IsNullOrEmpty(deviceName) && all.Length > 0 ? all[0].name : deviceName;
			this.requestedWidth = requestedWidth;
			this.requestedHeight = requestedHeight;
			this.requestedFPS = requestedFPS;
		}

		public void Play()
		{
			if (Array.FindIndex(devices, d => d.name == deviceName) < 0)
			{
				Debug.LogError("WebCamTexture >> Play >> no camera named '" + deviceName + "'");
				return;
			}
			Debug.Log("WebCamTexture >> Play >> " + deviceName);
			isPlaying = true;
			firstFrame = true;
		}

		public void Pause() { Debug.Log("WebCamTexture >> Pause"); isPlaying = false; }
		public void Stop() { Debug.Log("WebCamTexture >> Stop"); isPlaying = false; }

		public bool didUpdateThisFrame { get { Refresh(); return isPlaying && updatedFrame == EngineHost.frameCount; } }
		public override int width { get { Refresh(); return pixels != null ? pw : 16; } set { } }
		public override int height { get { Refresh(); return pixels != null ? ph : 16; } set { } }

		public Color32[] GetPixels32(Color32[] colors = null)
		{
			Refresh();
			Color32[] result = colors ?? new Color32[width * height];
			if (pixels != null) Array.Copy(pixels, result, Math.Min(pixels.Length, result.Length));
			return result;
		}

		// reads the image again when the path or its modification time changes (rows bottom-up as in Unity)
		void Refresh()
		{
			if (!isPlaying) return;
			string path = imagePath;
			if (path == null || !File.Exists(path))
			{
				pixels = null;
				loadedPath = null;
				return;
			}
			DateTime mtime = File.GetLastWriteTimeUtc(path);
			if (path != loadedPath || mtime != loadedTime)
			{
				loadedPath = path;
				loadedTime = mtime;
				pixels = null;
				try
				{
					ImageResult img = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
					Color32[] px = new Color32[img.Width * img.Height];
					for (int y = 0; y < img.Height; y++)
					{
						for (int x = 0; x < img.Width; x++)
						{
							int s = ((img.Height - 1 - y) * img.Width + x) * 4;
							px[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
						}
					}
					pixels = px;
					pw = img.Width;
					ph = img.Height;
					updatedFrame = EngineHost.frameCount;
				}
				catch (Exception e)
				{
					Debug.LogWarning("WebCamTexture >> cannot decode " + path + " >> " + e.Message);
				}
			}
			if (firstFrame && pixels != null)
			{
				firstFrame = false;
				updatedFrame = EngineHost.frameCount;
			}
		}
	}
}

namespace UnityEngine.XR
{
	public static partial class XRSettings
	{
		public static string[] supportedDevices { get; set; } = { "None", "cardboard" };
		public static string loadedDeviceName { get; private set; } = "None";
		public static bool enabled { get; set; }
		public static bool isDeviceActive => enabled && loadedDeviceName != "None" && loadedDeviceName != "";

		public static void LoadDeviceByName(string deviceName) => LoadDeviceByName(new[] { deviceName });

		// the headset's tracking: while a device is active, the main camera takes the phone's orientation as head pose
		internal static void TrackHead()
		{
			if (!isDeviceActive) return;
			Camera cam = Camera.main;
			if (cam == null) return;
			Quaternion head = Quaternion.Euler(90f, 0f, 0f) * Input.gyro.attitude * Quaternion.Euler(0f, 0f, 180f);
			if (cam.transform.localRotation != head) cam.transform.localRotation = head;
		}

		// immediate (Unity loads at the end of the frame); the first supported name wins, "None" unloads
		public static void LoadDeviceByName(string[] prioritizedDeviceNameList)
		{
			Debug.Log("XRSettings >> LoadDeviceByName >> " + string.Join(", ", prioritizedDeviceNameList));
			foreach (string n in prioritizedDeviceNameList)
			{
				string found = Array.Find(supportedDevices, d => string.Equals(d, n, StringComparison.OrdinalIgnoreCase));
				if (found == null) continue;
				loadedDeviceName = found;
				enabled = found != "None";
				return;
			}
			Debug.LogError("XRSettings >> LoadDeviceByName >> no supported device in the list");
		}
	}
}
