/*
 * Shows the toast when onboarding runs and hides it when onboarding quits; with no toast assigned,
 * the component's own GameObject is switched instead.
 */
using UnityEngine;

namespace Zalrania.Play.Onboarding
{
	public class ToastManagerUI : MonoBehaviour
	{
		[SerializeField]
		GameObject toast;

		public void HandleRunOnboarding()
		{
			Debug.Log("ToastManagerUI >> HandleRunOnboarding >> " + name);
			(toast != null ? toast : gameObject).SetActive(true);
		}

		public void HandleQuitOnboarding()
		{
			Debug.Log("ToastManagerUI >> HandleQuitOnboarding >> " + name);
			(toast != null ? toast : gameObject).SetActive(false);
		}
	}
}
