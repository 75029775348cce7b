using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// modules
using Zalrania.SharedFetcher.Tools;
using Zalrania.SharedFetcher.Descriptors;
using Zalrania.Utils.Tools;

using Zalrania.App;

namespace Zalrania.Deck
{
	public class DeckManagerUI : MonoBehaviour
	{ 	// ui elements for HIERARCHY
		public GameObject cardContainer;
		public ModelCard modelCardPrefab;

		public TextAsset sampleModelSnapshotData;
		public GameObject noModelErrorPanel;  // error message for when there is no model on the phone
		public GameObject noStorageAccessErrorPanel; // error when unity doesnt have access to the storage
		public GameObject loadingScreen;  // shown while models are being updated

		// share button reference
		public GameObject shareModelPanel;
		public Text shareModelText;
		public Image shareModelSnapshot;
		public QRCodeGenerator qrCode;

		// ui events
		// are declared here but associated/taken in hierarchy
		[Header("UI Events")]
		public UnityEvent onBack;                   // return to previous page
		public UnityEvent onNoModelToScan;          // scan a new model (called from noModelErrorPanel)

		// reset to false each time the deck scene starts
		public static bool canClose = false;

		// Share dropdown
		[SerializeField]
		private NativeSharing shareNative;

		private string shareLink;

		/// <summary>
		/// At most one card has an open menu at a time. Static, so it lives across scenes until
		/// HideBurgerMenu clears it.
		/// </summary>
		public static ModelCard modelMenuModelCard; // is null if no card has open menu, is set to the card open otherwise
		public List<ModelCard> modelCards;          // cards currently displayed in the deck with a model inside

		// Use this for initialization
		void Start()
		{
			StatusBarController.DisplayStatusBar(true);

			// Static, so it would otherwise keep its value from an earlier visit to the deck
			// scene.
			canClose = false;
		}

		// Update is called once per frame
		void Update()
		{
			// if no card has an open menu, do not listen to touch events
			if (modelMenuModelCard == null)
			{
				// Taps are watched only while a menu is open.
				return;
			}

			// when an event is captured and the card has an open menu
			if (Input.GetMouseButtonUp(0))
			{
				// calculate position of the boundaries of the clickable menu canvas in world coordinates
				Vector3[] corners = new Vector3[4];
				// Picks the same panel that DisplayBurgerMenu opened for this card.
				if (!modelMenuModelCard.modelNotAvailablePanel.activeInHierarchy)
				{
					modelMenuModelCard.menuPanel.GetComponent<RectTransform>().GetWorldCorners(corners);
				}
				else
				{
					modelMenuModelCard.notAvailableMenuPanel.GetComponent<RectTransform>().GetWorldCorners(corners);
				}


				// calculate the boundaries of the clickable menu canvas
				Rect clickableCanvas = new Rect(corners[0].x, corners[0].y, corners[2].x - corners[1].x, corners[1].y - corners[0].y);

				// hide burger menu when an area outside the menu is touched
				if (!clickableCanvas.Contains(Input.mousePosition))
				{
					HideBurgerMenu();
				}
			}
		}

		// method that affects the UI
		public void OnBackButtonPressed()
		{
			onBack.Invoke();
		}

		// method affectin the UI
		public void OnNoModelToScanButtonPressed()
		{
			onNoModelToScan.Invoke();
		}

		// Deck filling management
		public ModelCard CreateCard(ModelDescriptor modelDescriptor)
		{
			// create a new component and properly place it in the viewport

			ModelCard modelCard = Instantiate(modelCardPrefab, Vector3.zero, Quaternion.identity, cardContainer.transform).GetComponent<ModelCard>();

			// set a model descriptor to retreive 
			modelCard.modelDescriptor = modelDescriptor;

			if (modelDescriptor.storedLocal == false)
			{
				modelCard.Initialize(modelDescriptor);
			}
			else
			{
				// Models stored locally use the bundled sample snapshot instead of reading a
				// snapshot file from storage.
				modelCard.Initialize(modelDescriptor, sampleModelSnapshotData.bytes);
			}

			return modelCard;
		}

		// refresh deck to have an up to date update
		// launshes the coroutine...
		public void StartFillDeckCoroutine(List<ModelDescriptor> modelDescList)
		{
			StartCoroutine(FillDeck(modelDescList));
		}

		// create the cards
		IEnumerator FillDeck(List<ModelDescriptor> modelDescList)
		{
			// The list is replaced, not appended to; cards made earlier are not destroyed here.
			modelCards = new List<ModelCard>();

			foreach (ModelDescriptor modelDesc in modelDescList)
			{
				// create the card
				ModelCard currentCard = CreateCard(modelDesc);
				// if the model is deleted on the server prevent him from clicking on the card
				if (modelDesc.status.Equals("deleted", System.StringComparison.CurrentCultureIgnoreCase))
				{
					// A model can be both deleted and locked; both checks run.
					DisplayModelNotAvailablePanel(currentCard);

				}

				// prevent user from clicking the card if publicated model has not yet been downloaded completely

				if (modelDesc.status.Equals("locked", System.StringComparison.CurrentCultureIgnoreCase))
				{
					DisplayLockIcon(currentCard);
				}

				modelCards.Add(currentCard);

				// One card per frame, so a large deck does not stall a single frame.
				yield return null;
			}
		}



		//error when no model on the phone
		public void ToNoModelScreen()
		{
			noModelErrorPanel.SetActive(true);
		}


		public void ToNoStorageAccessScreen()
		{
			noStorageAccessErrorPanel.SetActive(true);
		}

		// activated when user gives access to storage
		// disables no storage panel
		public void DisableNoStorageAccessScreen()
		{
			noStorageAccessErrorPanel.SetActive(false);
		}

