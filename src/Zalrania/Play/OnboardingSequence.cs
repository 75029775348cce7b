/*
 * Keeps one onboarding page active, picked by OnboardingIndex. Pages default to the transform's
 * children, and every index change or re-enable applies the visibility again.
 */
using UnityEngine;

namespace Zalrania.Play
{
	public class OnboardingSequence : MonoBehaviour
	{
		[SerializeField]
		GameObject[] pages;

		int onboardingIndex;

		public int OnboardingIndex
		{
			get { return onboardingIndex; }
			set
			{
				// Negative values become 0, but there is no upper bound: with 3 pages, index 3
				// leaves every page inactive.
				onboardingIndex = Mathf.Max(0, value);
				ShowPage();
			}
		}

		void OnEnable()
		{
			ShowPage();
		}

		public void Next()
		{
			OnboardingIndex = onboardingIndex + 1;
		}

		void ShowPage()
		{
			if (pages == null || pages.Length == 0)
			{
				pages = new GameObject[transform.childCount];
				for (int i = 0; i < pages.Length; i++)
				{
					pages[i] = transform.GetChild(i).gameObject;
				}
			}
			Debug.Log("OnboardingSequence >> ShowPage >> " + name + " " + onboardingIndex);
			for (int i = 0; i < pages.Length; i++)
			{
				pages[i].SetActive(i == onboardingIndex);
			}
		}
	}
}
