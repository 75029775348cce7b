using UnityEngine;

// Modules
using Zalrania.MobileInterop;
using Zalrania.Utils.Tools;
using Zalrania.App;

// api Shared Fetcher
using Zalrania.SharedFetcher.Tools;
using Zalrania.SharedFetcher.Descriptors;

namespace Zalrania.Deck
{
	public class DropDownMenuActions : MonoBehaviour
	{
		DeckManager deckManager;

		// Use this for initialization
		void Start()
		{
			// Needs a scene object named "DeckManager" that carries the component.
			deckManager = GameObject.Find("DeckManager").GetComponent<DeckManager>();
		}

		// Update is called once per frame
		void Update()
		{

		}

		public void OnSharePressed()
		{
			// Each action reads modelMenuModelCard before HideBurgerMenu sets it to null, so this
			// order must stay.
			deckManager.deckManagerUI.DisplaySharePanel(DeckManagerUI.modelMenuModelCard.modelDescriptor);
			deckManager.deckManagerUI.HideBurgerMenu();
		}

		// Event when user has clicked on zalrania ar button
		public void OnARPressed()
		{
			// if Zalrania AR is not installed
			if (!Interop.ZalraniaARExists())
			{
				// If the app is not installed, it is downloaded instead of launched, and the menu
				// closes either way.
				Interop.DownloadZalraniaAR();
			}
			else
			{
				// launch it with the model to view associated to the burger menu opened (from distant origin)
				Interop.LaunchZalraniaAR
				   (
						Interop.zalraniaAR.urlScheme + "://www.viewer.example/p/" + DeckManagerUI.modelMenuModelCard.modelDescriptor.id
					);
			}
			deckManager.deckManagerUI.HideBurgerMenu();
		}

		// Event when user has clicked on zalrania vr button
		public void OnVRPressed()
		{
			// if Zalrania vr is not installed
			if (!Interop.ZalraniaCardboardExists())
			{
				Interop.DownloadZalraniaCardboard();
			}
			else
			{
				// launch it with the model to view associated to the burger menu opened (from distant origin)
				Interop.LaunchZalraniaCardboard
				   (
						Interop.zalraniaCardboard.urlScheme + "://www.viewer.example/p/" + DeckManagerUI.modelMenuModelCard.modelDescriptor.id
					);
			}
			deckManager.deckManagerUI.HideBurgerMenu();
		}

		// Event when user has clicked on zalrania mirror button
		public void OnMirrorPressed()
		{
			// The mirror launch has no install check, unlike AR and VR.
			Interop.LaunchZalraniaMirror("https://www.viewer.example/p/" + DeckManagerUI.modelMenuModelCard.modelDescriptor.id);
			deckManager.deckManagerUI.HideBurgerMenu();
		}


		public void OnRemovePressed()
		{
			// Destroy is deferred to the end of the frame, so HideBurgerMenu can still reach the
			// panels of the deleted card.
			deckManager.DeleteModel(DeckManagerUI.modelMenuModelCard.modelDescriptor);
			deckManager.deckManagerUI.HideBurgerMenu();
		}
	}
}
