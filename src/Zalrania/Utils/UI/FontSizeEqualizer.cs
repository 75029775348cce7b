/*
 * Gives every listed Text the same font size. Unity's best fit sizes each one, then the smallest
 * fitted size is applied to all with best fit turned off. Update recomputes whenever the list
 * length or screen orientation changes, and Reset switches best fit back on so new sizes can be
 * measured.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalrania.Utils.UI
{
    public class FontSizeEqualizer : MonoBehaviour
    {
        public List<Text> texts = new List<Text>();
        public float ed_delayBeforeCalculation;
        private bool equilize;
        private float count;
        private bool firstTime = true;
        private ScreenOrientation currentOrientation;

        void Start()
        {
            currentOrientation = Screen.orientation;
        }

        void Update()
        {
            // count holds the list length from the last pass, so adding or removing texts triggers
            // a new pass.
            if (texts.Count != count)
            {
                equilize = false;
            }
            
            if (!equilize)
            {
                // The first time, a coroutine calls Reset after ed_delayBeforeCalculation seconds.
                // ComputeFontSize already runs from the next frame, and that later Reset makes it
                // measure again.
                if (firstTime)
                {
                    firstTime = false;
                    StartCoroutine(ComputeFontSizeWithDelay());
                }
                else
                {
                    ComputeFontSize();
                }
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

        void ComputeFontSize()
        {
            // Starting ceiling; fitted sizes of 24, 18 and 30, for example, leave 18 for every
            // text.
            int fontSize = 2000;

            foreach (Text text in texts)
            {
                if (text != null)
                {
                    // A value of 0 stops the pass without changing any size, with equilize set, so
                    // Update retries only if count still differs from the list length.
                    if (text.cachedTextGenerator.fontSizeUsedForBestFit != 0)
                    {
                        if (text.cachedTextGenerator.fontSizeUsedForBestFit < fontSize)
                        {
                            fontSize = text.cachedTextGenerator.fontSizeUsedForBestFit;
                        }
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

            foreach (Text text in texts)
            {
                if (text != null)
                {
                    // Best fit is switched off so the shared size sticks instead of being
                    // refitted.
                    text.resizeTextForBestFit = false;
                    text.fontSize = fontSize;
                }
            }
        }

        /// <summary>
        /// Switches best fit back on and clears the flags, so the next Update measures and
        /// equalizes again.
        /// </summary>
        void Reset()
        {
            foreach (Text text in texts)
            {
                if (text != null)
                {
                    text.resizeTextForBestFit = true;
                }
            }
            equilize = false;
            count = 0;
        }
    }
}
