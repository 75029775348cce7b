/*
 * Each call to ChangeTime or ChangeSun recomputes the sun direction from scratch. It reads the
 * shadow settings fresh from unpackerManager's model data and falls back to the public defaults
 * when that data is absent.
 */
using UnityEngine;
using Zalrania.App;
using Zalrania.Fetch;

namespace Zalrania.Play
{
	// Turns the sun light from the time of day (clock, hours) and the model's shadow settings (latitude, day of year, north).
	public class SunManager : MonoBehaviour
	{
		public Light sun;
		public UnpackerManager unpackerManager;
		public float clock = 14f;
		public float defaultLatitude = 45f;
		public int defaultDayOfYear = 172;

		public void ChangeTime(float value)
		{
			clock = Mathf.Clamp(value, 0f, 24f);
			ChangeSun();
		}

		public void ChangeSun()
		{
			ShadowSettings settings = GetShadowSettings();
			float latitude = settings != null ? settings.Latitude : defaultLatitude;
			// A day of 0 or less counts as unset and uses defaultDayOfYear.
			int day = settings != null && settings.DayOfYear > 0 ? settings.DayOfYear : defaultDayOfYear;
			float north = settings != null ? settings.NorthAngle : 0f;

			float phi = latitude * Mathf.Deg2Rad;
			// Solar declination: day 172 gives sin(2π·456/365) ≈ 1, so delta ≈ 23.44°, the
			// northern summer maximum.
			float delta = 23.44f * Mathf.Deg2Rad * Mathf.Sin(2f * Mathf.PI * (284f + day) / 365f);
			// The hour angle is 15° per hour from solar noon. Clock 14 gives +30°, which makes
			// east negative and puts the sun in the west.
			float hourAngle = 15f * (clock - 12f) * Mathf.Deg2Rad;
			float east = -Mathf.Cos(delta) * Mathf.Sin(hourAngle);
			float northward = Mathf.Cos(phi) * Mathf.Sin(delta) - Mathf.Sin(phi) * Mathf.Cos(delta) * Mathf.Cos(hourAngle);
			// Sine of elevation: latitude 45, day 172 and clock 14 give about 0.84, an elevation
			// near 57°.
			float up = Mathf.Sin(phi) * Mathf.Sin(delta) + Mathf.Cos(phi) * Mathf.Cos(delta) * Mathf.Cos(hourAngle);
			Vector3 toSun = Quaternion.Euler(0f, north, 0f) * new Vector3(east, up, northward);
			Debug.Log("SunManager >> ChangeSun >> clock " + clock + " >> sun elevation " + (Mathf.Asin(Mathf.Clamp(up, -1f, 1f)) * Mathf.Rad2Deg));

			if (sun == null)
			{
				return;
			}
			// The light faces away from the sun. Near the zenith that direction is almost parallel
			// to Vector3.up, so Vector3.forward becomes the up hint.
			sun.transform.rotation = Quaternion.LookRotation(-toSun, Mathf.Abs(toSun.y) > 0.999f ? Vector3.forward : Vector3.up);
			float light = settings != null && settings.Light > 0 ? settings.Light / 100f : 1f;
			// Brightness ramps from 0 at the horizon to full at up = 1/3 (about 19.5° elevation)
			// and stays 0 below the horizon.
			sun.intensity = light * Mathf.Clamp01(up * 3f);
			bool shadows = settings == null || settings.DisplayShadows || settings.hasShadows;
			sun.shadows = shadows && up > 0f ? LightShadows.Soft : LightShadows.None;
		}

		ShadowSettings GetShadowSettings()
		{
			ModelData data = unpackerManager != null ? unpackerManager.modelData : null;
			if (data == null || data.dataSkp == null || data.dataSkp.modelGlobals == null)
			{
				return null;
			}
			return data.dataSkp.modelGlobals.shadowSettings;
		}
	}
}
