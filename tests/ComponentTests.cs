using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalrania.Player;
using Zalrania.Utils.UI;
using Zalrania.Vibration;

namespace Zalrania.Tests
{
	// The small first-commit components: label equalizers, canvas adapter, onboarding cards, alert fade,
	// vibration through the Android bridge, stored deflate blocks.
	public class ComponentTests : TestHost
	{
		/// <summary>
		/// Entries in AndroidJavaObject.calls begin with the class name and a dot, so these
		/// prefixes and the full signature compare against whole log lines.
		/// </summary>
		const string Vibrator = "android.os.Vibrator.", Effect = "android.os.VibrationEffect.", Vibrate = Vibrator + "vibrate(android.os.VibrationEffect)";
		/// <summary>
		/// versionAndroid is private and static, so tests reach it through reflection to play
		/// phones of other SDK levels.
		/// </summary>
		static readonly FieldInfo sdkRead = typeof(VibrationModulable).GetField("versionAndroid", BindingFlags.Static | BindingFlags.NonPublic);
		/// <summary>
		/// Holds the value the class loaded, saved by the first Phone call; it stays null when no
		/// test changed the SDK.
		/// </summary>
		object sdkLoaded;

		public override void Dispose()
		{
			base.Dispose();
			Screen.SetResolution(1080, 1920, true);
			Screen.orientation = ScreenOrientation.Portrait;
			Screen.dpi = 420f;
			AndroidJavaObject.hasVibrator = true;
			AndroidJavaObject.hasAmplitudeControl = false;
			if (sdkLoaded != null) sdkRead.SetValue(null, sdkLoaded);
		}

		/// <summary>
		/// A 100 x 100 best-fit label, so its fitted size drops as its text gets longer.
		/// </summary>
		static Text Label(Transform parent, string text)
		{
			var t = new GameObject("label", typeof(RectTransform)).AddComponent<Text>();
			t.transform.SetParent(parent, false);
			t.rectTransform.sizeDelta = new Vector2(100, 100);
			t.text = text;
			t.resizeTextForBestFit = true;
			return t;
		}

		static int BestFit(Text t) => t.cachedTextGenerator.fontSizeUsedForBestFit;

		[Theory]
		[InlineData(typeof(Zalrania.UI.FontSizeEqualizer))]
		[InlineData(typeof(Zalrania.Utils.UI.FontSizeEqualizer))]
		public void EqualizerGivesLabelsTheSmallestBestFitAfterDelayAndTurn(Type equalizer)
		{
			var screen = new GameObject("screen", typeof(RectTransform)).transform;
			Text a = Label(screen, "Auto gaze"), b = Label(screen, "Magic window");
			// "Magic window" fits smaller than "Auto gaze", so the equalizer has to pick b's size,
			// the smaller one, for both labels.
			int fit = BestFit(b);
			Assert.True(fit < BestFit(a));
			dynamic eq = screen.gameObject.AddComponent(equalizer);
			// A 0.3 s delay, shorter than the 0.5 s run below, so the sizes are set when they are
			// checked.
			eq.ed_delayBeforeCalculation = 0.3f;
			eq.texts = new List<Text> { a, b };
			EngineHost.RunFor(0.5);
			Assert.Equal(new[] { fit, fit }, new[] { a.fontSize, b.fontSize });
			// Best fit is switched off, or the labels would refit themselves and drop the shared
			// size.
			Assert.False(a.resizeTextForBestFit || b.resizeTextForBestFit);

			// a label changes, then the phone turns: the labels are fitted again
			a.text = "Put your phone in a Cardboard viewer";
			// Measured on a fresh label, because a's best fit is now off and it no longer reports
			// a fitted size.
			int longFit = BestFit(Label(screen, a.text));
			Assert.True(longFit < fit);
			Screen.orientation = ScreenOrientation.LandscapeLeft;
			// The check comes 0.1 s after the turn, under the 0.3 s delay set above.
			EngineHost.RunFor(0.1);
			Assert.Equal(new[] { longFit, longFit }, new[] { a.fontSize, b.fontSize });
		}

		[Theory]
		[InlineData(420f, 375, 667)]
		[InlineData(200f, 768, 1024)]
		public void CanvasAdapterFollowsOrientationOnPhoneAndTablet(float dpi, int width, int height)
		{
			Screen.dpi = dpi;
			var canvas = new GameObject("Canvas", typeof(RectTransform));
			canvas.AddComponent<Canvas>();
			var scaler = canvas.AddComponent<CanvasScaler>();
			canvas.AddComponent<CanvasAdapter>();
			EngineHost.Frame();
			// At 420 dpi the phone reference is 375 x 667 and at 200 dpi the tablet reference is
			// 768 x 1024; portrait matches width (0).
			Assert.Equal((new Vector2(width, height), 0f), (scaler.referenceResolution, scaler.matchWidthOrHeight));
			Screen.orientation = ScreenOrientation.LandscapeRight;
			EngineHost.Frame();
			// Landscape swaps the reference to height x width and matches height (1).
			Assert.Equal((new Vector2(height, width), 1f), (scaler.referenceResolution, scaler.matchWidthOrHeight));
			Assert.True(Logged("CanvasScaler >> New resolution to"));
		}

