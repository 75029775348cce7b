/*
 * Turns photo button presses into UnityEvents for taking, discarding and saving. It plays a white
 * flash that fades out, and shows confirmation and error toasts for fixed real-time durations.
 * Flash records a start time and launches FlashCoroutine. That coroutine fades the overlay alpha
 * along a cosine curve over FLASH_DURATION, then deactivates the overlay and raises onFlashFaded.
 * The error toast raises onToastErrorRemoving when it is taken down.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;
using Zalrania.App;
using Zalrania.Play.Onboarding;

namespace Zalrania.Play {
    public class PhotoManagerUI : MonoBehaviour
    {
        [SerializeField]
        private Image flashOverlay;
        
        public ToastManagerUI toastManagerUI;
        public ToastManagerUI toastErrorManagerUI;

        [HideInInspector]
        public UnityEvent onTakePhoto = new UnityEvent();
        [HideInInspector]
        public UnityEvent onDiscardPhoto = new UnityEvent();
        [HideInInspector]
        public UnityEvent onSavePhoto = new UnityEvent();
        [HideInInspector]
        public UnityEvent onFlashFaded = new UnityEvent();
        [HideInInspector]
        public UnityEvent onToastErrorRemoving = new UnityEvent();

        private const float FLASH_DURATION = 1;
        /// <summary>
        /// Shared with FlashCoroutine. Calling Flash again moves this start time for every fade
        /// still running, so each fade restarts from full white.
        /// </summary>
        private float flashTimerStart = 0;
        private float flashTimer = 0;

        public void OnPhotoBtn()
        {
            onTakePhoto.Invoke();
        }

        public void OnPhotoBackBtn()
        {
            onDiscardPhoto.Invoke();
        }

        public void OnPhotoSaveBtn()
        {
            onSavePhoto.Invoke();
            // Analytics are reported after the save listeners have run.
            Analyser.TrackPhotoBtnPushed();
        }

        public void Flash(){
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
                // The loop waits one fixed step before the first measurement, so it advances at
                // the physics rate.
                yield return new WaitForFixedUpdate();
                flashTimer = Time.time - flashTimerStart;

                if (flashTimer / FLASH_DURATION <= 1)
                {
                    // The cosine eases the fade out. At 0.5 s alpha is cos(π/4) ≈ 0.71, and at 1 s
                    // it is cos(π/2) = 0.
                    fadeValue = Mathf.Cos(flashTimer / FLASH_DURATION * (Mathf.PI / 2));
                }
                else
                {
                    // Past the duration, alpha is forced to exactly 0 and the loop ends after this
                    // final colour write.
                    fadeValue = 0;
                    flashFading = false;
                }
                Debug.Log("PlayManagerUI >> FlashCoroutine Loop >> " + flashTimer + "  // " + fadeValue);
                flashOverlay.color = new Color(1, 1, 1, fadeValue);
            }
            flashOverlay.gameObject.SetActive(false);
            onFlashFaded.Invoke();
        }

        public void PhotoSavedConfirm()
        {
            toastManagerUI.HandleRunOnboarding();
            StartCoroutine(PhotoSavedConfirmCoroutine());
        }

        public IEnumerator PhotoSavedConfirmCoroutine()
        {
            // Real time is used, so the toast timing ignores Time.timeScale.
            yield return new WaitForSecondsRealtime(2);
            toastManagerUI.HandleQuitOnboarding();
        }

        public void HandleErrorPhoto()
        {
            toastErrorManagerUI.HandleRunOnboarding();
            StartCoroutine(HandleErrorPhotoCoroutine());
        }

        public IEnumerator HandleErrorPhotoCoroutine()
        {
            // The error toast stays up for 4 seconds, twice as long as the save confirmation.
            yield return new WaitForSecondsRealtime(4);
            toastErrorManagerUI.HandleQuitOnboarding();
            onToastErrorRemoving.Invoke();
        }
    }
}
