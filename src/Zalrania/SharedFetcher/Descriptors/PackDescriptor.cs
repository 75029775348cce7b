/*
 * Serializable pack record with an id, a key and a list of model strings that starts empty.
 */
using System;
using System.Collections.Generic;

namespace Zalrania.SharedFetcher.Descriptors
{
	[Serializable]
	public class PackDescriptor
	{
		public string id;
		public string key;
		public List<string> models = new List<string>();
	}
}