		/// <summary>
		/// A name Commands.Find rejects with ArgumentException counts as not shown.
		/// </summary>
		static bool Active(string name)
		{
			try { Commands.Find(name); return true; }
			catch (ArgumentException) { return false; }
		}

		// ScanTests steps forward and back; here: back on the first card no previous, and reopened the cards start over
		[Fact]
		public void OnboardingCardsHidePreviousOnFirstAndStartOverWhenReopened()
		{
			Load("Scan");
			// The fixed name order gives a stable string to compare, whatever order the objects
			// are found in.
			string Shown() => string.Join(" ", new[] { "card1", "card2", "card3", "prevButton", "nextButton" }.Where(Active));
			void Open()
			{
				Assert.True(EngineHost.RunUntil(() => Active("ToOnboardingScreen"), 5));
				Commands.Execute("click ToOnboardingScreen");
				EngineHost.Frame();
				Assert.Equal("card1 nextButton", Shown());
			}
			Open();
			Commands.Execute("click nextButton");
			Commands.Execute("click prevButton");
			Assert.Equal("card1 nextButton", Shown());
			Commands.Execute("click nextButton");
			Commands.Execute("click nextButton");
			// Ends onboarding from the third card, after two steps forward.
			Commands.Execute("click OnEndOnboarding");
			Open();
			Commands.Execute("click nextButton");
			Assert.Equal("card2 prevButton nextButton", Shown());
		}

		[Fact]
		public void AlertFadesOutAfterItsDurationHidesAndIsReadyAgain()
		{
			var holder = new GameObject("VRCanvas");
			var alert = new GameObject("walkAlert", typeof(RectTransform));
			alert.transform.SetParent(holder.transform, false);
			alert.SetActive(false);
			var image = alert.AddComponent<Image>();
			// The plate alpha of 0.8 is the colour the image has to fade below and come back to.
			var plate = image.color = new Color(0f, 0f, 0f, 0.8f);
			var text = Label(alert.transform, "Aim at the floor");
			text.gameObject.AddComponent<AdaptTextColor>();
			var fade = holder.AddComponent<FadeAfterTime>();
			fade.image = image;
			fade.alertText = text;
			fade.totalDuration = 0.6f;
			fade.fadeDuration = 0.3f;
			// One frame first, so FadeAfterTime starts before the alert is shown.
			EngineHost.Frame();
			// Shown twice, so colours that are not reset after hiding would fail the second pass.
			for (int shown = 0; shown < 2; shown++)
			{
				alert.SetActive(true);
				float shownAt = Time.time;
				// the text's own material follows the fading text colour
				Assert.True(EngineHost.RunUntil(() => text.color.a < 0.9f && text.material.GetColor("_Color").a < 0.9f, 3));
				// Fading starts at totalDuration - fadeDuration = 0.6 - 0.3 = 0.3 s after showing;
				// 0.29 leaves room for frame timing.
				Assert.InRange(Time.time - shownAt, 0.29f, 3f);
				Assert.True(image.color.a < plate.a && text.color.a < 1f);
				// The shared default material keeps white, so the fade has to work on a material
				// of the text's own.
				Assert.Equal(Color.white, Graphic.defaultGraphicMaterial.GetColor("_Color"));
				Assert.True(EngineHost.RunUntil(() => !alert.activeSelf, 3));
				Assert.InRange(Time.time - shownAt, 0.45f, 3f);
				// Once hidden, the alert is back at full colour, ready for the next showing.
				Assert.Equal((plate, Color.white), (image.color, text.color));
			}
		}

		VibrationModulable Phone(int sdk)
		{
			var v = VibrationModulable.Instance;
			// the class reads SDK_INT once when loaded, as on a phone; a test phone sets the value read
			sdkLoaded ??= sdkRead.GetValue(null);
			sdkRead.SetValue(null, sdk);
			AndroidJavaObject.calls.Clear();
			return v;
		}

		[Fact]
		public void VibratesWithEffectsWhereThePhoneControlsAmplitude()
		{
			AndroidJavaObject.hasAmplitudeControl = true;
			var v = Phone(28);
			v.Vibrate(200);
			v.Vibrate(200, 128);
			v.Vibrate(new long[] { 0, 100, 50, 100 }, new[] { 0, 255, 0, 128 }, 1);
			v.Vibrate(new long[] { 0, 100 }, 5);
			v.Vibrate(new long[] { 0, 100 }, new[] { 255 });
			// Vibrate(200) without an amplitude goes straight to the vibrator and asks nothing
			// about amplitude control.
			Assert.Equal(new[] { Vibrator + "vibrate(200)",
				Vibrator + "hasAmplitudeControl()", Effect + "createOneShot(200, 128)", Vibrate,
				Vibrator + "hasAmplitudeControl()", Effect + "createWaveform([0, 100, 50, 100], [0, 255, 0, 128], 1)", Vibrate,
				Effect + "createWaveform([0, 100], -1)", Vibrate }, AndroidJavaObject.calls);
			// Times and amplitudes of different lengths are only logged, so nothing is sent for
			// them.
			Assert.True(Logged("The number of time and amplitude must be the same"));
		}

