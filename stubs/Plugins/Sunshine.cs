// Stand-in for the Sunshine shadow plug-in (renderer effect, not rebuilt): its singleton and light-bounds radius.
using UnityEngine;

namespace Sunshine
{
	public class Sunshine : MonoBehaviour
	{
		static Sunshine instance;
		public float CustomLightBoundsRadius;

		public static Sunshine Instance
		{
			get
			{
				if (instance == null)
					instance = new GameObject("Sunshine").AddComponent<Sunshine>();
				return instance;
			}
		}

		void Awake()
		{
			instance = this;
		}
	}
}
