/*
 * Decodes QR codes from a device camera and raises onQRCodeScanned with each newly seen text. Play
 * picks a camera, preferring one that is not front-facing, shows it on cameraView if set, and
 * starts it. While shouldScan is on and the camera plays, Update decodes a fresh frame at most
 * once every scanInterval updates. Decode turns Unity's bottom-up pixel rows into a top-down RGBA
 * buffer for the ZXing reader built in Awake. Each result is compared with the static lastCode, so
 * a code held in view fires the event once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;

namespace Zalrania.Utils.Tools
{
	public class QRCodeReader : MonoBehaviour
	{
		public class QRCodeEvent : UnityEvent<string> { }

		// the code seen last; kept across scenes, a code is raised again only after a frame without it
		public static string lastCode;

		public bool shouldScan;
		/// <summary>
		/// Number of Update calls counted between decode attempts; at 60 fps the default of 5
		/// allows at most 12 decodes a second.
		/// </summary>
		public int scanInterval = 5;
		public RawImage cameraView;
		public CameraUtils camUtils = new CameraUtils();
		public QRCodeEvent onQRCodeScanned = new QRCodeEvent();

		private WebCamTexture camTexture;
		private BarcodeReaderGeneric barcodeReader;
		private int framesSinceDecode;
		private bool newFrame;
		private float permissionTimer;
		private byte[] frameBytes;

		void Awake()
		{
			barcodeReader = new BarcodeReaderGeneric();
			barcodeReader.AutoRotate = false;
			barcodeReader.Options = new DecodingOptions { TryHarder = true, PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE } };
		}

		public void Play()
		{
			if (camTexture == null)
			{
				WebCamDevice[] devices = WebCamTexture.devices;
				if (devices.Length == 0)
				{
					Debug.LogWarning("QRCodeReader >> Play >> no camera");
					return;
				}
				string deviceName = devices[0].name;
				foreach (WebCamDevice device in devices)
				{
					if (!device.isFrontFacing)
					{
						deviceName = device.name;
						break;
					}
				}
				camTexture = new WebCamTexture(deviceName);
			}
			if (cameraView != null)
			{
				cameraView.texture = camTexture;
			}
			if (!camTexture.isPlaying)
			{
				Debug.Log("QRCodeReader >> Play");
				camTexture.Play();
			}
		}

		public void Pause()
		{
			if (camTexture != null && camTexture.isPlaying)
			{
				Debug.Log("QRCodeReader >> Pause");
				camTexture.Pause();
			}
		}

		void Update()
		{
			// Runs before the camera check, so permission is polled every 0.5 s even while no
			// camera plays.
			permissionTimer -= Time.deltaTime;
			if (permissionTimer <= 0)
			{
				permissionTimer = 0.5f;
				camUtils.CheckPermission();
			}

			if (camTexture == null || !camTexture.isPlaying)
			{
				return;
			}
			framesSinceDecode++;
			if (camTexture.didUpdateThisFrame)
			{
				// Latched so that a camera update arriving while the interval is still running is
				// decoded once the interval ends.
				newFrame = true;
			}
			if (!shouldScan || !newFrame || framesSinceDecode < scanInterval)
			{
				return;
			}
			newFrame = false;
			framesSinceDecode = 0;

			string text = Decode(camTexture.GetPixels32(), camTexture.width, camTexture.height);
			if (text == lastCode)
			{
				return;
			}
			// onQRCodeScanned never receives null: a frame without a code only sets lastCode to
			// null.
			lastCode = text;
			if (text != null)
			{
				Debug.Log("QRCodeReader >> Scanned >> " + text);
				onQRCodeScanned.Invoke(text);
			}
		}

		private string Decode(Color32[] pixels, int width, int height)
		{
			if (pixels == null || pixels.Length < width * height || width <= 0 || height <= 0)
			{
				return null;
			}
			// Reused across calls and reallocated only when the size changes; a 640x480 frame
			// takes 640*480*4 = 1,228,800 bytes.
			if (frameBytes == null || frameBytes.Length != width * height * 4)
			{
				frameBytes = new byte[width * height * 4];
			}
			// Unity rows go bottom-up: write them top-down
			int i = 0;
			for (int y = height - 1; y >= 0; y--)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					frameBytes[i++] = c.r;
					frameBytes[i++] = c.g;
					frameBytes[i++] = c.b;
					frameBytes[i++] = c.a;
				}
			}
			Result result = barcodeReader.Decode(new RGBLuminanceSource(frameBytes, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
			return result == null ? null : result.Text;
		}

		void OnDestroy()
		{
			if (camTexture != null)
			{
				camTexture.Stop();
			}
		}
	}
}