		[Fact]
		public void VibratesAmplitudesAsOnOffPatternsWithoutAmplitudeControl()
		{
			var v = Phone(28);
			v.Vibrate(10, 200);
			v.Vibrate(10, 55);
			v.Vibrate(10, 0);
			v.Vibrate(2, 250);
			v.Vibrate(new long[] { 100, 200 }, new[] { 255, 0 }, 1);
			// Without amplitude control an amplitude becomes an on/off pattern: 10 ms at 200 gives
			// [1, 4, 1, 4], at 55 gives [4, 1, 4, 1], and at 0 sends no vibration at all.
			Assert.Equal(new[] { Vibrator + "hasAmplitudeControl()", Effect + "createWaveform([1, 4, 1, 4], -1)", Vibrate,
				Vibrator + "hasAmplitudeControl()", Effect + "createWaveform([4, 1, 4, 1], -1)", Vibrate,
				Vibrator + "hasAmplitudeControl()",
				Vibrator + "hasAmplitudeControl()", Effect + "createWaveform([1, 2], -1)", Vibrate,
				Vibrator + "hasAmplitudeControl()", Effect + "createWaveform([0, 100, 200, 0], 2)", Vibrate }, AndroidJavaObject.calls);

			// before Android 8 (SDK 26) no effects: patterns go to the vibrator itself
			AndroidJavaObject.hasAmplitudeControl = true;
			// SDK 25 is below Android 8 (SDK 26).
			Phone(25);
			v.Vibrate(10, 200);
			v.Vibrate(new long[] { 0, 100 }, 1);
			Assert.Equal(new[] { Vibrator + "vibrate([1, 4, 1, 4], -1)", Vibrator + "vibrate([0, 100], 1)" }, AndroidJavaObject.calls);
		}

		[Fact]
		public void TellsVibratorAndCancelsTimedOnFocusLossAndDestroy()
		{
			var v = Phone(28);
			Assert.True(v.HasVibrator());
			AndroidJavaObject.hasVibrator = false;
			Assert.False(v.HasVibrator());
			string cancel = Vibrator + "cancel()";
			// Cancel(200) waits 200 ms before cancelling, so nothing is logged yet.
			v.Cancel(200);
			Assert.DoesNotContain(cancel, AndroidJavaObject.calls);
			Assert.True(EngineHost.RunUntil(() => AndroidJavaObject.calls.Contains(cancel), 2));
			AndroidJavaObject.calls.Clear();
			EngineHost.SendToAll("OnApplicationFocus", false);
			UnityEngine.Object.Destroy(v.gameObject);
			EngineHost.Frame();
			// Focus loss and destroy each cancel once.
			Assert.Equal(new[] { cancel, cancel }, AndroidJavaObject.calls);
		}

		[Fact]
		public void CopyEncoderWritesStoredBlocksThatInflateBack()
		{
			// CopyEncoder is not public, so it is made and called through reflection.
			Type type = typeof(VibrationModulable).Assembly.GetType("Unity.IO.Compression.CopyEncoder");
			object encoder = Activator.CreateInstance(type);
			void Block(Unity.IO.Compression.DeflateInput input, Unity.IO.Compression.OutputBuffer output, bool final) =>
				type.GetMethod("GetBlock").Invoke(encoder, new object[] { input, output, final });
			// 70000 random bytes are more than one stored block holds, so the encoder has to split
			// them.
			var data = new byte[70000];
			new System.Random(7).NextBytes(data);
			var source = new Unity.IO.Compression.DeflateInput { Buffer = data, Count = data.Length };
			var buffer = new byte[80000];
			var output = new Unity.IO.Compression.OutputBuffer();
			output.UpdateBuffer(buffer);
			Block(source, output, false);
			// The first block takes 65531 bytes, read from the little-endian length after the one
			// header byte; the rest stays in source for the next call.
			Assert.Equal((65531, 70000 - 65531), ((int)BitConverter.ToUInt16(buffer, 1), source.Count));
			Block(source, output, false);
			// A null input with final set closes the stream.
			Block(null, output, true);
			// after the final block an inflater stops: a byte it would misread as a bad block follows
			buffer[output.BytesWritten] = 0xFF;
			var inflated = new MemoryStream();
			// The + 1 takes in the guard byte, so an inflater that read past the final block would
			// fail.
			using (var z = new DeflateStream(new MemoryStream(buffer, 0, output.BytesWritten + 1), System.IO.Compression.CompressionMode.Decompress))
				z.CopyTo(inflated);
			Assert.Equal(data, inflated.ToArray());
		}
	}
}
