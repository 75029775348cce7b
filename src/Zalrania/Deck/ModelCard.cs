using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;

// modules
using Zalrania.SharedFetcher.Tools;
using Zalrania.SharedFetcher.Descriptors;
using Zalrania.Fetch;

using Zalrania.Deck;

namespace Zalrania.Deck
{
	public class ModelCard : MonoBehaviour
	{
		// ui elemnts
		[SerializeField]
		private Image modelSnapshot;
		[SerializeField]
		private Text modelTitle;
		// various errors not necessarily used
		public GameObject modelNotAvailablePanel; // model has been deleted in the backoffice. Do not affect this model
		//the model has not yet been downloaded, download  couldnt end for some reason. Click on the card won't open it
		public GameObject lockIcon; // attached to the model card as lock icon
		public Canvas menuPanel;  // when model has not been deleted and is in backfofice this displays the panel
								  // panel used when the model has been removed from backoffice
		public Canvas notAvailableMenuPanel;
		public GameObject menuButton;   // button to open the menu ( its actually an image)
		public Button modelButton; // button to open the model: when clicked views the model in play scene (view model)
		public Button notAvailableButton;

		/// <summary>
		/// Shared by all cards and looked up once by name.
		/// </summary>
		public static DeckManager deckManager;

		[HideInInspector]
		public ModelDescriptor modelDescriptor;

		[HideInInspector]
		public byte[] snapshot;


		private Vector2 initialMenuPos;

		// Use this for initialization
		void Start()
		{
			// Initialize runs before Start, straight after Instantiate. The click listener only
			// reads deckManager when the card is clicked, by which time this has run.
			if (deckManager == null)
			{
				deckManager = GameObject.Find("DeckManager").GetComponent<DeckManager>();
			}



		}

		// Update is called once per frame
		void Update()
		{

		}

		// Set Card Content: snapsot, title, etc...
		public void Initialize(ModelDescriptor modelDesc, byte[] snapshotData = null)
		{
			if (snapshotData == null)
			{
				snapshot = DeckManager.LoadSnapshot(modelDesc);
			}
			else
			{
				snapshot = snapshotData;
			}

			SetModelSnapshot(snapshot);
			modelTitle.text = modelDesc.title;

			// Captured before any move, so the flip for the lower half can be undone on a later
			// opening.
			initialMenuPos = menuPanel.GetComponent<RectTransform>().anchoredPosition;

			// model card selection when user clicks on it
			modelButton.onClick.AddListener(delegate { deckManager.OnModelClick(modelDesc); });
		}

		void SetModelSnapshot(byte[] snapshotData)
		{
			// LoadImage resizes this 4x4 texture to the image's size.
			Texture2D snapshotTex = new Texture2D(4, 4);
			snapshotTex.LoadImage(snapshotData);
			snapshotTex.Compress(true);
			snapshotTex.Apply();

			modelSnapshot.sprite = Sprite.Create(snapshotTex, new Rect(0, 0, snapshotTex.width, snapshotTex.height), new Vector2(.5f, .5f));
			modelSnapshot.preserveAspect = true;
		}

		// shows the burger menu when the button is clicked
		public void DisplayBurgerMenu()
		{
			// if another model already has an open menu don't allow to open a menu on this model
			if (DeckManagerUI.modelMenuModelCard != null)
			{
				return;
			}


			// if model has not been deleted, show him the normal menu panel
			if (!modelNotAvailablePanel.activeInHierarchy)
			{
				RectTransform rectMenuPanel = menuPanel.GetComponent<RectTransform>();

				// check if burger menu is going to stop at the versus of the screen (go upwards if it is the case)
				// screen y loigin is bottom left 
				if (DeckManager.halfScreenRect.Contains(menuButton.transform.position))
				{
					rectMenuPanel.anchoredPosition = new Vector2(rectMenuPanel.anchoredPosition.x, rectMenuPanel.rect.height - 40f);
				}
				else
				{
					rectMenuPanel.anchoredPosition = initialMenuPos;
				}



				// set static variable that keeps track of the cards with open burger menus
				DeckManagerUI.modelMenuModelCard = this;

				// show canva menu UI
				menuPanel.gameObject.SetActive(true);

				// enable overriding sorting layout
				menuPanel.overrideSorting = true;
			}
			else
			{
				// model has been deleted remotely, show him the no-available menu panel
				DeckManagerUI.modelMenuModelCard = this;
				// The not-available panel is never repositioned.
				notAvailableMenuPanel.gameObject.SetActive(true);
				notAvailableMenuPanel.overrideSorting = true;
			}
		}
	}
}
