/*
 * Makes sure a versioned asset pack is stored in its local directory, downloading it from packUrl
 * when HasPack rejects the stored copy. A download fetches version.json first and checks its major
 * version against FetchManager.packVersionCompatibility before the other four files. It then
 * writes a local packdata descriptor last, so packdata only appears after every file has arrived.
 * On success Fetch records the pack as last used and fires onFetchSuccess. On any failure it
 * deletes the whole pack directory and fires onFetchError.
 */
namespace Zalrania.SharedFetcher.Fetch
{
	using System.Collections;
	using System.IO;
	using UnityEngine;
	using UnityEngine.Events;
	using Zalrania.SharedFetcher.Descriptors;
	using Zalrania.SharedFetcher.Tools;

	public class PackFetcher : Fetcher
	{
		public string packUrl 			{ get; private set; }
		public string packId 			{ get; private set; }
		public string packKey 			{ get; private set; }
		public string packPath 			{ get; private set; }
		/// <summary>
		/// Filled by Fetch, either from stored packdata or from WritePackdata after a download.
		/// </summary>
		public PackDescriptor packDescriptor;

		/* Events */

		public UnityAction<float, float> onPackProgress = delegate{};

		/* Constructor */

		public PackFetcher(string pUrl, string pId) : base(string.Empty)
		{

			this.packUrl = pUrl;
			this.packId = pId;

			this.packKey = StorageManager.GetPackKey(this.packId);
			this.packPath = StorageManager.GetPackPath(this.packKey);

			// Counts the five downloaded files. packdata is written locally and is not counted.
			this.totalFileCounter = 5;

			this.onFetchProgress += this.HandleProgress;
		}

		/* Handling */

		private void HandleProgress(float progress, float size)
		{
			// Example: two files done and 300 of 1200 bytes of the third gives 2.25 of 5.
			this.onPackProgress(this.downloadedFileCounter + Mathf.Clamp01(progress / size), this.totalFileCounter);
		}

		/* Process */

		public override IEnumerator Fetch()
		{
			this.status = ErrorSource.SUCCESS;

			/*
			 * Download or Get the requested pack
			 */ 

			if(PackFetcher.HasPack(this.packKey))
			{
				this.packDescriptor = PackFetcher.GetPackDescriptor(this.packKey);
			}
			else
			{
				yield return this.DownloadPack();
			}

			/*
			 * Set as last used pack
			 */ 

			if(this.status == ErrorSource.SUCCESS)
			{
				StorageManager.SetLastUsedPack(this.packId);
				this.onFetchSuccess();
			}
			else
			{
				// Every failure, INCOMPATIBLE included, wipes the directory, so the next Fetch
				// downloads from scratch.
				StorageManager.DeleteDirectory(StorageManager.GetPackPath(this.packKey));

				this.onFetchError();
			}

		}

		/* Checker */

		public static bool HasPack(string packKey)
		{

			// A pack is accepted only if packdata, metadata.json, a compatible version.json,
			// kub.bin and etc1.bin all exist. Each miss logs its reason.
			string packPath = StorageManager.GetPackPath(packKey);

			if(!Directory.Exists(packPath))
			{
				return false;
			}

			if(!File.Exists(Path.Combine(packPath, "packdata")))
			{
				Debug.Log("No packdata");
				return false;
			}

			if(!File.Exists(Path.Combine(packPath, "metadata.json")))
			{
				Debug.Log("No metadata");
				return false;
			}

			if(!File.Exists(Path.Combine(packPath, "version.json")))
			{
				Debug.Log("No version");
				return false;
			}

			if(!CheckPackVersion(packKey))
			{
				Debug.Log("Not good version");
				return false;
			}

			if(!File.Exists(Path.Combine(packPath, "kub.bin")))
			{
				Debug.Log("No kub");
				return false;
			}

			if(!File.Exists(Path.Combine(packPath, "etc1.bin")))
			{
				Debug.Log("No tex");
				return false;
			}

			return true;

		}

		/* Download */

		private IEnumerator DownloadPack()
		{
			StorageManager.CreateDirectory(this.packPath);

			this.downloadedFileCounter = 0;

			bool overwrite = false;			
			// When the stored version.json fails the check, overwrite is set and passed to every
			// DownloadFile call below.
			if(!CheckPackVersion(this.packKey))
			{
				overwrite = true;
			}

			// Trimming the trailing slash turns "base/" into "base", so each URL becomes
			// "base/version.json" and so on.
			string packBaseUrl = this.packUrl.TrimEnd('/');
			yield return this.DownloadFile(packBaseUrl + "/version.json", this.packPath, "version.json", false, overwrite);
			if(this.status != ErrorSource.SUCCESS) yield break;
			
			// Checks the freshly downloaded version.json before any large binary is fetched. A
			// mismatch stops with INCOMPATIBLE.
			if(!CheckPackVersion(this.packKey))
			{
				this.status = ErrorSource.INCOMPATIBLE;
				yield break;
			}

			yield return this.DownloadFile(packBaseUrl + "/metadata.json", this.packPath, "metadata.json", false, overwrite);
			if(this.status != ErrorSource.SUCCESS) yield break;

			yield return this.DownloadFile(packBaseUrl + "/kub.bin", this.packPath, "kub.bin", false, overwrite);
			if(this.status != ErrorSource.SUCCESS) yield break;

			yield return this.DownloadFile(packBaseUrl + "/etc1.bin", this.packPath, "etc1.bin", false, overwrite);
			if(this.status != ErrorSource.SUCCESS) yield break;

			yield return this.DownloadFile(packBaseUrl + "/edges.bin", this.packPath, "edges.bin", false, overwrite);
			if(this.status != ErrorSource.SUCCESS) yield break;
			
			// Written last, so packdata marks a complete download for HasPack.
			this.WritePackdata();
			if(this.status != ErrorSource.SUCCESS) yield break;
		}

		private void WritePackdata()
		{
			
			this.packDescriptor = PackFetcher.GetPackDescriptor(this.packKey);
			// Any existing packdata is reused. If reading yields null, a new descriptor is created
			// before the id and key are set.
			if(this.packDescriptor == null) this.packDescriptor = new PackDescriptor();

			this.packDescriptor.id = this.packId;
			this.packDescriptor.key = this.packKey;

			StorageManager.Result res = StorageManager.SaveTextFile(this.packPath, "packdata", JsonUtility.ToJson(this.packDescriptor));

			if(res != StorageManager.Result.SUCCESS)
			{
				this.status = ErrorSource.STORAGE;
			}
		}

		/* Utils */

		public static bool CheckPackVersion(string packKey)
		{
			string jsonText = StorageManager.ReadTextFile(StorageManager.GetPackPath(packKey), "version.json");
			
			PackVersion descriptor = JsonUtility.FromJson<PackVersion>(jsonText);

			// True only when version.json parses to a descriptor and its major version matches.
			return descriptor != null && PackFetcher.IsCompatible(descriptor.version);
		}

		public static bool IsCompatible(string packVersion)
		{
			// Only the part before the first dot is compared. With "2" expected, "2.4.1" passes
			// and "3.0" fails. int.Parse throws on a non-numeric value.
			int expected = int.Parse(FetchManager.packVersionCompatibility);
			int received = int.Parse(packVersion.Split(new char[]{ '.' })[0]);

			if(expected != received)
			{
				return false;
			}

			return true;
		}

		public static PackDescriptor GetPackDescriptor(string packKey)
		{
			string jsonText = StorageManager.ReadTextFile(StorageManager.GetPackPath(packKey), "packdata");
			return JsonUtility.FromJson<PackDescriptor>(jsonText);
		}

	}
}
