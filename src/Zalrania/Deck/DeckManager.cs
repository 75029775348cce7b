using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

// modules
using Zalrania.App;
using Zalrania.SharedFetcher.Tools;
using Zalrania.Utils.Tools;
using Zalrania.SharedFetcher.Descriptors;


namespace Zalrania.Deck
{
	public class DeckManager : MonoBehaviour
	{
		/// <summary>
		/// Shared with DeckManagerUI.UpdateModels, which sets it after trying to read storage.
		/// Focus changes recheck permission only while this is false.
		/// </summary>
		public static bool hasStorageAccess = true;

		public DeckManagerUI deckManagerUI;
		public static Rect halfScreenRect;

		// Use this for initialization
		void Start()
		{
			// Bottom half of the screen in pixels, with the origin at the bottom left.
			// Screen.height is halved with integer division, so 1080x1920 gives (0, 0, 1080, 960).
			// It is computed once, so a later resolution change is not reflected.
			halfScreenRect = new Rect(0, 0, Screen.width, Screen.height / 2);

			Screen.orientation = ScreenOrientation.Portrait;

			StartLaunchDeckCoroutine();
		}

		void Update()
		{
		}

		// when the user comes back to the app, check again whether storage access was granted
		void OnApplicationFocus(bool focus)
		{
			if (focus && !hasStorageAccess)
			{
				if (StorageAccessManager.CheckWritingPermission())
				{
					hasStorageAccess = true;
					// Hides the error panel and runs the whole launch sequence again, because the
					// first run stopped when storage could not be read.
					OnUserGaveStorageAccess();
				}
				else
				{
					hasStorageAccess = false;
				}
			}
		}

		// when it starts
		// start coroutine look for models and fill the deck
		void StartLaunchDeckCoroutine()
		{
			StartCoroutine(LaunchDeckCoroutine());
		}

		// Launch sequence is 
		// -- Update Models (check models status)	
		// -- Refresh Deck (create the UI of the decks)
		IEnumerator LaunchDeckCoroutine()
		{
			// RefreshDeck waits for UpdateModels, so it re-reads the "deleted" statuses that
			// UpdateModels has just saved.
			yield return deckManagerUI.UpdateModels();
			RefreshDeck();
		}

		// Open scan from method (called after a button has been clicked)
		public void ToScanScene()
		{
			SceneManager.LoadScene("Scan");
		}

		public void OnURLSchemeCaught()
		{
		}


		// refresh deck to have an up to date update
		public void RefreshDeck()
		{
			// retreive models 
			ModelDescriptor[] models = StorageManager.GetInstalledModels();

			// we addd lock icons to certain models

			// new list to store stuff temporarily
			var newModels = new System.Collections.Generic.List<ModelDescriptor>();
			// Every installed model gets a card. The lock check below only changes its status.
			foreach (ModelDescriptor model in models)
			{
				newModels.Add(model);

				// download is not complete (lock icon) 
				// If model IS availabele AND has model snapshot AND doesnt have pack then lock
				if (model.status.Equals("available", System.StringComparison.CurrentCultureIgnoreCase)
					&& FetchManager.HasModel(StorageManager.GetModelKey(model.id))
										&& !FetchManager.HasPack(StorageManager.GetPackKey(model.packId)))
				{

					// Changed in memory only; "locked" is never saved back to metadata. It marks a
					// model whose snapshot is stored but whose pack is not.
					model.status = "locked";
				}

			}

			// no model to display, afficher l'ecran de NoModel
			if (newModels.Count == 0)
			{
				OnNoModel();
				return;
			}

			deckManagerUI.StartFillDeckCoroutine(newModels);
		}

		// 'No Models' case methods

		/// <summary>
		/// Shows UI indicating that no models are loaded in app bundle.
		/// </summary>
		public void OnNoModel()
		{
			deckManagerUI.ToNoModelScreen();
		}

		/// <summary>
		/// Shows UI indicating that the app has no external storage access.
		/// </summary>
		public void OnNoStorageAccess()
		{
			deckManagerUI.ToNoStorageAccessScreen();
		}

		/// <summary>
		/// Updates the UI because the user has
		/// given storage access
		/// </summary>
		public void OnUserGaveStorageAccess()
		{
			deckManagerUI.DisableNoStorageAccessScreen();
			StartLaunchDeckCoroutine();
		}

		/// <summary>
		/// Reads the "snapshot_hd" or "snapshot" file from the model's directory, which is keyed by
		/// the model id.
		/// </summary>
		public static byte[] LoadSnapshot(ModelDescriptor modelDescriptor, bool isHd = false)
		{
			string storedModelPath = StorageManager.GetModelPath(StorageManager.GetModelKey(modelDescriptor.id));
			Debug.Log("model path = " + storedModelPath);

			byte[] fileBytes = StorageManager.ReadBinaryFile(storedModelPath, isHd ? "snapshot_hd" : "snapshot");

			return fileBytes;
		}

		// Delete the model
		public void DeleteModel(ModelDescriptor modelDesc)
		{
			// Removes both the model directory and its pack directory, then the card, so nothing
			// of the model stays on disk or on screen.
			StorageManager.DeleteDirectory(StorageManager.GetModelPath(modelDesc.key));
			StorageManager.DeleteDirectory(StorageManager.GetPackPath(modelDesc.packKey));

			deckManagerUI.DeleteCard(modelDesc);
		}

		public void OnModelClick(ModelDescriptor modelDesc)
		{
			// model is not clickable if there is a burger menu opened
			if (DeckManagerUI.modelMenuModelCard != null)
			{
				return;
			}

			Debug.Log(modelDesc.title);

			PlayConductor.LoadPlayScene(modelDesc);
		}

		/// <summary>
		/// Called when Go to settings button is pressed
		/// </summary>
		public void OnGoToSettingsClick()
		{
			// Android-only JNI calls. They open this app's system settings page so the user can
			// grant storage access, and OnApplicationFocus rechecks on return. The using blocks
			// release each Java reference.
			using (AndroidJavaClass class_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject class_currentActivity = class_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					string packageName = class_currentActivity.Call<string>("getPackageName");
					using (AndroidJavaClass class_Uri = new AndroidJavaClass("android.net.Uri"))
					{

						// Builds a "package:<name>" URI, which the settings intent uses to pick
						// this app.
						using (AndroidJavaObject object_Uri = class_Uri.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))
						{
							using (AndroidJavaObject intent_Obj =
								new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", object_Uri))
							{
								intent_Obj.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
								intent_Obj.Call<AndroidJavaObject>("setFlags", 0x10000000);

								class_currentActivity.Call("startActivity", intent_Obj);

							}
						}
					}
				}
			}
		}

	}
}
