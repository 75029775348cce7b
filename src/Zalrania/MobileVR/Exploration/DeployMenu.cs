/*
 * Fades a six-button menu in when the user looks down and out when they look up again. While the
 * menu is hidden, Update keeps CanvasPivot turned to the camera's yaw, 7 units ahead horizontally
 * and 10 units below the camera. Looking within 45 degrees of straight down makes each frame call
 * DoTransition(true). Once the menu is deployed, turning 50 degrees or more away calls
 * DoTransition(false), and the gap between the two angles stops it flickering at one angle.
 * DoTransition advances a single shared lerpTimer that ButtonTransition applies to every button,
 * and on completion it flips isDeployed and StereoscopyManager.isActive.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalrania.MobileVR.Exploration
{
    public class DeployMenu : MonoBehaviour
    {
        #region New Components Variables

        /// <summary>
        /// ButtonTransition sets isDeploying, and it is cleared only when a transition completes.
        /// So a fade that has started runs to its end even if the gaze moves back.
        /// </summary>
        bool isDeployed = false;
        bool isDeploying = false;

        public GameObject panelBackground;
        
        public Image deckBackgroundImage;
        public Image tourBackgroundImage;
        public Image walkBackgroundImage;
        public Image freeBackgroundImage;
        public Image resetBackgroundImage;
        public Image helpBackgroundImage;

        public Text deckText;
        public Text tourText;
        public Text walkText;
        public Text freeText;
        public Text resetText;
        public Text helpText;

        public Image deckIconImage;
        public Image tourIconImage;
        public Image walkIconImage;
        public Image freeIconImage;
        public Image resetIconImage;
        public Image helpIconImage;

        private float lerpTimer = 0f;
        #endregion


        public Transform CanvasPivot;

        #region Unity Methods

        /// <summary>
        /// Hides every assigned background, icon and label by giving it alpha 0; any of these slots
        /// may be left unassigned.
        /// </summary>
        void Start()
        {
            // background 
            Color bgTransparentVisibleColor = new Color(1, 1, 1, 0);

            // icon 
            Color iconTransparentVisibleColor = new Color(1, 1, 1, 0);

            // text 
            Color textTransparentVisibleColor = new Color(0.345f, 0.388f, 0.427f, 0);

            if (deckBackgroundImage != null)
                deckBackgroundImage.color = bgTransparentVisibleColor;
            if (deckIconImage != null)
                deckIconImage.color = iconTransparentVisibleColor;
            if (deckText != null)
                deckText.color = textTransparentVisibleColor;

            if (tourBackgroundImage != null)
                tourBackgroundImage.color = bgTransparentVisibleColor;
            if (tourIconImage != null)
                tourIconImage.color = iconTransparentVisibleColor;
            if (tourText != null)
                tourText.color = textTransparentVisibleColor;

            if (walkBackgroundImage != null)
                walkBackgroundImage.color = bgTransparentVisibleColor;
            if (walkIconImage != null)
                walkIconImage.color = iconTransparentVisibleColor;
            if (walkText != null)
                walkText.color = textTransparentVisibleColor;

            if (freeBackgroundImage != null)
                freeBackgroundImage.color = bgTransparentVisibleColor;
            if (freeIconImage != null)
                freeIconImage.color = iconTransparentVisibleColor;
            if (freeText != null)
                freeText.color = textTransparentVisibleColor;

            if (resetBackgroundImage != null)
                resetBackgroundImage.color = bgTransparentVisibleColor;
            if (resetIconImage != null)
                resetIconImage.color = iconTransparentVisibleColor;
            if (resetText != null)
                resetText.color = textTransparentVisibleColor;

            if (helpBackgroundImage != null)
                helpBackgroundImage.color = bgTransparentVisibleColor;
            if (helpIconImage != null)
                helpIconImage.color = iconTransparentVisibleColor;
            if (helpText != null)
                helpText.color = textTransparentVisibleColor;
        }

        void Update()
        {
            if (!isDeployed)
            {
                if (!isDeploying && Vector3.Angle(Vector3.down, Camera.main.transform.forward) > 45)
                {
                    CanvasPivot.localRotation = Quaternion.Euler(new Vector3(0f, Camera.main.transform.eulerAngles.y, 0f));

                    // Projecting forward onto the horizontal plane keeps the menu 7 units ahead
                    // however far the camera pitches.
                    CanvasPivot.position = Camera.main.transform.position + Vector3.Normalize(Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up)) * 7.0f - Vector3.up * 10.0f;
                }
                else
                {
                    DoTransition(true);
                }
            }
            else
            {
                // The threshold here is 50 degrees, against 45 while hidden. At 47 degrees, for
                // example, a hidden menu stays hidden and a shown menu stays shown.
                if (!isDeploying && Vector3.Angle(Vector3.down, Camera.main.transform.forward) < 50)
                {
                    return;
                }
                DoTransition(false);
            }
        }
        #endregion

        /// <summary>
        /// Sets isDeploying before the null check, so a button with no background image still marks
        /// the transition as running, but its icon and label get no fade. The background's
        /// GameObject needs an InGameButton. Its buttonSelected sets the background's full alpha (1
        /// when selected, 0.5 otherwise) and chooses activeButtonColor or unactiveButtonColor for
        /// the label.
        /// </summary>
        void ButtonTransition(bool positiveLerp, Image backgroundImage, Image iconImage, Text text)
        {
            isDeploying = true;
            if (backgroundImage == null)
                return;
            InGameButton btn = backgroundImage.gameObject.GetComponent<InGameButton>();

            Color lerpFromBgCol;
            Color lerpFromIconCol;
            
            Color lerpFromTextCol;

            Color lerpToBgCol;
            Color lerpToIconCol;
            Color lerpToTextCol;

            // Fading in goes from alpha 0 to the target alpha; fading out uses the same colors in
            // reverse.
            if (positiveLerp)
            {
                lerpFromBgCol = new Color(1, 1, 1, 0);
                lerpToBgCol =  new Color(1, 1, 1, (backgroundImage.GetComponent<InGameButton>().buttonSelected) ? 1 : .5f);

                lerpFromIconCol = new Color(1, 1, 1, 0);
                lerpToIconCol = new Color(1, 1, 1, 1);

                lerpFromTextCol = new Color(0, 0, 0, 0);
                lerpToTextCol = new Color(1, 1, 1, 1);

                // These replace the label colors set just above, so the label keeps the button's
                // own RGB and only its alpha moves between 0 and 1.
                if (btn.buttonSelected)
                {
                    lerpFromTextCol = new Color(btn.activeButtonColor.r, btn.activeButtonColor.g, btn.activeButtonColor.b, 0);
                    lerpToTextCol = new Color(btn.activeButtonColor.r, btn.activeButtonColor.g, btn.activeButtonColor.b, 1);
                }
                else
                {
                    lerpFromTextCol = new Color(btn.unactiveButtonColor.r, btn.unactiveButtonColor.g, btn.unactiveButtonColor.b, 0);
                    lerpToTextCol = new Color(btn.unactiveButtonColor.r, btn.unactiveButtonColor.g, btn.unactiveButtonColor.b, 1);
                }
            }
            else
            {
                lerpFromBgCol = new Color(1, 1, 1, (backgroundImage.GetComponent<InGameButton>().buttonSelected) ? 1 : .5f);
                lerpToBgCol =  new Color(1, 1, 1, 0);

                lerpFromIconCol = new Color(1, 1, 1, 1);
                lerpToIconCol = new Color(1, 1, 1, 0);

                lerpFromTextCol = new Color(1, 1, 1, 1);
                lerpToTextCol = new Color(0, 0, 0, 0);

                if (btn.buttonSelected)
                {
                    lerpFromTextCol = new Color(btn.activeButtonColor.r, btn.activeButtonColor.g, btn.activeButtonColor.b, 1);
                    lerpToTextCol = new Color(btn.activeButtonColor.r, btn.activeButtonColor.g, btn.activeButtonColor.b, 0);
                }
                else
                {
                    lerpFromTextCol = new Color(btn.unactiveButtonColor.r, btn.unactiveButtonColor.g, btn.unactiveButtonColor.b,1);
                    lerpToTextCol = new Color(btn.unactiveButtonColor.r, btn.unactiveButtonColor.g, btn.unactiveButtonColor.b, 0);
                }
            }

            // Color.Lerp clamps its factor to 0..1, so a lerpTimer that overshoots 1 on the last
            // frame still gives the exact end colors.
            if (backgroundImage != null)
                backgroundImage.color = Color.Lerp(lerpFromBgCol, lerpToBgCol, lerpTimer);
            if (iconImage != null)
                iconImage.color = Color.Lerp(lerpFromIconCol, lerpToIconCol, lerpTimer);
            if (text != null)
                text.color = Color.Lerp(lerpFromTextCol, lerpToTextCol, lerpTimer);
        }

        void DoTransition(bool deploy)
        {
            // At 2.5 per second a fade lasts 0.4 seconds. At 60 frames per second that is about
            // 0.042 per frame, or 24 frames.
            float increment = 2.5f * Time.deltaTime;
            // The timer advances before the buttons are drawn, so the very first frame already
            // shows a partial fade.
            lerpTimer = lerpTimer + increment;

            ButtonTransition(deploy, deckBackgroundImage, deckIconImage, deckText);
            ButtonTransition(deploy, resetBackgroundImage, resetIconImage, resetText);
            ButtonTransition(deploy, freeBackgroundImage, freeIconImage, freeText);
            ButtonTransition(deploy, walkBackgroundImage, walkIconImage, walkText);
            ButtonTransition(deploy, tourBackgroundImage, tourIconImage, tourText);
            ButtonTransition(deploy, helpBackgroundImage, helpIconImage, helpText);

            // The panel turns on at the first frame of a fade-in but turns off only after a
            // fade-out has finished.
            if(deploy)
                panelBackground.SetActive(true);

            // On the frame the timer passes 1, isDeployed takes the direction just finished.
            // Stereoscopy is inactive exactly while the menu stays shown.
            if (lerpTimer >= 1)
            {
                isDeploying = false;
                lerpTimer = 0f;
                isDeployed = deploy;
                if (!deploy)
                {
                    panelBackground.SetActive(false);
                    StereoscopyManager.isActive = true;
                }
                else
                    StereoscopyManager.isActive = false;
            }
        }
    }
}
