/*
 * One updated_models entry: model id, title, password flag and update stamp.
 */
using System;

namespace Zalrania.SharedFetcher.Descriptors
{
	[Serializable]
	public class UpdatedModel
	{
		public string modelId;
		public string title;
		public bool hasPassword;
		public string updated;
	}
}
