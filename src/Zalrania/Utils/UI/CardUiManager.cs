/*
 * Shows one panel of the panels array at a time, stepped by previous and next buttons that hide
 * themselves at the first and last panel. Each enable resets to the first panel, and the array
 * must hold at least one entry.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalrania.Utils.UI
{
    public class CardUiManager : MonoBehaviour
    {
        [SerializeField]
        GameObject[] panels;

        [SerializeField]
        Button prevButton;
        [SerializeField]
        Button nextButton;

        /// <summary>
        /// Survives disable and enable, which is why OnEnable first hides the panel it points at.
        /// </summary>
        int currentIndex = 0;

        void OnEnable()
        {
            // With a single panel, both buttons stay hidden.
            if (panels.Length == 1)
            {
                nextButton.gameObject.SetActive(false);
            }
            else
            {
                nextButton.gameObject.SetActive(true);
            }
            prevButton.gameObject.SetActive(false);

            panels[currentIndex].SetActive(false);
            currentIndex = 0;
            panels[0].SetActive(true);
        }

        // Use this for initialization
        void Start()
        {
            prevButton.onClick.AddListener(Previous);
            nextButton.onClick.AddListener(Next);
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Relies on the previous button being hidden at index 0 to never go below 0. With 3
        /// panels, for example, Previous from index 2 shows the next button again and moves to 1.
        /// </summary>
        void Previous()
        {
            if (currentIndex == panels.Length - 1)
            {
                nextButton.gameObject.SetActive(true);
            }
            panels[currentIndex].SetActive(false);
            currentIndex--;
            panels[currentIndex].SetActive(true);
            if (currentIndex == 0)
            {
                prevButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Mirrors Previous: stepping from index 0 reveals the previous button, and reaching the
        /// last index hides next.
        /// </summary>
        void Next()
        {
            if (currentIndex == 0)
            {
                prevButton.gameObject.SetActive(true);
            }
            panels[currentIndex].SetActive(false);
            currentIndex++;
            panels[currentIndex].SetActive(true);
            if (currentIndex == panels.Length - 1)
            {
                nextButton.gameObject.SetActive(false);
            }
        }
    }
}
