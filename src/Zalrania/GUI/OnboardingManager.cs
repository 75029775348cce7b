/*
 * Shows the onboarding screen and resets its card deck. Ending it hides the screen and raises
 * endOnboardingScreen for listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using Zalrania.Utils.UI;

namespace Zalrania.GUI
{
	public class OnboardingManager : MonoBehaviour
	{
		public class OnboardingEvent : UnityEvent { }

		public CardUiManager onboardingCards;

		public OnboardingEvent endOnboardingScreen = new OnboardingEvent();

		public void StartOnboarding()
		{
			Debug.Log("OnboardingManager >> StartOnboarding");
			gameObject.SetActive(true);
			if (onboardingCards != null)
			{
				// re-enabling the cards brings them back to the first one
				onboardingCards.gameObject.SetActive(false);
				onboardingCards.gameObject.SetActive(true);
			}
		}

		public void OnEndOnboarding()
		{
			Debug.Log("OnboardingManager >> OnEndOnboarding");
			gameObject.SetActive(false);
			endOnboardingScreen.Invoke();
		}
	}
}
