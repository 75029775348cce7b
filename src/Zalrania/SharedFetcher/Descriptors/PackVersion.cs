/*
 * Serializable holder for one version string, used for JSON parsing.
 */
using System;

namespace Zalrania.SharedFetcher.Descriptors
{
	[Serializable]
	public class PackVersion
	{
		public string version;
	}
}
