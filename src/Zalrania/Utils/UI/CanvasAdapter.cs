/*
 * Each frame, picks the CanvasScaler reference resolution from the screen orientation and a tablet
 * flag read once at Start. The scaler follows height in landscape and width in portrait, and a log
 * line appears only when the resolution changes.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalrania.App;

namespace Zalrania.Utils.UI
{
    public class CanvasAdapter : MonoBehaviour
    {
        private CanvasScaler canvasScaler;
        private bool isTablet;

        /// <summary>
        /// Reference sizes in canvas units; each landscape value is its portrait one with width and
        /// height swapped.
        /// </summary>
        private Vector2 smartphonePortrait = new Vector2(375, 667);
        private Vector2 smartphoneLandscape = new Vector2(667, 375);
        private Vector2 tabletPortrait = new Vector2(768, 1024);
        private Vector2 tabletLandscape = new Vector2(1024, 768);

        void Start()
        {
            canvasScaler = GetComponent<CanvasScaler>();
            isTablet = DeviceInfo.IsTablet();
        }

        void Update()
        {
            // Kept so the log below fires only on a real change.
            Vector2 lastResolution = canvasScaler.referenceResolution;

            // Landscape
            if (Screen.orientation == ScreenOrientation.Landscape || Screen.orientation == ScreenOrientation.LandscapeRight || Screen.orientation == ScreenOrientation.LandscapeLeft)
            {
                if (isTablet)
                {
                    canvasScaler.referenceResolution = tabletLandscape;
                }
                else
                {
                    canvasScaler.referenceResolution = smartphoneLandscape;
                }
                // A match of 1 scales by screen height, so a phone in landscape with a
                // 750-pixel-high screen gets 750 / 375 = 2.
                canvasScaler.matchWidthOrHeight = 1f;
            }
            // Portrait
            else
            {
                // Any orientation other than the three landscape values, such as
                // PortraitUpsideDown, takes this branch.
                if (isTablet)
                {
                    canvasScaler.referenceResolution = tabletPortrait;
                }
                else
                {
                    canvasScaler.referenceResolution = smartphonePortrait;
                }
                // A match of 0 scales by width, so a 750-pixel-wide phone screen in portrait gets
                // 750 / 375 = 2.
                canvasScaler.matchWidthOrHeight = 0f;
            }


            if (canvasScaler.referenceResolution != lastResolution)
            {
                Debug.Log("CanvasScaler >> New resolution to " + canvasScaler.referenceResolution);
            }
        }
    }
}
