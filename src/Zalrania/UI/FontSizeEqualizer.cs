/*
 * Gives every listed Text the same font size, the smallest one Unity's best fit chose among them,
 * and then turns best fit off. Update reruns the calculation when the list's length differs from
 * the count stored at the last success. It also reruns after a screen orientation change, where
 * Reset turns best fit back on. The first Update only starts a coroutine that waits
 * ed_delayBeforeCalculation seconds before calling Reset, and later frames already try
 * ComputeFontSize in the meantime.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Zalrania.UI
{
    public class FontSizeEqualizer : MonoBehaviour
    {
        public float ed_delayBeforeCalculation;
        public List<Text> texts = new List<Text>();

        private bool equilize = false;
        private float count = 0;
        private ScreenOrientation currentOrientation;

        private bool firstTime = true;

        // Use this for initialization
        void Start()
        {
            currentOrientation = Screen.orientation;

        }

        // Update is called once per frame
        void Update()
        {
            if (texts.Count != count)
                equilize = false;
            if (!equilize)
            {
                if (firstTime)
                {
                    firstTime = false;
                    StartCoroutine(ComputeFontSizeWithDelay());
                }
                else
                    ComputeFontSize();
            }
            if (currentOrientation != Screen.orientation)
            {
                currentOrientation = Screen.orientation;
                Reset();
            }
        }

        IEnumerator ComputeFontSizeWithDelay()
        {
            yield return new WaitForSeconds(ed_delayBeforeCalculation);
            Reset();
        }

        // Applying the smallest best-fit font size to all the labels
        void ComputeFontSize()
        {
            // A starting value above any expected best-fit size; if there are no non-null texts,
            // no label receives it.
            int minfontsize = 2000;
            foreach (Text t in texts)
            {
                if (t != null)
                {
                    // A zero here means best fit has not produced a size for that label, and the
                    // pass stops before any label is changed. Otherwise the minimum wins: sizes
                    // 24, 18 and 30 give all three labels 18.
                    if (t.cachedTextGenerator.fontSizeUsedForBestFit != 0)
                    {
                        // We are searching through all the label, we keep in memory the minimal font size
                        if (t.cachedTextGenerator.fontSizeUsedForBestFit < minfontsize)
                            minfontsize = t.cachedTextGenerator.fontSizeUsedForBestFit;
                        equilize = true;
                        count = texts.Count;
                    }
                    else
                    {
                        equilize = true;
                        return;
                    }
                }
            }
            foreach (Text t in texts)
            {
                if (t != null)
                {
                    t.resizeTextForBestFit = false;
                    t.fontSize = minfontsize;
                }
            }
        }

        // Reset the label
        void Reset()
        {
            // Clearing count and equilize makes the next Update recompute. Unity's editor also
            // calls a method named Reset when the component is added or reset.
            foreach (Text t in texts)
            {
                if (t != null)
                    t.resizeTextForBestFit = true;
            }
            equilize = false;
            count = 0;
        }

    }
}
