/*
 * Plain data classes with no logic for a model's scene description. ModelData holds the source
 * format details and a SceneDescriptor. The SceneDescriptor pairs global settings with a list of
 * named scenes, and each scene carries its own point of view and shadow settings.
 */
namespace Zalrania.Fetch
{
	public class ModelData
	{
		public SceneDescriptor dataSkp;
		public string sourceFormat;
		public string sourceSoftware;
		public string sourceFormatVersion;
	}

	public class SceneDescriptor
	{
		public ModelGlobals modelGlobals;
		public ModelScene[] scenes;
	}


	public class AnimationScene
	{
		/// <summary>
		/// Both timing values default to 1 when not set, while loop and sceneTransitionEnabled
		/// default to false.
		/// </summary>
		public float sceneTransitionDuration = 1f;
		public bool sceneTransitionEnabled;
		public float sceneDelay = 1f;
		public bool loop;
	}

	public class SceneInfos
	{
		public string title;
		public string description;
		public int total;
		public int index;
	}

	public class ModelScene
	{
		public string name;
		public PointOfView pov;
		public ShadowSettings shadowSettings;
	}

	public class ModelGlobals
	{
		public ShadowSettings shadowSettings;
		public AnimationScene animation;
		public PointOfView pov;
	}

	public class PointOfView
	{
		/// <summary>
		/// Each vector is stored as a raw float array rather than as a Unity vector type.
		/// </summary>
		public float[] pos;
		public float[] dir;
		public float[] up;
	}

	public class ShadowSettings
	{
		public bool hasShadows;
		public string City;
		public string Country;
		public int Dark;
		public int DayOfYear;
		public bool DaylightSavings;
		public bool DisplayNorth;
		public bool DisplayOnAllFaces;
		public bool DisplayOnGroundPlane;
		public bool DisplayShadows;
		public bool EdgesCastShadows;
		public float Latitude;
		public int Light;
		public float Longitude;
		public float NorthAngle;
		public int ShadowTime;
		public int ShadowTime_time_t;
		public float[] SunDirection;
		public int SunRise;
		public int SunRise_time_t;
		public int SunSet;
		public int SunSet_time_t;
		public float TZOffset;
		public bool UseSunForAllShading;
	}
}
