/*
 * Coordinates downloading, updating and deleting models and the packs they belong to, on top of
 * ModelFetcher, PackFetcher and StorageManager. The fetch methods are coroutines that wire the
 * fetchers' events to this object's onSuccess, onFailure and onProgress callbacks, and translate
 * fetcher error codes into ErrorSource values. FetchModel runs the model download first and only
 * then the pack named in the stored model descriptor, so progress runs from 0 to 2 across both
 * steps. Removal works on disk: a model folder is deleted, then the owning pack's packdata list is
 * trimmed, and the pack folder is deleted once no model refers to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalrania.App;
using Zalrania.SharedFetcher;
using Zalrania.SharedFetcher.Descriptors;
using Zalrania.SharedFetcher.Fetch;
using Zalrania.Utils.Tools;
using UnityEngine;
using UnityEngine.Events;

namespace Zalrania.SharedFetcher.Tools
{
	public class FetchManager
	{
		/// <summary>
		/// Failure categories passed to onFailure. Fetcher error codes with no matching case
		/// collapse to DEFAULT, QRCODE marks an empty model id or domain, and SERVER marks a failed
		/// update-list request.
		/// </summary>
		public enum ErrorSource
		{
			SUCCESS,
			DEFAULT,
			QRCODE,
			NETWORK,
			SERVER,
			NOT_FOUND,
			PASSWORD,
			INCOMPATIBLE,
			STORAGE,
			REMOVED
		}

		/// <summary>
		/// Header name and value sent by UpdateModelsListCoroutine. They are shared by all
		/// instances, default to empty and must be set before that call.
		/// </summary>
		public static string requestTokenName = string.Empty;
		public static string requestTokenValue = string.Empty;
		public static string requestVersionIdentifier = string.Empty;
		public static string packVersionCompatibility = string.Empty;

		public ModelFetcher modelFetcher;
		public PackFetcher packFetcher;

		public Dictionary<string, UpdatedModel> updatedModels;

		/// <summary>
		/// No-op defaults let the fetch code invoke these callbacks without null checks.
		/// </summary>
		public UnityAction onSuccess = () => { };
		public UnityAction<ErrorSource> onFailure = (dummy) => { };
		/// <summary>
		/// Receives (done, 2): the model phase reports 0 to 1 and the pack phase 1 to 2.
		/// </summary>
		public UnityAction<float, float> onProgress = (dummy, dummy2) => { };

		/// <summary>
		/// Runs once, before the first use of the type, and only logs a version banner.
		/// </summary>
		static FetchManager()
		{
			Debug.Log("SharedFetcher v2.1 2018-03-10");
		}

		#region public function

		public static bool HasModel(string modelKey) {
			return ModelFetcher.HasModel(modelKey);
		}

		/// <summary>
		/// Takes a raw model id and converts it to the storage key first, unlike HasModel, which
		/// expects the key itself.
		/// </summary>
		public static bool CheckModel(string modelId) {
			var modelKey = StorageManager.GetModelKey(modelId);
			return ModelFetcher.HasModel(modelKey);
		}

		public static bool HasPack(string packKey) {
			return PackFetcher.HasPack(packKey);
		}

		/// <summary>
		/// Same as CheckModel, but for packs: a raw pack id is mapped to its key before the lookup.
		/// </summary>
		public static bool CheckPack(string packId) {
			var packKey = StorageManager.GetPackKey(packId);
			return PackFetcher.HasPack(packKey);
		}

		/// <summary>
		/// The order matters here: the model's descriptor must be read before its folder is
		/// deleted, because it holds the packId needed to find the pack afterwards.
		/// </summary>
		public static void RemoveModel(string modelId)
		{
			var modelKey = StorageManager.GetModelKey(modelId);

			// Model path cleaning
			if (!Directory.Exists(StorageManager.GetModelPath(modelKey)))
			{
				Debug.LogError("FetchManager >> RemoveModel >> Model is already removed.");
				return;
			}

			// Get model metadata
			var metadata = GetModelDescriptor(modelKey);
			// Without metadata the owning pack cannot be found, so only the model folder is
			// removed and the pack is left as it is.
			if (metadata == null)
			{
				Debug.LogError("FetchManager >> RemoveModel >> Model is missing metadata.");

				StorageManager.DeleteDirectory(StorageManager.GetModelPath(modelKey));
				return;
			}

			// Clean model data
			StorageManager.DeleteDirectory(StorageManager.GetModelPath(modelKey));

			// Pack cleaning
			var packKey = StorageManager.GetPackKey(metadata.packId);
			if (!Directory.Exists(StorageManager.GetPackPath(packKey)))
				return;

			// Get pack metadata
			var packMetadataText = StorageManager.ReadTextFile(StorageManager.GetPackPath(packKey), "packdata");
			// An empty read is treated as missing packdata, and the whole pack folder is dropped.
			if (packMetadataText == string.Empty)
			{
				StorageManager.DeleteDirectory(StorageManager.GetPackPath(packKey));
				Debug.LogError("FetchManager >> RemoveModel >> Pack is missing packdata.");
				return;
			}

			// Clean model entry inside pack metadata
			var packMetadata = JsonUtility.FromJson<PackDescriptor>(packMetadataText);
			// A key that was not in the list is only logged; the list is still saved, or the pack
			// deleted, below.
			if (!packMetadata.models.Remove(modelKey))
			{
				Debug.Log("FetchManager >> RemoveModel >> Pack models list discrepancy.");
			}

			// Check if main pack descriptor is empty ?
			if (packMetadata.models.Count > 0)
			{
				// Other models still use the pack, so the trimmed list is written back instead of
				// deleting the folder.
				var result = StorageManager.SaveTextFile(StorageManager.GetPackPath(packKey), "packdata", JsonUtility.ToJson(packMetadata));
				if (result != StorageManager.Result.SUCCESS)
				{
					Debug.LogError("FetchManager >> RemoveModel >> Cannot update Pack models list.");
					return;
				}
				return;
			}

			// Reached only when the last model was removed from the list.
			StorageManager.DeleteDirectory(StorageManager.GetPackPath(packKey));
		}

		/// <summary>
		/// Deletes the pack folder only when its packdata is empty or lists no models; otherwise
		/// the descriptor is saved back as read and the folder stays.
		/// </summary>
		public static void RemovePack(string packId)
		{
			var packKey = StorageManager.GetPackKey(packId);
			// Get pack metadata
			var packMetadataText = StorageManager.ReadTextFile(StorageManager.GetPackPath(packKey), "packdata");
			if (packMetadataText == string.Empty)
			{
				StorageManager.DeleteDirectory(StorageManager.GetPackPath(packKey));
				Debug.LogError("FetchManager >> RemoveModel >> Pack is missing packdata.");
				return;
			}

			// Clean model entry inside pack metadata
			var packMetadata = JsonUtility.FromJson<PackDescriptor>(packMetadataText);
			// Check if main pack descriptor is empty ?
			if (packMetadata.models.Count > 0)
			{
				var result = StorageManager.SaveTextFile(StorageManager.GetPackPath(StorageManager.GetPackKey(packId)), "packdata", JsonUtility.ToJson(packMetadata));
				if (result != StorageManager.Result.SUCCESS)
				{
					Debug.LogError("FetchManager >> RemoveModel >> Cannot update Pack models list.");
					return;
				}
				return;
			}

			StorageManager.DeleteDirectory(StorageManager.GetPackPath(StorageManager.GetPackKey(packId)));
		}

		#endregion

		#region fetcher controller

		/// <summary>
		/// An empty id or domain stops the coroutine at once with QRCODE. Otherwise a fresh
		/// ModelFetcher replaces the field, and its events are forwarded to this object's
		/// callbacks.
		/// </summary>
		public IEnumerator FetchModelOnly(string modelId, string domain, string password = "", bool downloadHdSnapshot = false) {

			Debug.Log("SharedFetchManager >> FetchModel >> " + modelId);

			if (modelId == string.Empty || domain == string.Empty)
			{
				Debug.LogError("ModelFetcher >> Start >> impossible to get mid or domain from portal URL");
				onFailure(ErrorSource.QRCODE);
				yield break;
			}

			modelFetcher = new ModelFetcher(domain, modelId, password);
			modelFetcher.downloadHdSnapshot = downloadHdSnapshot;
			modelFetcher.onFetchSuccess += () => {
				onSuccess();
			};

			modelFetcher.onFetchError += () => {
				switch (modelFetcher.status)
				{
					case Fetcher.ErrorSource.REMOVED:
						onFailure(ErrorSource.REMOVED);
						break;

					case Fetcher.ErrorSource.NOT_FOUND:
						onFailure(ErrorSource.NOT_FOUND);
						break;

					case Fetcher.ErrorSource.NETWORK:
						onFailure(ErrorSource.NETWORK);
						break;

					case Fetcher.ErrorSource.PASSWORD:
						onFailure(ErrorSource.PASSWORD);
						break;

					case Fetcher.ErrorSource.STORAGE:
						onFailure(ErrorSource.STORAGE);
						break;

					default:
						onFailure(ErrorSource.DEFAULT);
						break;
				}
			};
			// Scales model progress to the first half of a total of 2; for example, 50 of 200
			// reports (0.25, 2).
			modelFetcher.onModelProgress += ((progress, total) => { onProgress(progress / total, 2f); });

			yield return modelFetcher.Fetch();
		}

		/// <summary>
		/// Always requests the HD snapshot. The pack step runs only when the model fetch succeeded
		/// and the model is on disk, because packId and packPath come from the stored descriptor.
		/// </summary>
		public IEnumerator FetchModel(string modelId, string domain, string password = "")
		{
			yield return FetchModelOnly(modelId, domain, password, true);
			if (modelFetcher == null || modelFetcher.status != Fetcher.ErrorSource.SUCCESS || !CheckModel(modelId))
			{
				yield break;
			}
			Debug.Log("Model fetch success, Fetching Pack.");


			var modelDescriptor = GetModelDescriptor(StorageManager.GetModelKey(modelId));
			yield return FetchPack(modelDescriptor.packId, modelDescriptor.packPath);
		}

		public IEnumerator FetchPack(string packId, string packUrl)
		{
			packFetcher = new PackFetcher(packUrl, packId);
			packFetcher.onFetchError += () => {
				switch (packFetcher.status)
				{
					case Fetcher.ErrorSource.NETWORK:
						onFailure(ErrorSource.NETWORK);
						break;

					case Fetcher.ErrorSource.STORAGE:
						onFailure(ErrorSource.STORAGE);
						break;

					case Fetcher.ErrorSource.INCOMPATIBLE:
						onFailure(ErrorSource.INCOMPATIBLE);
						break;

					default:
						onFailure(ErrorSource.DEFAULT);
						break;
				}
			};
			// Shifts pack progress by 1 so it follows the model phase; for example, 30 of 60
			// reports (1.5, 2).
			packFetcher.onPackProgress += ((progress, total) => { onProgress((1f + progress / total), 2f); });

			yield return packFetcher.Fetch();
			if(packFetcher.status != Fetcher.ErrorSource.SUCCESS)
			{
				yield break;
			}
			// Uses whichever model was fetched last on this instance. Its key is added to the
			// pack's list and packdata is saved, so RemoveModel can later find it there.
			if (modelFetcher != null && !packFetcher.packDescriptor.models.Contains(modelFetcher.modelDescriptor.key))
			{
				packFetcher.packDescriptor.models.Add(modelFetcher.modelDescriptor.key);
				StorageManager.SaveTextFile(packFetcher.packPath, "packdata", JsonUtility.ToJson(packFetcher.packDescriptor));
			}
			// onSuccess is also subscribed to the model fetcher's success event, so FetchModel may
			// invoke it at both steps.
			onSuccess();
		}

		public IEnumerator GetUpdatedModels(string domain)
		{
			// Get all installed model ids
			var models = StorageManager.GetInstalledModels();
			var modelIds = Array.ConvertAll(models, (model) => model.id);

			var deviceId = DeviceInfo.GetDeviceGUID();
			// For installed ids a and b the query is ?id=a&id=b&deviceId=..., with one id
			// parameter per model.
			var updateUrl = $"{domain}/api/model/updated?id={string.Join("&id=", modelIds)}&deviceId={deviceId}";

			if (updatedModels != null)
			{
				updatedModels.Clear();
			}
			// Cleared before the request, so the dictionary stays null until a success response
			// arrives, and stays null after an error.
			updatedModels = null;

			var fileFetcher = new FileFetcher(updateUrl, false);
			fileFetcher.onDownloadError += (url, code, text, data) =>
			{
				Debug.Log("Request error " + text);
				onFailure(ErrorSource.SERVER);
			};

			fileFetcher.onDownloadSuccess += (url, code, text, data) =>
			{
				updatedModels = new Dictionary<string, UpdatedModel>();
				// JsonUtility only parses objects, so the first '[' gets a field name and the text
				// is wrapped in braces: [..] becomes {"updated_models": [..]}.
				text = "{" + text.Insert(text.IndexOf("["), "\"updated_models\": ") + "}";
				var modelsObject = JsonUtility.FromJson<UpdatedModelsList>(text);
				foreach(var updatedModel in modelsObject.updated_models)
				{
					// Keyed by modelId; when an id repeats, the last entry wins.
					updatedModels[updatedModel.modelId] = updatedModel;
				}
				onSuccess();
			};
			yield return fileFetcher.Download();
		}

		public static ModelDescriptor GetModelDescriptor(string modelKey)
		{
			return ModelFetcher.GetModelDescriptor(modelKey);
		}

		/// <summary>
		/// Copies the server fields onto the stored descriptor and rewrites its metadata file; the
		/// descriptor must already exist on disk.
		/// </summary>
		public void UpdateModel(string modelId, UpdatedModel updatedModel) {
			var modelDescriptor = ModelFetcher.GetModelDescriptor(StorageManager.GetModelKey(modelId));
			modelDescriptor.title = updatedModel.title;
			modelDescriptor.hasPassword = updatedModel.hasPassword;
			modelDescriptor.password = updatedModel.hasPassword;
			modelDescriptor.updated = updatedModel.updated;
			StorageManager.SaveTextFile(StorageManager.GetModelPath(StorageManager.GetModelKey(modelId)), "metadata", JsonUtility.ToJson(modelDescriptor));
		}

		public void ResetData() {
			StorageManager.DeleteCache();
		}

		public IEnumerator UpdateModelsListCoroutine(string defaultEndpointDomain)
		{
			// Send models list to bridge API
			if ((File.Exists(StorageManager.oculusGoPairingCodePath)) && !string.IsNullOrEmpty(File.ReadAllText(StorageManager.oculusGoPairingCodePath)))
			{
				// Runs only when the pairing file exists and is non-empty. The installed model ids
				// are sent as a JSON array by PUT to the sync endpoint for that pairing id, with
				// the shared token header.
				var oculusGoPairingCode = JsonUtils.Deserialize<OculusGoPairingCode>(File.ReadAllText(StorageManager.oculusGoPairingCodePath));
				var modelDescriptorsList = StorageManager.GetInstalledModels();
				var modelsList = new List<string>();
				foreach (var modelDescriptor in modelDescriptorsList)
				{
					var modelId = modelDescriptor.id;
					modelsList.Add(modelId);
				}

				var url = defaultEndpointDomain + "/api/model/sync/" + oculusGoPairingCode.id;
				var www = new WebRequest(url, "PUT", JsonUtils.Serialize(modelsList));
				www.SetRequestHeader("Content-Type", "application/json");
				www.SetRequestHeader(requestTokenName, requestTokenValue);
				www.onError.AddListener((message, responseCode, textData) => {
					Debug.Log("Send Oculus Go Model list. HTTP error : " + responseCode);
				});
				www.onSuccess.AddListener((message, responseCode, textData) => {
					Debug.Log("Success: " + responseCode);
				});
				// Both outcomes are only logged; none of this object's callbacks fire.
				yield return www.Send();
			}
		}

		#endregion
	}
}
