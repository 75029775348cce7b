/*
 * Makes sure a model's files are stored locally: a metadata JSON, a snapshot, an optional HD
 * snapshot and a social snapshot, under the directory StorageManager derives from the model id.
 * Fetch resets status, reuses the stored copy when HasModel finds the files and the stored
 * descriptor is not locked, and otherwise runs DownloadModel. It ends with the base class's
 * onFetchSuccess or onFetchError. DownloadModel must fetch metadata first, because the snapshot
 * URLs come from that descriptor, which is rewritten with local fields and saved before the images
 * are fetched. Byte progress from the base class is turned into files done plus a fraction, over
 * totalFileCounter.
 */
namespace Zalrania.SharedFetcher.Fetch
{
	using System;
	using System.Collections;
	using System.IO;
	using UnityEngine;
	using UnityEngine.Events;
	using Zalrania.SharedFetcher.Descriptors;
	using Zalrania.SharedFetcher.Tools;

	public class ModelFetcher : Fetcher
	{
		public string modelUrl { get; private set; }
		public string modelId { get; private set; }
		public ModelDescriptor modelDescriptor { get; private set; }
		
		/// <summary>
		/// Set this before Fetch. It decides both whether the cache check demands snapshot_hd and
		/// whether DownloadModel fetches it.
		/// </summary>
		public bool downloadHdSnapshot;

		public UnityAction<float, float> onModelProgress = delegate {};

		/* Constructor */

		public ModelFetcher(string domain, string modelId, string password="") : base(password)
		{

			this.modelUrl = domain + "/api/model/" + modelId;
			this.modelId = modelId;
			// Denominator reported through onModelProgress. The numerator is the base class's
			// downloadedFileCounter.
			this.totalFileCounter = 4;

			this.onFetchProgress += this.HandleProgress;

		}

		/* Handling */

		private void HandleProgress(float progress, float size)
		{
			// Example: one file done and 512 of 1024 bytes of the next gives 1.5 of 4. The clamp
			// keeps the per-file fraction within 0 to 1.
			this.onModelProgress(this.downloadedFileCounter + Mathf.Clamp01(progress / size), this.totalFileCounter);
		}

		/* Process */

		public override IEnumerator Fetch()
		{

			this.status = ErrorSource.SUCCESS;

			if(!ModelFetcher.HasModel(StorageManager.GetModelKey(modelId), this.downloadHdSnapshot))
			{
				yield return this.DownloadModel(this.downloadHdSnapshot);
			}
			else
			{
				this.modelDescriptor = ModelFetcher.GetModelDescriptor(StorageManager.GetModelKey(modelId));

				// A stored descriptor marked locked, saved after a password response, is
				// downloaded again, for example now with a password.
				if(this.modelDescriptor.status.Equals("locked", StringComparison.OrdinalIgnoreCase))
				{
					yield return this.DownloadModel(this.downloadHdSnapshot);
				}
			}

			if(this.status == ErrorSource.SUCCESS)
			{
				// Only the in-memory descriptor changes here. The saved metadata file is not
				// rewritten.
				if(this.modelDescriptor.status.Equals("locked", StringComparison.OrdinalIgnoreCase))
				{
					modelDescriptor.status = "unlocked"; // force to unlocked - case of already downloaded with password but new try without (could be impossible if network connection)
				}

				this.onFetchSuccess();
			}
			else
			{
				// PASSWORD and NETWORK failures keep the model directory, so saved metadata
				// survives. Other failures remove partial files, so HasModel does not later accept
				// them.
				if(this.status != ErrorSource.PASSWORD && this.status != ErrorSource.NETWORK) StorageManager.DeleteDirectory(StorageManager.GetModelPath(StorageManager.GetModelKey(modelId)));
				this.onFetchError();
			}	
		}

		/* Checker */

		public static bool HasModel(string modelKey, bool requireHdSnapshot = false)
		{
			
			// The cache test checks only that files exist: directory, metadata, snapshot,
			// snapshot_hd when required, then snapshotSocial. File contents are not read.
			string fullPath = StorageManager.GetModelPath(modelKey);

			if(!Directory.Exists(fullPath))
			{
				return false;
			}

			if(!File.Exists(Path.Combine(fullPath, "metadata")))
			{
				return false;
			}

			if(!File.Exists(Path.Combine(fullPath, "snapshot")))
			{
				return false;
			}

			if(requireHdSnapshot && !File.Exists(Path.Combine(fullPath, "snapshot_hd")))
			{
				return false;
			}

			if(!File.Exists(Path.Combine(fullPath, "snapshotSocial")))
			{
				return false;
			}
			
			return true;

		}

