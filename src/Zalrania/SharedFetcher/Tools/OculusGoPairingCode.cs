using System;

namespace Zalrania.SharedFetcher.Tools
{
	/// <summary>
	/// Serializable lets Unity's serializers fill id from data.
	/// </summary>
	[Serializable]
	public class OculusGoPairingCode
	{
		public string id;
	}
}