		public void DisplayModelNotAvailablePanel(ModelCard card)
		{
			card.modelNotAvailablePanel.SetActive(true);
		}

		public void DisplayLockIcon(ModelCard card)
		{
			card.lockIcon.SetActive(true); // le model  ne s'est pas entirement telecharger (clicking disabled)
		}


		/// <summary>
		/// Needs modelMenuModelCard to be set. Clearing it frees card clicks and lets another menu
		/// open.
		/// </summary>
		public void HideBurgerMenu()
		{
			// remove the burger menu UI
			if (!modelMenuModelCard.modelNotAvailablePanel.activeInHierarchy)
			{
				modelMenuModelCard.menuPanel.gameObject.SetActive(false);
			}
			else
			{
				modelMenuModelCard.notAvailableMenuPanel.gameObject.SetActive(false);
			}


			// free the contraint disabling clicking
			modelMenuModelCard = null;
		}

		// Start the corouitine for the update model
		public void StartUpdateModelsCoroutine()
		{
			StartCoroutine(UpdateModels());
		}

		// Retreives from the endpoint the description of each model 
		// check current status against local model status
		// and enable model availability accordingly
		public IEnumerator UpdateModels()
		{
			// reload description from server
			ModelDescriptor[] models = new ModelDescriptor[1];

			// In order to read game data, the application needs access permission (READ_EXTERNAL_STORAGE). To give the permission on Unity Editor:
			// Go to Player Settings in Build Settings panel.
			// Go to Other Settings -> Configuration.
			// Click + button in Permissions panel and add Reade External Storage.
			try
			{
				// Any exception here is treated as a lack of storage access.
				models = StorageManager.GetInstalledModels();
				DeckManager.hasStorageAccess = true;

			}
			catch
			{
				Debug.LogError("No storage access");
				DeckManager.hasStorageAccess = false;
				ToNoStorageAccessScreen();
			}

			if (!DeckManager.hasStorageAccess)
			{
				yield break;
			}

			// With no local models there is nothing to compare, so the loading screen is never
			// shown.
			if (models.Length <= 0)
			{
				yield break;
			}

			loadingScreen.SetActive(true);

			FetchManager fetchManager = new FetchManager();
			yield return fetchManager.GetUpdatedModels(DeviceInfo.GetDefaultEndpointDomain());
			// A failed fetch leaves the local statuses untouched rather than marking every model
			// deleted.
			if (fetchManager.updatedModels == null)
			{
				loadingScreen.SetActive(false);
				yield break;
			}


			// for all retreived model that have some update, act accordingly
			foreach (KeyValuePair<string, UpdatedModel> entry in fetchManager.updatedModels)
			{
				fetchManager.UpdateModel(entry.Value.modelId, entry.Value);

				yield return null;
			}

			// for models not retreived from the server, update status to deleted
			// check if such model doesnt exist
			foreach (ModelDescriptor model in models)
			{
				// The server response is keyed by model id. Any local model absent from it is
				// marked deleted, and the status is saved to its metadata so later reads of
				// installed models see it.
				if (!fetchManager.updatedModels.ContainsKey(model.id))
				{
					model.status = "deleted";
					StorageManager.SaveTextFile(StorageManager.GetModelPath(StorageManager.GetModelKey(model.id)), "metadata", JsonUtils.Serialize(model));
				}

				yield return null;
			}


			// disable loading indicator
			loadingScreen.SetActive(false);
			yield break;

		}

		// Model Cards Handler

		/// <summary>
		/// Deletes a card in the Deck
		/// </summary>
		/// <param name="modelDesc">The model descriptor of the model contained in the card</param>
		public void DeleteCard(ModelDescriptor modelDesc)
		{
			// retreive card reference to destroy
			for (int i = 0; i < modelCards.Count; i++)
			{
				// Only the first matching card is removed, and the loop stops right away, so
				// removing inside it is fine.
				if (modelDesc == modelCards[i].modelDescriptor)
				{

					ModelCard cardToDestroy = modelCards[i];
					modelCards.Remove(modelCards[i]);
					Destroy(cardToDestroy.gameObject);

					//If no more models in the deck, shows a view with the default app instructions.
					if (modelCards.Count == 0)
					{
						// Deleting the last card shows the same panel as an empty install.
						ToNoModelScreen();
					}

					return;
				}
			}
		}


		public void DisplaySharePanel(ModelDescriptor modelDesc)
		{
			qrCode.Display("https://viewer.example/p/" + modelDesc.id);
			// NatShare shares this same link later, so it must be set before the share button can
			// be used.
			shareLink = "https://viewer.example/p/" + modelDesc.id;

			shareModelPanel.SetActive(true);
			shareModelText.text = modelDesc.title;


			byte[] fileBytes = DeckManager.LoadSnapshot(modelDesc, true);

			// LoadImage replaces this size with the image's own.
			Texture2D snapshotTex = new Texture2D(Screen.width, Screen.height);
			snapshotTex.LoadImage(fileBytes);
			snapshotTex.Compress(true);
			snapshotTex.Apply();

			// The old sprite and its texture are destroyed so that reopening the panel does not
			// leak them.
			if (shareModelSnapshot.sprite != null) { Destroy(shareModelSnapshot.sprite.texture); Destroy(shareModelSnapshot.sprite); }
			shareModelSnapshot.sprite = Sprite.Create(snapshotTex, new Rect(0, 0, snapshotTex.width, snapshotTex.height), new Vector2(.5f, .5f));
			shareModelSnapshot.preserveAspect = true;
		}

		public void NatShare()
		{
			Debug.Log("PlayManager >> ShareModel");
			shareNative.Share(shareLink, string.Empty, string.Empty, string.Empty);
		}

		public void HideSharePanel()
		{

			shareModelPanel.SetActive(false);
		}

	}
}
