/*
 * Serializable record of one model, the shape StorageManager.GetInstalledModels parses with
 * JsonUtility from each cached model's metadata file.
 */
using System;

namespace Zalrania.SharedFetcher.Descriptors
{
	[Serializable]
	public class ModelDescriptor
	{
		public string id;
		public string title;
		public string host;
		public string key;
		public string localKey;
		public string modelPath;
		public string packId;
		public string packKey;
		public string packPath;
		public string snapshot;
		public string snapshotSocial;
		public string status;
		public string updated;
		public bool hasPassword;
		public bool password;
		public bool freemium;
		public bool storedLocal;
	}
}
