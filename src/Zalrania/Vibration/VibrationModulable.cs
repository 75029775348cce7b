/*
 * Drives the Android vibrator through JNI; static fields fetch the current activity's vibrator
 * service and the SDK level once, when the type is first used. The Vibrate overloads choose
 * VibrationEffect one-shots or waveforms on API 26 and up, the legacy pattern call below that, or
 * Handheld.Vibrate otherwise. Without amplitude control, CalcPattern emulates strength by
 * splitting the duration into short on and off pulses. The singleton is found or created on
 * demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zalrania.Vibration
{
	public class VibrationModulable : MonoBehaviour {
		static AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		static AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		static AndroidJavaObject vibrator = currentActivity.Call<AndroidJavaObject>("getSystemService", "vibrator");
		/// <summary>
		/// Created by the first call that needs VibrationEffect and reused afterwards.
		/// </summary>
		static AndroidJavaClass vibrationEffect = null;
		/// <summary>
		/// Read from android.os.Build.VERSION.SDK_INT; 26 is the level that added VibrationEffect.
		/// </summary>
		static int versionAndroid = new AndroidJavaObject("android.os.Build$VERSION").GetStatic<int>("SDK_INT");
		
		static VibrationModulable instance = null;
		
		/// <summary>
		/// Returns the first existing component in the scene, or creates a new GameObject holding
		/// one.
		/// </summary>
		public static VibrationModulable Instance {
			get {
				if(instance == null) {
					VibrationModulable[] instances = FindObjectsOfType<VibrationModulable>();
					if(instances.Length == 0) {
						GameObject go = new GameObject();
						go.name = "SingletonVibrationModulable";
						instance = go.AddComponent<VibrationModulable>();
					} else {
						instance = instances[0];
					}
				}
				return instance;
			}
		}
		
		void OnDestroy() {
			// Stop vibrating on destroy
			Cancel();
			instance = null;
		}
		
		/// <summary>
		/// The focus argument is not read, so vibration is also cancelled on gaining focus.
		/// </summary>
		void OnApplicationFocus(bool focus) {
			// Stop vibrating on application focus lost
			Cancel();
		}

		/// <summary>
		/// Returns an Android timing pattern of alternating off and on durations in milliseconds,
		/// starting with off. Amplitude 0 gives only silence and 255 one full pulse; in between,
		/// the larger share becomes on time when the amplitude is high. For example, 100 ms at 200
		/// gives an on share of 78 and an off share of 22, producing 22 pairs of 1 ms off then 3 or
		/// 4 ms on.
		/// </summary>
		private List<long> CalcPattern(long milliseconds, int amplitude) {
			List<long> pattern = new List<long>(); // Store times
			int amplitudeMax = 255;
			int amplitudeMin = amplitudeMax - amplitude;
			if(amplitudeMin == 255) { // Replace the standard behaviour of unity, because it doesn't take account of the amplitude
				pattern.Add(milliseconds);
				pattern.Add(0);
				return pattern;
			} else if(amplitude == 255) {
				pattern.Add(0);
				pattern.Add(milliseconds);
				return pattern;
			}
			else
			{
				int long_amplitude = Math.Max(amplitude, amplitudeMin);
				int short_amplitude = Math.Min(amplitude, amplitudeMin);
				bool long_amplitude_is_max = (long_amplitude == amplitude);
				
				long_amplitude = (int)Math.Truncate(long_amplitude * milliseconds / 255f + 0.5f);
				short_amplitude = Math.Max(1, (int)Math.Truncate(short_amplitude * milliseconds / 255f + 0.5f));
				
				// time is the base on or off run per pulse, and leave is the remainder spread over
				// the loop as extra 1 ms steps.
				int time = long_amplitude / short_amplitude;
				int leave = long_amplitude % short_amplitude;
				for(int i = 0; i < short_amplitude; ++i) {
					int offset = 0;
					if(leave * i / short_amplitude > 0) {
						offset = 1;
						leave -= 1;
					}
					if(long_amplitude_is_max) {
						pattern.Add(1);
						pattern.Add(time + offset);
					} else {
						pattern.Add(time + offset);
						pattern.Add(1);
					}
				}
			}
			
			return pattern;
		}
		
		public void Vibrate() {
			Handheld.Vibrate();
		}
		
		/// <summary>
		/// On Android, a plain timed vibrate; otherwise Handheld.Vibrate, which takes no duration.
		/// </summary>
		public void Vibrate(long milliseconds) {
			if(isAndroid()) {
				vibrator.Call("vibrate", milliseconds);
			} else {
				Vibrate();
			}
		}

		/// <summary>
		/// With hardware amplitude control on API 26 and up, the amplitude goes straight to a
		/// one-shot effect. Otherwise CalcPattern emulates it, and an amplitude of 0 or less does
		/// nothing.
		/// </summary>
		public void Vibrate(long milliseconds, int amplitude) {
			if(isAndroid() && versionAndroid >= 26 && HasAmplitudeControl()) {
				if(vibrationEffect == null)
					vibrationEffect = new AndroidJavaClass("android.os.VibrationEffect");
				AndroidJavaObject effect = vibrationEffect.CallStatic<AndroidJavaObject>("createOneShot", milliseconds, amplitude);
				vibrator.Call("vibrate", effect);
			} else if(amplitude > 0) {
				List<long> pattern = CalcPattern(milliseconds, amplitude);
				long[] timeArray = pattern.ToArray();
				
				Vibrate(timeArray, -1);
			}
		}
		
		public void Vibrate(long[] pattern, int repeat = -1) {
			// A repeat index outside the pattern becomes -1, meaning play once.
			if(repeat < 0 || repeat >= pattern.Length) {
				repeat = -1;
			}
			
			if(isAndroid()) {
				if(versionAndroid >= 26) {
					if(vibrationEffect == null)
						vibrationEffect = new AndroidJavaClass("android.os.VibrationEffect");
					AndroidJavaObject effect = vibrationEffect.CallStatic<AndroidJavaObject>("createWaveform", pattern, repeat);
					vibrator.Call("vibrate", effect);
				} else {
					vibrator.Call("vibrate", pattern, repeat);
				}
			} else {
				Vibrate();
			}
		}
		
		/// <summary>
		/// Needs one amplitude per duration; with native amplitude control on API 26 and up, both
		/// arrays go to a single waveform effect.
		/// </summary>
		public void Vibrate(long[] pattern, int[] amplitudes, int repeat = -1) {
			if(pattern.Length != amplitudes.Length) {
				Debug.LogError("The number of time and amplitude must be the same !");
				return;
			}

			if(isAndroid() && versionAndroid >= 26 && HasAmplitudeControl()) {
				if(vibrationEffect == null)
					vibrationEffect = new AndroidJavaClass("android.os.VibrationEffect");
				
				AndroidJavaObject effect = vibrationEffect.CallStatic<AndroidJavaObject>("createWaveform", pattern, amplitudes, repeat);
				vibrator.Call("vibrate", effect);
			} else {
				// Each segment is expanded by CalcPattern and the pieces are concatenated. The
				// repeat index moves to where its segment starts, so segments of 2 and 44 entries
				// with repeat 1 give 2.
				long[] timeArray = new long[0];
				int realRepeat = -1;
				for(int i = 0; i < pattern.Length; ++i) {
					List<long> p = CalcPattern(pattern[i], amplitudes[i]);
					long[] newArray = new long[timeArray.Length + p.Count];
					if(repeat == i) {
						realRepeat = timeArray.Length;
					}
					timeArray.CopyTo(newArray, 0);
					p.ToArray().CopyTo(newArray, timeArray.Length);
					
					timeArray = newArray;
				}
				Vibrate(timeArray, realRepeat);
			}
		}
		
		
		/// <summary>
		/// Asks the Android vibrator service; returns false outside Android.
		/// </summary>
		public bool HasVibrator() {
			if(isAndroid()) {
				return vibrator.Call<bool>("hasVibrator");
			} else {
				return false;
			}
		}

		bool HasAmplitudeControl()
		{
			if (isAndroid())
			{
				return vibrator.Call<bool>("hasAmplitudeControl");
			}
			else
			{
				return false;
			}
		}
		
		public void Cancel() {
			if(isAndroid()) {
				vibrator.Call("cancel");
			}
		}
		
		/// <summary>
		/// Stops vibration after a delay, so 1500 gives 1.5 seconds; the coroutine needs this
		/// component active to run.
		/// </summary>
		public void Cancel(long millisecond) {
			StartCoroutine(CancelTimed(millisecond));
		}

		IEnumerator CancelTimed(long millisecond) {
			float time = millisecond / 1000f;
			yield return new WaitForSeconds(time);
			if(isAndroid()) {
				vibrator.Call("cancel");
			}
		}

		bool isAndroid() {
            return true;
        }
	}
}