		private IEnumerator DownloadModel(bool downloadHdSnapshot=false)
		{
			string modelPath = StorageManager.GetModelPath(StorageManager.GetModelKey(modelId));
			StorageManager.CreateDirectory(modelPath);
			// Restarts the file count so progress for this download begins at zero.
			this.downloadedFileCounter = 0;
			
			yield return this.DownloadFile(this.modelUrl, modelPath, "metadata", true, true);
			
			// A PASSWORD status still continues, so a locked descriptor can be built and saved
			// from whatever metadata was stored.
			if(this.status != ErrorSource.SUCCESS && this.status != ErrorSource.PASSWORD) yield break;
			
			// Reads back the file just stored under "metadata", so this relies on DownloadFile
			// having written it there.
			this.modelDescriptor = ModelFetcher.GetModelDescriptor(StorageManager.GetModelKey(modelId));

			this.modelDescriptor.modelPath = this.modelUrl;
			this.modelDescriptor.host = PortalUrlDecoder.ExpressionDomain(this.modelUrl);
			this.modelDescriptor.key = StorageManager.GetModelKey(modelId);
			this.modelDescriptor.hasPassword = false;
			this.modelDescriptor.status = "available";
			// packKey is derived only when the server metadata names a pack.
			if(this.modelDescriptor.packId != null) this.modelDescriptor.packKey = StorageManager.GetPackKey(this.modelDescriptor.packId);

			if(this.status == ErrorSource.PASSWORD)
			{
				this.modelDescriptor.hasPassword = true;
				this.modelDescriptor.status = "locked";
			}


			// Overwrites the downloaded metadata with the descriptor completed by the local fields
			// above.
			StorageManager.Result res = StorageManager.SaveTextFile(StorageManager.GetModelPath(StorageManager.GetModelKey(modelId)), "metadata", JsonUtility.ToJson(this.modelDescriptor));

			if(res != StorageManager.Result.SUCCESS)
			{
				this.status = ErrorSource.STORAGE;
				yield break;
			}

			yield return this.DownloadFile(this.modelDescriptor.snapshot, modelPath, "snapshot", false, false);

			if(this.status != ErrorSource.SUCCESS) yield break;

			/*
			 * Load optional hd snapshot
			 */ 

			if(downloadHdSnapshot)
			{
				// The HD image URL is the snapshot URL with "=s1920" appended.
				yield return this.DownloadFile(this.modelDescriptor.snapshot + "=s1920", modelPath, "snapshot_hd", false, false);
			}

			// This check only matters when the optional HD download ran; otherwise status is
			// unchanged from the check above.
			if(this.status != ErrorSource.SUCCESS) yield break;

			yield return this.DownloadFile(this.modelDescriptor.snapshotSocial, modelPath, "snapshotSocial", false, false);

			if(this.status != ErrorSource.SUCCESS) yield break;

		}

		public static ModelDescriptor GetModelDescriptor(string modelKey)
		{
			string jsonText = StorageManager.ReadTextFile(StorageManager.GetModelPath(modelKey), "metadata");
			// The caller must ensure the metadata file exists; HasModel or a completed download
			// does this.
			return JsonUtility.FromJson<ModelDescriptor>(jsonText);
		}

		public static byte[] GetSnapshot(string modelKey, bool tryHD=true)
		{
			// Returns the HD image when asked for and present. Otherwise it returns the standard
			// snapshot, which HasModel requires.
			if(tryHD && File.Exists(Path.Combine(StorageManager.GetModelPath(modelKey), "snapshot_hd")))
			{
				return StorageManager.ReadBinaryFile(StorageManager.GetModelPath(modelKey), "snapshot_hd");
			}
			else
			{
				return StorageManager.ReadBinaryFile(StorageManager.GetModelPath(modelKey), "snapshot");
			}
		}

	}
}
