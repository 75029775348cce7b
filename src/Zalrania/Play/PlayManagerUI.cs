/*
 * Drives the on-screen and in-headset interface of the play scene. It switches panels between the
 * free, tour and walk modes and the help, share and photo screens, and it passes button presses
 * outward through public UnityEvents that other components subscribe to. Most screen changes begin
 * with ResetUI, which hides nearly every panel and then turns the help and back buttons back on,
 * so each To... method only enables what its screen needs. Many handlers defer their work to a
 * coroutine that waits for the end of the frame, so panels change after the current frame instead
 * of inside the click callback. The state field set by those coroutines decides whether back quits
 * or only goes back, and Update watches the screen orientation so it can finish entering VR once
 * the device is rotated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zalrania.App;
using Zalrania.MobileVR.Exploration;
using Zalrania.Utils.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using InGameButton = Zalrania.MobileVR.Exploration.InGameButton;

namespace Zalrania.Play
{
    public class PlayManagerUI : MonoBehaviour
    {
	    /// <summary>
	    /// Last orientation seen by CheckOrientation. Because it starts at Portrait, a device that
	    /// is already in landscape reports one change on the first Update.
	    /// </summary>
	    private ScreenOrientation previousOrientation = ScreenOrientation.Portrait;
		/// <summary>
		/// Result of the latest CheckOrientation call. It is true only for the call in which the
		/// orientation differed from the stored one.
		/// </summary>
		bool orientationchanged = false;

        /// <summary>
        /// Concrete event type that carries the time-of-day slider value as a float. onTimeChange
        /// uses this type.
        /// </summary>
        public class TimeChangeEvent : UnityEvent<float>
        {
            
        }

        [Header("Misc")]
        [SerializeField] GameObject backButton;
        [SerializeField] GameObject photoStorageError;

        // icons
        [SerializeField] Sprite clayOn;
        [SerializeField] Sprite clayOff;
        [SerializeField] Image clayIcon;
        [SerializeField] Text clayIconText;

        [Header("DropMenu")]
        [SerializeField] GameObject dropMenu;
        [SerializeField] RectTransform dropMenuRect;
        
        [Header("Watermark")]
        [SerializeField] GameObject watermarkLabel;
        
        [Header("Free")]
        [SerializeField] GameObject timeOfDaySlider;
        [SerializeField] GameObject playModeUI;
        [SerializeField] OnboardingSequence spinOnboarding;
        [HideInInspector] public UnityEvent onQuit = new UnityEvent();
        [HideInInspector] public UnityEvent onHelp = new UnityEvent();
        [HideInInspector] public UnityEvent onBack = new UnityEvent();
        [HideInInspector] public UnityEvent onReset = new UnityEvent();
        [HideInInspector] public UnityEvent onClay = new UnityEvent();
        [HideInInspector] public UnityEvent onVR = new UnityEvent();
        [HideInInspector] public UnityEvent onMirror = new UnityEvent();
        
        [Header("Tour")]
        [SerializeField] GameObject tourModeUI;
        [SerializeField] OnboardingSequence tourOnboarding;
        [HideInInspector] public UnityEvent onTour = new UnityEvent();
        [HideInInspector] public UnityEvent onFree = new UnityEvent();
        
        [Header("Walk")]
        [SerializeField] GameObject walkModeUI;
        public DraggableCharacterUI draggableCharacterUI;
        [SerializeField] OnboardingSequence walkDropOnboarding;
        [SerializeField] OnboardingSequence walkOnboarding;
        [SerializeField] Sprite walkOn;
        [SerializeField] Sprite walkOff;
        [SerializeField] Image walkIcon;
        [SerializeField] Text walkIconText;
        
        [SerializeField] Color normalTextColor;
        [SerializeField] Color highlightTextColor;

        [HideInInspector] public UnityEvent onWalk = new UnityEvent();
        [HideInInspector] public UnityEvent onVRWalk = new UnityEvent();
        [HideInInspector] public UnityEvent onDragCharacter = new UnityEvent();
        [HideInInspector] public UnityEvent onDropCharacter = new UnityEvent();

        [Header("Help")]
        [SerializeField] GameObject helpButton;
        [SerializeField] GameObject helpPanelFree;
        [SerializeField] GameObject helpPanelTour;
        [SerializeField] GameObject helpPanelWalk;
        [SerializeField] GameObject vrFlipPanel;

        [Header("Share")]
        [SerializeField] GameObject sharePanel;
        [SerializeField] Text modelName;
        [HideInInspector] public UnityEvent onShareModel = new UnityEvent();

        [Header("Photos")]
        [SerializeField] GameObject photoPanel;
        [SerializeField] GameObject zalraniaLogo;
        [SerializeField] GameObject photoVisualContainer;
        [SerializeField] Image flashOverlay;
        [SerializeField] GameObject saveLabelContainer;
        [SerializeField] SnapshotVisualManager photoVisual;

        [HideInInspector] public UnityEvent onTakePhoto = new UnityEvent();
        [HideInInspector] public UnityEvent onDiscardPhoto = new UnityEvent();
        [HideInInspector] public UnityEvent onSharePhoto = new UnityEvent();
        [HideInInspector] public UnityEvent onPhotoSaved = new UnityEvent();
        /// <summary>
        /// Length of the camera flash fade in seconds. FlashCoroutine divides the elapsed time by
        /// it to get a progress value from 0 to 1.
        /// </summary>
        const float FLASH_DURATION = 1f;
        /// <summary>
        /// Time.time when Flash started. FlashCoroutine reads it on every step, so a new Flash call
        /// also moves the start of a fade that is already running.
        /// </summary>
        float flashTimerStart;
        float flashTimer;

        /// <summary>
        /// The save and share handlers raise onPhotoSaved only while this is false.
        /// OnPhotoBackCoroutine shows the saved label when it is true and then clears it.
        /// </summary>
        [HideInInspector] public bool currentPhotoSaved;

        [SerializeField] GameObject photoDeniedPanel;

		//slider sun
		[Header("Sun")]
		public Slider timeOfDayValueSlider;

		/// <summary>
		/// Raised by OnTimeChanged with the slider's current value.
		/// </summary>
		[HideInInspector] public TimeChangeEvent onTimeChange = new TimeChangeEvent();

		[Header("VRUI")]

        public CameraRaycastManager VrButtonManager;
        public GameObject walkAlert;
        public GameObject vrOnboarding;
        public GameObject tourCanvas;
        public GameObject vrHelp;
        public GameObject vrHelpTour;
        public GameObject reticle;
        public InGameButton freeButton;
        public InGameButton walkButton;
        public InGameButton tourButton;
        public InGameButton clayVrButton;
        public InGameButton helpVrButton;
        /// <summary>
        /// Mode button currently highlighted in VR. Each ToggleVr mode method unhighlights it
        /// before replacing it, unless it is the same button type.
        /// </summary>
        public InGameButton currentActivatedButton;
        public GameObject vrHelpTourIOS;
        public GameObject vrHelpTourAND;
        public GameObject vrHelpWalkIOS;
        public GameObject vrHelpWalkAND;
        public GameObject vrHelpSpinIOS;
        public GameObject vrHelpSpinAND;
        public GameObject helpPivotIOS;
        public GameObject helpPivotAND;
        /// <summary>
        /// Set and cleared by ToggleVrHelp. ResetUI and the help-back coroutine also clear it.
        /// </summary>
        [HideInInspector] public bool vrHelpOpened;

        /// <summary>
        /// Caps the spin onboarding index at 4 each time the component is enabled. A stored 6, for
        /// example, resumes at 4, and smaller values are left alone.
        /// </summary>
        void OnEnable()
        {
            if (spinOnboarding.OnboardingIndex > 4)
            {
                spinOnboarding.OnboardingIndex = 4;
            }
        }

        void Start()
        {
            // Routes VR raycast selections to the same handlers that the on-screen buttons call,
            // so selecting Free, Tour, Walk, Reset, Help or Clay in VR behaves like a tap.
            VrButtonManager.onVrFree.AddListener(OnFreeButton);
            VrButtonManager.onVrTour.AddListener(OnTourButton);
            VrButtonManager.onVrWalk.AddListener(OnVrWalkButton);
            VrButtonManager.onVrReset.AddListener(OnResetButton);
            VrButtonManager.onVrHelp.AddListener(OnHelpButton);
            VrButtonManager.onVrClay.AddListener(OnClayButton);
            
        }

        void Update()
        {
            // When the mouse or a touch is released, the drop menu closes if the release lies
            // outside it.
            if (Input.GetMouseButtonUp(0))
            {
                var corners = new Vector3[4];
                if (dropMenuRect.gameObject.activeInHierarchy)
                {
                    dropMenuRect.GetWorldCorners(corners);
                    // GetWorldCorners fills the corners in the order bottom-left, top-left,
                    // top-right, bottom-right. The rect starts at bottom-left, its width is
                    // top-right minus top-left and its height is top-left minus bottom-left. For
                    // example, corners at (100,200) and (400,500) give a 300 by 300 rect.
                    // Comparing it with Input.mousePosition, which is in screen pixels, assumes
                    // that world corners equal pixels, as on a screen-space overlay canvas.
                    var rect = new Rect(corners[0].x, corners[0].y, corners[2].x - corners[1].x, corners[1].y - corners[0].y);
                    if (!rect.Contains(Input.mousePosition))
                    {
                        HideBurgerMenu();
                    }
                }
            }
            // A showing flip panel means VR entry is still pending. So on the first frame after a
            // rotation, OnVRButton is called again: in non-portrait it enters VR, and in portrait
            // it keeps the panel up.
            if(CheckOrientation())
            {
                if (vrFlipPanel.activeInHierarchy)
                {
                    OnVRButton();
                }
            }
        }

        /* VR UI */

        public void ResetUI()
        {
            // Hides every mode, onboarding, help, share and flip panel and clears the menu and
            // help flags, then ends with the help and back buttons visible. The photo panel, logo,
            // reticle, walk alert, denied panel and VR button manager are left as they are.
            playModeUI.SetActive(false);
            spinOnboarding.gameObject.SetActive(false);
            
            dropMenu.SetActive(false);
            menuOpened = false;

            //slider sun
            timeOfDaySlider.SetActive(false);

            vrOnboarding.SetActive(false);
            vrHelp.SetActive(false);
            vrHelpTour.SetActive(false);
            vrHelpOpened = false;

            // Unselects the VR help button through its fields instead of ActivateButton, restoring
            // its saved colour and its inactive sprite.
            helpVrButton.buttonSelected = false;
            helpVrButton.background.color = helpVrButton.previousImageColor;
            helpVrButton.background.sprite = helpVrButton.unactiveButtonSprite;

            tourModeUI.SetActive(false);
            tourOnboarding.gameObject.SetActive(false);
            tourCanvas.SetActive(false);
            // Opening help sets allowToast to false; every reset allows toasts again.
            ToastMenuManager.allowToast = true;

            photoStorageError.SetActive(false);

            vrHelpTourIOS.SetActive(false);
            vrHelpTourAND.SetActive(false);
            vrHelpWalkIOS.SetActive(false);
            vrHelpWalkAND.SetActive(false);
            vrHelpSpinIOS.SetActive(false);
            vrHelpSpinAND.SetActive(false);

            walkModeUI.SetActive(false);
            walkDropOnboarding.gameObject.SetActive(false);
            walkOnboarding.gameObject.SetActive(false);

            sharePanel.SetActive(false);
            helpPanelFree.SetActive(false);
            helpPanelTour.SetActive(false);
            helpPanelWalk.SetActive(false);
            vrFlipPanel.SetActive(false);

            helpButton.SetActive(true);
            backButton.SetActive(true);
        }

        bool CheckOrientation()
        {
            // Returns true exactly once per orientation change. It stores the new orientation when
            // it differs, so later frames with the same orientation return false.
            if (Screen.orientation != previousOrientation)
            {
                orientationchanged = true;
                previousOrientation = Screen.orientation;
                return orientationchanged;
            }
            orientationchanged = false;
            return orientationchanged;
        }

        /* General */
        public void HandleQuit()
        {
            ResetUI();
        }
        
        /*Interactions */

        public void ManageWatermarkVisibility(bool isProVersion)
        {
            watermarkLabel.SetActive(false);
        }
        
        public void SetModelName(string Name)
        {
            modelName.text = Name;
        }

        /**** Interactions ****/

        public void SetVrUi()
        {
            // Resets the flat UI, shows the VR button manager and highlights Free as the VR mode.
            // OnVRButton calls this before raising onVR.
            ResetUI();
	        VrButtonManager.gameObject.SetActive(true);
	        ToggleVrFree();
        }

        public void ToPlayScreen()
        {
            // The coroutine runs at the end of the frame, but the VR button manager is hidden at
            // once, before the panels change.
            StartCoroutine(ToPlayScreenCoroutine());
            VrButtonManager.gameObject.SetActive(false);
        }

        IEnumerator ToPlayScreenCoroutine()
        {
            // Waits for the end of the current frame, so the panel swap happens outside the click
            // handler that started it.
            yield return new WaitForEndOfFrame();
            ResetUI();
			timeOfDaySlider.SetActive(true);
            playModeUI.SetActive(true);
            // Spin onboarding only appears in magic-window mode.
            if (VRManager.isMagicWindowEnabled)
            {
                spinOnboarding.gameObject.SetActive(true);
            }

            // FREE makes the back button raise onQuit instead of onBack.
            state = PlayUiState.FREE;
        }

        public void ToTourScreen()
        {
            StartCoroutine(ToTourScreenCoroutine());
            // The VR button manager is hidden only in magic-window mode. Otherwise it stays up for
            // the VR tour.
            if (VRManager.isMagicWindowEnabled)
                VrButtonManager.gameObject.SetActive(false);
        }

        IEnumerator ToTourScreenCoroutine()
        {
            yield return new WaitForEndOfFrame();
            ResetUI();
			timeOfDaySlider.SetActive(true);
            // Magic-window mode shows the touch tour UI and its onboarding. Otherwise the VR tour
            // button is highlighted and the tour canvas is shown.
            if (VRManager.isMagicWindowEnabled)
            {
                tourModeUI.SetActive(true);
                tourOnboarding.gameObject.SetActive(true);
            }
            else
            {
	            Debug.Log("Vr tour ui");
                ToggleVrTour();
            }

            state = PlayUiState.TOUR;
        }

        public void ToWalkScreen()
        {
            StartCoroutine(ToWalkScreenCoroutine());
        }

        IEnumerator ToWalkScreenCoroutine()
        {
            yield return new WaitForEndOfFrame();
            ResetUI();
            // Walk mode hides the help button that ResetUI has just turned on, so this line must
            // come after ResetUI.
            helpButton.SetActive(false);
			timeOfDaySlider.SetActive(true);
            walkModeUI.SetActive(true);
            // Walk always starts in the drop-from-afar stage.
            ToWalkDropFromAfar();
           
            state = PlayUiState.WALK;
        }
        
        public void ToWalkDropFromAfar()
        {
            // Both walk stage methods change onboarding only in magic-window mode; in VR they do
            // nothing.
            if(VRManager.isMagicWindowEnabled)
            {
                walkDropOnboarding.gameObject.SetActive(true);
                walkOnboarding.gameObject.SetActive(false);
            }
        }

        public void ToWalkFirstPerson()
        {
            if(VRManager.isMagicWindowEnabled)
            {
                // Entering first person only hides the drop onboarding. walkOnboarding keeps
                // whatever state it already had.
                walkDropOnboarding.gameObject.SetActive(false);
            }
        }

        bool menuOpened;
        /// <summary>
        /// Holds FREE, the first enum value, until a To...Screen coroutine sets it. OnBackButton
        /// reads it.
        /// </summary>
        PlayUiState state;

        enum PlayUiState
        {
            FREE,
            TOUR,
            WALK
        }

        public void OnBackButton()
        {
            // In free mode, back leaves through onQuit. In tour or walk mode it raises onBack.
            if (state == PlayUiState.FREE)
            {
                onQuit.Invoke();
            }
            else
            {
                onBack.Invoke();
            }
        }

        /// <summary>
        /// Update calls this when a release lands outside the drop menu. The hide itself happens at
        /// the end of the frame.
        /// </summary>
        public void HideBurgerMenu()
        {
            StartCoroutine(OnHideBurgerCoroutine());
        }

        IEnumerator OnHideBurgerCoroutine()
        {
            yield return new WaitForEndOfFrame();
            dropMenu.SetActive(false);
            // Hiding the menu also brings the help button back.
            helpButton.SetActive(true);
            menuOpened = false;
        }

        public void OnHelpButton()
        {
            StartCoroutine(OnHelpButtonCoroutine());
        }

        IEnumerator OnHelpButtonCoroutine()
        {
            yield return new WaitForEndOfFrame();
            // Runs the burger-hide coroutine inline. It waits for one more frame end and turns the
            // help button on, so the help button must be hidden after it returns or it would stay
            // visible.
            yield return OnHideBurgerCoroutine();
            helpButton.SetActive(false);
            backButton.SetActive(false);
            // Blocks toasts while help is shown. The help-back coroutine and ResetUI allow them
            // again.
            ToastMenuManager.allowToast = false;
            onHelp.Invoke();
            Analyser.TrackHelpBtnPushed();

        }
        #region HELP menu manager

        public void HelpSpin()
        {
            helpPanelFree.SetActive(true);
        }

        public void HelpTour()
        {
            helpPanelTour.SetActive(true);
        }

        public void HelpWalk()
        {
            helpPanelWalk.SetActive(true);
        }

        public void UpdateUiPosition()
        {
            // Turns the VR button panel to the camera's yaw only, so it stays upright whatever the
            // head pitch or roll.
            VrButtonManager.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, Camera.main.transform.eulerAngles.y, 0));
            // Places the panel 7 units ahead of the camera, along its forward vector flattened
            // onto the ground plane, and 10 units below. A camera at (0,1,0) facing (0,0,1) puts
            // it at (0,-9,7). When the camera looks straight up or down, the flattened vector is
            // zero, Vector3.Normalize returns zero, and the panel sits 10 units directly below.
            VrButtonManager.gameObject.transform.position = UnityEngine.Camera.main.transform.position + Vector3.Normalize(Vector3.ProjectOnPlane(UnityEngine.Camera.main.transform.forward, Vector3.up)) * 7.0f - Vector3.up * 10;
        }

        public void VrHelp()
        {
            // Opens the general VR help only when neither help panel is open. If either one is
            // open, both close, so a second call closes whatever the first one opened.
            if (!vrHelp.activeInHierarchy && !vrHelpTour.activeInHierarchy)
            {
                vrHelp.SetActive(true);
            }
            else
            {
                vrHelp.SetActive(false);
                vrHelpTour.SetActive(false);
            }
        }

        public void VrHelpTour()
        {
            // Same toggle as VrHelp, except that the tour canvas is hidden while tour help shows
            // and restored when the help panels close.
            if (!vrHelp.activeInHierarchy && !vrHelpTour.activeInHierarchy)
            {
                vrHelpTour.SetActive(true);
                tourCanvas.SetActive(false);
            }
            else
            {
                vrHelp.SetActive(false);
                vrHelpTour.SetActive(false);
                tourCanvas.SetActive(true);
            }
        }

        public void VrPadHelpTour()
        {
            // Pad toggle for tour help. When opening, it turns the shared pivot to the camera's
            // yaw so the panel appears in front of the viewer, and it hides the tour canvas until
            // the panel closes.
            if (!vrHelpTourAND.activeInHierarchy)
            {
                vrHelpTourAND.SetActive(true);
                helpPivotAND.transform.localRotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);
                tourCanvas.SetActive(false);              

            }
            else
            {
                vrHelpTourAND.SetActive(false);
                tourCanvas.SetActive(true);
            }
        }

        public void VrPadHelpSpin()
        {
            // Same pivot alignment as the pad tour help, without touching the tour canvas.
            if (!vrHelpSpinAND.activeInHierarchy)
            {
                vrHelpSpinAND.SetActive(true);
                helpPivotAND.transform.localRotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);
            }
            else
            {
                vrHelpSpinAND.SetActive(false);
            }
        }

        public void VrPadHelpWalk()
        {
            if (!vrHelpWalkAND.activeInHierarchy)
            {
                vrHelpWalkAND.SetActive(true);
                helpPivotAND.transform.localRotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);
            }
            else
            {
                vrHelpWalkAND.SetActive(false);
            }
        }

        public void OnHelpBackButton()
        {
            Debug.Log("Help Back");
            // The panels close at the end of the frame, in OnHelpBackButtonCoroutine.
            StartCoroutine(OnHelpBackButtonCoroutine());
        }

        public void VrWalkAlert()
        {
            walkAlert.SetActive(true);
        }

        IEnumerator OnHelpBackButtonCoroutine()
        {
            // Undoes OnHelpButtonCoroutine. It restores the help and back buttons, closes the flat
            // and VR help panels and the flip panel, clears vrHelpOpened and allows toasts again.
            // The pad help panels keep their state.
            yield return new WaitForEndOfFrame();
            helpButton.SetActive(true);
            backButton.SetActive(true);
            helpPanelFree.SetActive(false);
            helpPanelTour.SetActive(false);
            helpPanelWalk.SetActive(false);
            vrFlipPanel.SetActive(false);
            vrHelp.SetActive(false);
            vrHelpTour.SetActive(false);
            vrHelpOpened = false;
            ToastMenuManager.allowToast = true;
        }
        #endregion
        #region Share menu manager

        public void OnShareButton()
        {
            StartCoroutine(OnShareBtnCoroutine());
        }

        public void OnNativeShareBtn()
        {
            // Raises onShareModel directly, without opening the share panel and without analytics.
            onShareModel.Invoke();
        }

        IEnumerator OnShareBtnCoroutine()
        {
            yield return new WaitForEndOfFrame();
            // As with help, the burger hide turns the help button on, so the hides below must come
            // after it.
            yield return OnHideBurgerCoroutine();
            helpButton.SetActive(false);
            backButton.SetActive(false);
            sharePanel.SetActive(true);
            // Waits for another frame end so the share panel is showing before onShareModel
            // listeners run.
            yield return new WaitForEndOfFrame();
            onShareModel.Invoke();
            Analyser.TrackShareBtnPushed();
        }

        public void OnShareBackBtn()
        {
            StartCoroutine(OnShareBackBtnCoroutine());
        }

        IEnumerator OnShareBackBtnCoroutine()
        {
            // Reverses the share coroutine's button and panel changes at the end of the frame.
            yield return new WaitForEndOfFrame();
            helpButton.SetActive(true);
            backButton.SetActive(true);
            sharePanel.SetActive(false);
        }
        #endregion

        /**** Actions ****/
        public void OnResetButton()
        {
            onReset.Invoke();
            Analyser.TrackResetBtnPushed();
        }

        public void OnClayButton()
        {
            onClay.Invoke();
            Analyser.TrackClayBtnPushed();
        }

        public void OnVRButton()
        {
            // Only Portrait counts as upright, so any other orientation, including upside-down
            // portrait, enters VR. In portrait the flip panel stays up, and Update calls this
            // again after the next rotation.
            if(Screen.orientation != ScreenOrientation.Portrait)
            {
                vrFlipPanel.SetActive(false);
                
                // SetVrUi resets the flat UI and highlights Free before onVR fires, so listeners
                // see the VR layout already in place.
                SetVrUi();
                onVR.Invoke();
                VrButtonManager.gameObject.SetActive(true);
            } else
            {
                vrFlipPanel.SetActive(true);   
            }
        }

        public void OnTourButton()
        {
            onTour.Invoke();
        }

        public void OnFreeButton()
        {
            onFree.Invoke();
        }

        public void OnWalkButton()
        {
            onWalk.Invoke();
        }

        public void OnVrWalkButton()
        {
            onVRWalk.Invoke();
        }

        public void OnWalkDrag()
        {
            // The draggable UI starts its drag before onDragCharacter listeners run. The drop
            // follows the same order.
            draggableCharacterUI.OnBeginDrag();
            onDragCharacter.Invoke();
        }

        public void OnWalkDrop()
        {
            draggableCharacterUI.OnEndDrag();
            onDropCharacter.Invoke();
        }

        //slider sun
        public void OnTimeChanged()
        {
            // Forwards the slider's current value to onTimeChange listeners.
            onTimeChange.Invoke(timeOfDayValueSlider.value);
        }

        public void OnPhotoBtn()
        {
            onTakePhoto.Invoke();
        }

        public void OnPhotoPanelSaveBtn()
        {
            // onPhotoSaved and the saved label fire only while the photo is unsaved.
            // onDiscardPhoto fires afterwards in both cases.
            if (!currentPhotoSaved)
            {
                onPhotoSaved.Invoke();
                PhotoSavedConfirm();
            }

            onDiscardPhoto.Invoke();
        }

        public void OnPhotoPanelBackBtn()
        {
            StartCoroutine(OnPhotoBackCoroutine());
        }

        IEnumerator OnPhotoBackCoroutine()
        {
            yield return new WaitForEndOfFrame();
            // A photo that was saved earlier gets its saved label shown again on the way out.
            if (currentPhotoSaved)
            {
                PhotoSavedConfirm();
            }
            helpButton.SetActive(true);
            zalraniaLogo.SetActive(false);
            backButton.SetActive(true);
            playModeUI.SetActive(true);
            reticle.SetActive(true);
            photoPanel.SetActive(false);
            photoVisualContainer.gameObject.SetActive(false);
            // Lets the screen rotate freely again. The saved flag is cleared below for the next
            // photo.
            Screen.orientation = ScreenOrientation.AutoRotation;
            currentPhotoSaved = false;
            timeOfDaySlider.SetActive(true);
        }

        public void ToPhotoPanel()
        {
            StartCoroutine(ToPhotoPanelCoroutine());
        }

        IEnumerator ToPhotoPanelCoroutine()
        {
            yield return new WaitForEndOfFrame();
            // Resets the UI first, then shows the photo panel and its visual with help and back
            // hidden. FlashCoroutine calls this once the flash has faded.
            ResetUI();
            helpButton.SetActive(false);
            backButton.SetActive(false);
            photoPanel.SetActive(true);
            photoVisualContainer.gameObject.SetActive(true);
            zalraniaLogo.SetActive(false);
            Analyser.TrackPhotoBtnPushed();
        }

        public void OnPhotoDeleteBtn()
        {
            onDiscardPhoto.Invoke();
            // Discards the photo and lets the screen rotate freely again.
            Screen.orientation = ScreenOrientation.AutoRotation;
        }

        public void OnPhotoShareBtn()
        {
            // An unsaved photo is saved synchronously first. onSharePhoto, raised at the end of
            // the frame, therefore comes after any save listeners.
            if (!currentPhotoSaved)
            {
                onPhotoSaved.Invoke();
            }
            StartCoroutine(OnPhotoShareCoroutine());
            Analyser.TrackPhotoShareBtnPushed();
        }

        IEnumerator OnPhotoShareCoroutine()
        {
            yield return new WaitForEndOfFrame();
            onSharePhoto.Invoke();
        }

        public void Flash()
        {
            // Shows the overlay fully white and records the start time that FlashCoroutine
            // measures against.
            flashOverlay.gameObject.SetActive(true);
            flashOverlay.color = new Color(1, 1, 1, 1);
            flashTimerStart = Time.time;
            StartCoroutine(FlashCoroutine());    
        }
        public IEnumerator FlashCoroutine()
        {   
            Debug.Log("PlayManagerUI >> FlashCoroutine");
            float fadeValue = 1;
            bool flashFading = true;
            float flashTimer = 0;
            while (flashFading)
            {
                // Steps at the fixed-update rate but measures elapsed time with Time.time, so the
                // fade length does not depend on how many steps run.
                yield return new WaitForFixedUpdate();
                flashTimer = Time.time - flashTimerStart;
                // Progress is elapsed time over FLASH_DURATION, and alpha follows cos(progress ×
                // π/2). With 1 second, 0 s gives 1, 0.5 s gives about 0.71 and 1 s gives 0. The
                // first step past 1 sets alpha to 0 and ends the loop.
                if (flashTimer / FLASH_DURATION <= 1)
                {
                    fadeValue = Mathf.Cos(flashTimer/ FLASH_DURATION* Mathf.PI * 0.5f) ;
                }
                else
                {
                    fadeValue = 0;
                    flashFading = false;    
                }
                Debug.Log("PlayManagerUI >> FlashCoroutine Loop >> "+flashTimer+"  // "+fadeValue  );
                
                flashOverlay.color = new Color(1, 1, 1, fadeValue);
            }
            
            // After the fade, the overlay is hidden and the photo panel opened, so every completed
            // flash leads to the photo screen.
            flashOverlay.gameObject.SetActive(false);
            
            ToPhotoPanel(); 
        }
        

        public void PhotoSavedConfirm()
        {
            StartCoroutine(PhotoSavedConfirmCoroutine());
        }

        public IEnumerator PhotoSavedConfirmCoroutine()
        {
            // Shows the saved label for 2 seconds of real time, unaffected by Time.timeScale. With
            // overlapping calls, the label hides when the first wait ends.
            saveLabelContainer.SetActive(true);
            yield return new WaitForSecondsRealtime(2);
            saveLabelContainer.SetActive(false);
        }
        public void HandleErrorPhoto()
        {
            StartCoroutine(HandleErrorPhotoCoroutine());
        }

        public IEnumerator HandleErrorPhotoCoroutine()
        {
            yield return new WaitForSecondsRealtime(4);
        }

        public void SetPhotoPanelSprite(Texture2D tex)
        {
            // Shows the container before handing the texture to the snapshot visual.
            photoVisualContainer.gameObject.SetActive(true);
            photoVisual.SetPhotoPanelSprite(tex);
        }

        public void viewLogo()
        {
            // Unlike the To...Screen methods, this runs at once, without waiting for the end of
            // the frame. It leaves only the logo up, hiding the reticle, help and back.
            ResetUI();

            zalraniaLogo.SetActive(true);
            reticle.SetActive(false);
            helpButton.SetActive(false);
            backButton.SetActive(false);
        }        

        public void ToStorageDeniedErrorScreen()
        {
            ResetUI();
            // Forces portrait before showing the storage-denied panel.
            Screen.orientation = ScreenOrientation.Portrait;
            photoDeniedPanel.SetActive(true);
        }

        public void ToggleVrFree()
        {   
            // Highlights Free, then unhighlights the previous mode button unless it is also Free,
            // so repeated calls leave Free highlighted. The tour canvas is hidden outside tour
            // mode.
            freeButton.ActivateButton(true);
            if (currentActivatedButton != null && currentActivatedButton.button != InGameButton.BUTTONS.Free)
                currentActivatedButton.ActivateButton(false);
            currentActivatedButton = freeButton;
	        tourCanvas.SetActive(false);
        }

        public void LauchVrOnboarding()
        {
            // Runs only outside magic-window mode. With no joystick, the gaze onboarding is shown
            // on every call. With one, help opens once, and the VrPadOnBoardingFree preference
            // records this so later calls skip it.
            if(!VRManager.isMagicWindowEnabled)
            {
                var inputs = Input.GetJoystickNames();
                Debug.Log("Joystick Names lenght = "+inputs.Length);
                if (inputs.Length <= 0)
                {
                    vrOnboarding.SetActive(true);
                }
                else if (PlayerPrefs.GetInt("VrPadOnBoardingFree", 0) == 0)
                {
                    OnHelpButton();
                    PlayerPrefs.SetInt("VrPadOnBoardingFree", 1);
                }
            }
        }

        public void ToggleVrWalk()
        {
            walkButton.ActivateButton(true);
            // Same highlight swap as ToggleVrFree, for Walk.
            if (currentActivatedButton != null && currentActivatedButton.button != InGameButton.BUTTONS.Walk)
                currentActivatedButton.ActivateButton(false);
            currentActivatedButton = walkButton;
	        tourCanvas.SetActive(false);
            if (!VRManager.isMagicWindowEnabled)
            {
                var inputs = Input.GetJoystickNames();
                Debug.Log("Joystick Names lenght = "+inputs.Length);
                // With a pad connected, walk help opens only the first time, which is remembered
                // under VrPadOnBoardingWalk.
                if (inputs.Length > 0 && PlayerPrefs.GetInt("VrPadOnBoardingWalk", 0) == 0)
                {
                    OnHelpButton();
                    PlayerPrefs.SetInt("VrPadOnBoardingWalk", 1);
                }
            }
        }

        public void ToggleVrTour()
        {
            tourButton.ActivateButton(true);
            if (currentActivatedButton != null && currentActivatedButton.button != InGameButton.BUTTONS.Tour)
                currentActivatedButton.ActivateButton(false);
            currentActivatedButton = tourButton;
	        // Tour is the only VR mode that shows the tour canvas.
	        tourCanvas.SetActive(true);
            if (!VRManager.isMagicWindowEnabled)
            {
                var inputs = Input.GetJoystickNames();
                Debug.Log("Joystick Names lenght = "+inputs.Length);
                // First-time pad help for tour, remembered under VrPadOnBoardingTour.
                if (inputs.Length > 0 && PlayerPrefs.GetInt("VrPadOnBoardingTour", 0) == 0)
                {
                    OnHelpButton();
                    PlayerPrefs.SetInt("VrPadOnBoardingTour", 1);
                }
            }
        }

        public void ToggleVrHelp()
        {
            // Flips the help button's selection and mirrors it in vrHelpOpened. No help panel is
            // opened here.
            if (!helpVrButton.buttonSelected)
            {
                helpVrButton.ActivateButton(true);
                vrHelpOpened = true;
            }
            else
            {
                helpVrButton.ActivateButton(false);
                vrHelpOpened = false;
            }                
        }

        public void SwitchWalkIcon(bool On)
        {
            // On uses the on sprite with the highlight colour; off restores the off sprite and the
            // normal colour.
            if (On)
            {
                walkIcon.sprite = walkOn;
                walkIconText.color = highlightTextColor;
            }
            else
            {
                walkIcon.sprite = walkOff;
                walkIconText.color = normalTextColor;
            }
        }

        public void SwitchClayIcon(bool On)
        {
            if (On)
            {
                clayIcon.sprite = clayOn;
                clayIconText.color = highlightTextColor;
            }
            else
            {
                clayIcon.sprite = clayOff;
                clayIconText.color = normalTextColor;
            }
        }

        public void ToggleVrClay()
        {
            // Flips the VR clay button and keeps the on-screen clay icon in step with it.
            if (!clayVrButton.buttonSelected)
            {
                clayVrButton.ActivateButton(true);
                SwitchClayIcon(true);    
            }
            else
            {
                clayVrButton.ActivateButton(false);
                SwitchClayIcon(false);    
            }   
        }    
    }
}
