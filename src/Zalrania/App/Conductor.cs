using Zalrania.Scan;
using Zalrania.Fetch.UI;
using Zalrania.Utils.Tools;
using Zalrania.SharedFetcher.Descriptors;
using Zalrania.SharedFetcher.Tools;
using Zalrania.Play;
using Zalrania.MobileInterop;
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Text.RegularExpressions;

namespace Zalrania.App
{
    /// <summary>
    /// The Conductor is in charge of launching the entire App
    /// At the App start, it initiate the main screen
    /// </summary>
    public class Conductor : MonoBehaviour
    {
        /// <summary>
        /// The current value decides which cleanup HideAllScreen runs and what OnApplicationFocus
        /// does after a resume.
        /// </summary>
        private enum ScreenState { Scan, NoNetworkError, NoCameraError, WrongQrcodeError, SomethingWrongError, StorageError, StorageAccessError, ModelNotFoundError, Error, Loading, Password, Play };

        // Events to synchronize progress callbacks of download and unpacking
        public class ProgressionEvent : UnityEvent<float> { };
        public ProgressionEvent onLoadingProgress = new ProgressionEvent();

        // The manager objects
        [Header("Managers objects")]
        public ScanManager m_scanManager;
        public PlayManager playManager;
        public UnpackerManager m_unpackerManager;
        public VersionManager m_versionManager;
        public Analyser m_analyser;
        public Zalrania.Utils.Tools.QRCodeGenerator qrCode;

        // The UI managers
        [Header("UI Managers objects")]
        public ScanManagerUI m_scanManagerUI;
		public LoadingManagerUI m_loadingManagerUI;
		public PasswordManagerUI m_passwordManagerUI;

        // The screens
        [Header("UI screens objects")]
        public GameObject m_scanScreen;
        public GameObject m_noNetworkScreen;
        public GameObject m_noCameraScreen;
        public GameObject m_somethingWrongScreen;
        public GameObject m_wrongQrcodeScreen;
        public GameObject m_storageScreen;
        public GameObject m_storageAccessScreen;
        public GameObject modelNotFoundScreen;
		public GameObject m_loadingScreen;
		public GameObject m_passwordScreen;
		public GameObject m_playScreen;

        // Fetch manager
        private FetchManager fetchManager;

        // Current model downloading
        private string toBeFetchedUrl = string.Empty;
        /// <summary>
        /// HideAllScreen reads this before it changes, so every screen switch must call
        /// HideAllScreen before assigning the new state.
        /// </summary>
        private ScreenState currentState;

        // Capture onApplicationPause events
        private bool haveApplicationPaused;
        private float networkCheckingTimer;

        // Descriptor of last loaded Model
        [Header("Sample Model")]
        public TextAsset sampleModelMetadata;
        public TextAsset sampleModelSnapshot;
        private ModelDescriptor localModelDescriptor;

        // URL Scheme
        private bool handlingURlScheme;

        // PlayerPrefs key to store last modelId
        public const string LAST_MODEL_ID_PLAYER_PREF = "lastModelId";

        /// <summary>
        /// Listeners are registered before ToScanScreen and the access requests, so any callback
        /// those trigger already has a handler.
        /// </summary>
        private void Start()
        {
            // Keeps the display on while scanning and playing, when the user may not touch the
            // screen.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            m_versionManager.CheckAppUpdate();

            m_scanManager.qrCodeReader.camUtils.onCameraPermissionDenied.AddListener(ToNoCameraScreen);
            // A grant only leaves the no-camera error screen; any other screen stays as it is.
            m_scanManager.qrCodeReader.camUtils.onCameraPermissionGranted.AddListener(() =>
            {
                if (currentState == ScreenState.NoCameraError) ToScanScreen();
            });
            m_scanManager.onWritingPermissionDenied.AddListener(ToStorageAccessErrorScreen);
            m_scanManager.onWritingPermissionGranted.AddListener(() =>
            {
                if (currentState == ScreenState.StorageAccessError) ToScanScreen();
            });

            m_scanManager.qrCodeReader.onQRCodeScanned.AddListener(HandleScan);

            fetchManager = new FetchManager();

            m_unpackerManager.onUnpackComplete.AddListener(HandleUnpack);

            m_passwordManagerUI.onConfirmPassword.AddListener(HandleSubmitPassword);
            m_passwordManagerUI.onSuccessScreenTimeout.AddListener(HandleSuccessPasswordTimeout);

            playManager.onQuit.AddListener(OnReturnFromPlayBtn);
            playManager.onPlayManagerReady.AddListener(HandlePlayManagerReady);

            // Added at runtime and wired to fetchManager, so it must come after fetchManager is
            // created.
            m_analyser = gameObject.AddComponent<Analyser>();
            m_analyser._FetchManager = fetchManager;
            m_analyser._UnpackerManager = m_unpackerManager;
            m_analyser.ObserveEvents();

            StatusBarController.InitStatusBarVisibility();
            ToScanScreen();
            DeviceInfo.RequestCameraAccess();
            DeviceInfo.RequestPhotosLibraryAccess();
        }

        void OnApplicationPause(bool paused)
        {
            Debug.Log("Conductor >> OnApplicationPause >> " + paused);
            if (paused)
            {
                haveApplicationPaused = true;
            }
        }

        /// <summary>
        /// Runs only on the first focus gain after a pause, then clears the flag.
        /// </summary>
        void OnApplicationFocus(bool focus)
        {
            Debug.Log("Conductor >> OnApplicationFocus >> " + focus + " || " + currentState);
            if (focus && haveApplicationPaused)
            {

                haveApplicationPaused = false;

                switch (currentState)
                {
                    case ScreenState.Play:
                        playManager.HandleAppReturnFromBackground();
                        break;
                    case ScreenState.Scan:
                        // Stored models or connectivity may have changed in the background, so the
                        // reload button is rebuilt.
                        ManageLoadModelButtonBehaviour();
                        break;
                    case ScreenState.StorageAccessError:
                        // Permission may have been granted in the system settings while the app
                        // was in the background.
                        m_scanManager.CheckWritingPermission();
                        break;
                }
            }
        }

        private void StartOnURLSchemeCaughtCoroutine()
        {
            StartCoroutine(OnURLSchemeCaught());
        }

        IEnumerator OnURLSchemeCaught()
        {
            yield return new WaitForSecondsRealtime(1);
        }

        #region Screens management

        /// <summary>
        /// Deactivates every screen, then releases what belongs to the state being left;
        /// currentState still holds that old state here.
        /// </summary>
        private void HideAllScreen()
        {
            m_scanScreen.SetActive(false);
            m_noNetworkScreen.SetActive(false);
            m_noCameraScreen.SetActive(false);
            m_somethingWrongScreen.SetActive(false);
            m_storageScreen.SetActive(false);
            modelNotFoundScreen.SetActive(false);
            m_wrongQrcodeScreen.SetActive(false);
            m_loadingScreen.SetActive(false);
            m_passwordScreen.SetActive(false);
            m_playScreen.SetActive(false);
            m_storageAccessScreen.SetActive(false);

            switch (currentState)
            {
                case ScreenState.Scan:
                    // Stops the scanner camera while another screen is shown; ToScanScreen resumes
                    // it with Play.
                    m_scanManager.Pause();
                    break;

                case ScreenState.Loading:
                    // Detaches the progress listeners so they are not left registered after the
                    // loading state ends.
                    m_unpackerManager.onUnpackProgress.RemoveListener(OnUnpackProgress);
                    onLoadingProgress.RemoveListener(m_loadingManagerUI.SetProgressValue);
                    break;
            }
        }

        public void ToScanScreen()
        {
            HideAllScreen();
            handlingURlScheme = false;

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);

            // Cleared so ToLoadingScreen falls back to localModelDescriptor instead of a stale
            // scanned URL.
            toBeFetchedUrl = string.Empty;
            m_scanScreen.SetActive(true);
            currentState = ScreenState.Scan;

            // While the camera permission answer is still pending, the scan screen stays and the
            // permission callbacks decide what follows.
            if (DeviceInfo.CheckCameraAvailable())
            {
                m_scanManager.Play();
            }
            else if (!DeviceInfo.CheckCameraAvailabilityPending())
            {
                ToNoCameraScreen();
            }

            ManageLoadModelButtonBehaviour();
        }

        /// <summary>
        /// The last downloaded model is offered only if its id is stored and both model and pack
        /// exist in storage; otherwise the bundled sample is offered. A missing PlayerPrefs key
        /// yields an empty id, which leads to the sample.
        /// </summary>
        private void ManageLoadModelButtonBehaviour()
        {
            string modelId = PlayerPrefs.GetString(LAST_MODEL_ID_PLAYER_PREF);

            if (modelId != string.Empty && FetchManager.HasModel(StorageManager.GetModelKey(modelId)))
            {
                string metadata = StorageManager.ReadTextFile(StorageManager.GetModelPath(StorageManager.GetModelKey(modelId)), "metadata");
                localModelDescriptor = FetchManager.GetModelDescriptor(StorageManager.GetModelKey(modelId));

                if (FetchManager.HasPack(localModelDescriptor.packKey))
                {
                    // Online, the server decides; a timeout after 4.5 seconds or any request error
                    // shows the last model.
                    if (DeviceInfo.HasConnection())
                    {
                        // Check if has updates
                        WebRequest request = new WebRequest(localModelDescriptor.host + "/api/model/updated?id=" + localModelDescriptor.id, "GET", string.Empty);
                        request.verbose = true;
                        request.SetRequestHeader(FetchManager.requestTokenName, FetchManager.requestTokenValue);
                        request.SetTimeout(true, 4.5f, DisplayLastModelBtn);
                        request.onSuccess.AddListener(ManageReloadBtnVisibilityCallback);
                        request.onError.AddListener((string url, long code, string msg) => { DisplayLastModelBtn(); });
                        StartCoroutine(request.Send());
                    }
                    else
                    {
                        DisplayLastModelBtn();
                    }

                    // The button is set now when offline, or later by the request callbacks, so
                    // the sample fallback below must not run.
                    return;
                }
            }

            // Display default sample model
            DisplaySampleModelBtn();
        }

        /// <summary>
        /// Any entry in the returned array keeps the last local model; an empty array switches the
        /// button to the sample.
        /// </summary>
        private void ManageReloadBtnVisibilityCallback(string url, long code, string msg)
        {
            Debug.Log("ManageReloadBtnVisibilityCallback >> " + code + " // " + msg);

            UpdatedModel[] updatedModels = JsonUtils.Deserialize<UpdatedModel[]>(msg);

            if (updatedModels.Length > 0)
            {
                // Display latest local model
                DisplayLastModelBtn();
            }
            else
            {
                // Display default sample model
                DisplaySampleModelBtn();
            }
        }

        private void DisplaySampleModelBtn()
        {
            // Display default sample model
            localModelDescriptor = JsonUtils.Deserialize<ModelDescriptor>(sampleModelMetadata.text);
            // The sample's pack lives in StreamingAssets, so packKey holds a full folder path
            // instead of a storage key.
            localModelDescriptor.packKey = Application.streamingAssetsPath + "/DefaultModel";
            DisplayReloadModelBtn(sampleModelSnapshot.bytes, "Sample model");
        }

        private void DisplayLastModelBtn()
        {
            byte[] snapData = StorageManager.ReadBinaryFile(StorageManager.GetModelPath(localModelDescriptor.key), "snapshot");
            DisplayReloadModelBtn(snapData, "Previous model");
        }

        private void DisplayReloadModelBtn(byte[] snapshot, string buttonLabel)
        {
            // The 4x4 size is only a placeholder; LoadImage resizes the texture to the decoded
            // image.
            Texture2D t = new Texture2D(4, 4);
            t.LoadImage(snapshot);
            t.Compress(true);
            t.Apply();

            // The previous sprite and its texture are destroyed so each rebuild of the button does
            // not leave the old texture in memory.
            if (m_scanManagerUI.m_localModelSnapshot.sprite != null) { Destroy(m_scanManagerUI.m_localModelSnapshot.sprite.texture); Destroy(m_scanManagerUI.m_localModelSnapshot.sprite); }
            // The sprite covers the whole texture with its pivot at the center.
            m_scanManagerUI.m_localModelSnapshot.sprite = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), new Vector2(0.5f, 0.5f));
            m_scanManagerUI.m_localModelText.text = buttonLabel;

            // Enable button
            m_scanManagerUI.m_localModelBtn.gameObject.SetActive(true);

            m_scanManagerUI.ModelIsReady();
        }

        public void ToNoNetworkScreen()
        {
            HideAllScreen();

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            m_noNetworkScreen.SetActive(true);
            currentState = ScreenState.NoNetworkError;
        }

        public void ToNoCameraScreen()
        {
            HideAllScreen();

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            m_noCameraScreen.SetActive(true);
            currentState = ScreenState.NoCameraError;
        }

        public void ToWrongQrcodeScreen()
        {
            HideAllScreen();

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            m_wrongQrcodeScreen.SetActive(true);
            currentState = ScreenState.WrongQrcodeError;
        }

        public void ToStorageErrorScreen()
        {
            HideAllScreen();

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            m_storageScreen.SetActive(true);
            currentState = ScreenState.StorageError;
        }

        public void ToStorageAccessErrorScreen()
        {
            HideAllScreen();

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            m_storageAccessScreen.SetActive(true);
            currentState = ScreenState.StorageAccessError;
        }

        public void ToModelNotFoundErrorScreen()
        {
            HideAllScreen();

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            modelNotFoundScreen.SetActive(true);
            currentState = ScreenState.ModelNotFoundError;
        }

        public void ToSomethingWrongScreen()
        {
            HideAllScreen();

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            m_somethingWrongScreen.SetActive(true);
            currentState = ScreenState.SomethingWrongError;
        }

        public void ToLoadingScreen()
        {
            // A scanned URL takes priority over the local model. The play scene is loaded here
            // rather than the loading screen being shown.
            if (!string.IsNullOrEmpty(toBeFetchedUrl))
            {
                PlayConductor.LoadPlayScene(toBeFetchedUrl);
            }
            else
            {
                PlayConductor.LoadPlayScene(localModelDescriptor);
            }
        }

        private void OnFetchProgress(float loaded, float total)
        {
            // Maps download progress onto 0 to 0.5 in half-percent steps; 30 of 60 gives 0.5,
            // Ceil(50) = 50, 50 * 0.005 = 0.25.
            float progress = Mathf.Clamp01(loaded / total);

            // First half (0-49%) is loading
            onLoadingProgress.Invoke(Mathf.Ceil(progress * 100) * 0.005f);
        }

        /// <summary>
        /// Maps unpack progress onto 0.5 to 1.0; progress 0.5 gives Ceil(25) = 25, 0.5 + 0.25 =
        /// 0.75.
        /// </summary>
        private void OnUnpackProgress(float progress)
        {
            // Second half (50-99%) is unpacking
            onLoadingProgress.Invoke(0.5f + Mathf.Ceil(progress * 50) * 0.01f);
        }

		public void ToPasswordScreen()
		{
			HideAllScreen();

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
			m_passwordScreen.SetActive(true);
			currentState = ScreenState.Password;
		}

		/// <summary>
		/// Screens stay visible until playManager reports ready; HandlePlayManagerReady then hides
		/// them. Auto-rotation allows landscape during play.
		/// </summary>
		public void ToPlayScreen()
		{
            Screen.orientation = ScreenOrientation.AutoRotation;
			playManager.EnterPlay();
        }

		void HandlePlayManagerReady()
		{
			HideAllScreen();
			m_playScreen.SetActive(true);
            StatusBarController.DisplayStatusBar(false);
			currentState = ScreenState.Play;
		}

        #endregion

        #region Processes

        /// <summary>
        /// Vibration confirms the scan. Without a connection nothing is stored and the no-network
        /// screen is shown.
        /// </summary>
        void HandleScan(string encodedString)
        {
            Debug.Log("Conductor >> HandleScan >> " + encodedString + " // " + DeviceInfo.HasConnection());

            Handheld.Vibrate();

            if (DeviceInfo.HasConnection())
            {

                Regex peggedQrcode = new Regex(@"(https?://((dev|test|it|experiments|fusion|preprod|www).)?zalrania.com)/p/([0-9a-zA-Z]+)_([0-9a-zA-Z]+)");
                Regex arQrcode = new Regex(@"(https?://((dev|test|it|experiments|fusion|preprod|www).)?zalrania.com)/ar/([0-9a-zA-Z])");
                Regex vrQrcode = new Regex(@"(https?://((dev|test|it|experiments|fusion|preprod|www).)?zalrania.com)/vr/([0-9a-zA-Z])");
                Regex Qrcode = new Regex(@"(https?://((dev|test|it|experiments|fusion|preprod|www).)?zalrania.com)/p/([0-9a-zA-Z])");

                toBeFetchedUrl = encodedString;

                // Order matters: ar and vr links go to the external apps with their path rewritten
                // to /p/, then pegged /p/ links with an underscore go to the mirror app, and
                // anything else is loaded in the play scene.
                if (arQrcode.IsMatch(toBeFetchedUrl))
                {
                    toBeFetchedUrl = toBeFetchedUrl.Replace("/ar/", "/p/");
                    // Scanning is re-enabled because the app stays on the scan screen after
                    // handing the link to another app.
                    m_scanManager.qrCodeReader.shouldScan = true;
                    Interop.LaunchOrDownloadZalraniaAR(toBeFetchedUrl);
                }
                else if (vrQrcode.IsMatch(toBeFetchedUrl))
                {
                    toBeFetchedUrl = toBeFetchedUrl.Replace("/vr/", "/p/");
                    m_scanManager.qrCodeReader.shouldScan = true;
                    Interop.LaunchOrDownloadZalraniaCardboard(toBeFetchedUrl);
                }
                else if (peggedQrcode.IsMatch(toBeFetchedUrl))
                {
                    m_scanManager.qrCodeReader.shouldScan = true;
                    Interop.LaunchZalraniaMirror(toBeFetchedUrl);
                }
                else
                {
                    PlayConductor.LoadPlayScene(toBeFetchedUrl);
                }
            }
            else
            {
                ToNoNetworkScreen();
            }
        }

        /// <summary>
        /// The id is stored before unpacking so the reload button can find this model on the next
        /// scan screen.
        /// </summary>
        void HandleFetch(ModelDescriptor modelDescriptor)
        {
            // Memory last downloaded model
            PlayerPrefs.SetString(LAST_MODEL_ID_PLAYER_PREF, modelDescriptor.id);

            // Set Play model name
            playManager.modelName = modelDescriptor.title;

            // Engage unpacker
            m_unpackerManager.Engage(StorageManager.GetPackPath(modelDescriptor.packKey), modelDescriptor.id);

            // Freemium models run in the non-pro mode.
            playManager.IsProVersion = !modelDescriptor.freemium;
        }

        void HandleFetchError(FetchManager.ErrorSource err)
        {
            switch (err)
            {
                // Success keeps the current screen.
                case FetchManager.ErrorSource.SUCCESS:
                    break;

                case FetchManager.ErrorSource.QRCODE:
                    ToWrongQrcodeScreen();
                    break;

                case FetchManager.ErrorSource.NETWORK:
                    ToNoNetworkScreen();
                    break;

                case FetchManager.ErrorSource.SERVER:
                    ToSomethingWrongScreen();
                    break;

                case FetchManager.ErrorSource.STORAGE:
                    ToStorageErrorScreen();
                    break;

                // Incompatible, server, default and unknown errors all share the generic error
                // screen.
                case FetchManager.ErrorSource.INCOMPATIBLE:
                    ToSomethingWrongScreen();
                    break;

                case FetchManager.ErrorSource.NOT_FOUND:
                    ToModelNotFoundErrorScreen();
                    break;

                case FetchManager.ErrorSource.DEFAULT:
                    ToSomethingWrongScreen();
                    break;

                // Generic errors
                default:
                    ToSomethingWrongScreen();
                    break;
            }
        }

        void HandleSnapshotLoad(ModelDescriptor modelDescriptor)
        {
            string snapshotPath = string.Empty;
            // Bundled models always use the sample snapshot; downloaded models prefer snapshot_hd
            // when it exists and fall back to snapshot.
            if (modelDescriptor.storedLocal)
            {
                snapshotPath = modelDescriptor.packKey;
            }
            else
            {
                snapshotPath = StorageManager.GetModelPath(modelDescriptor.key);
            }

            // Attempt to see if a HD version of the snapshot was downloaded
            byte[] snapshot;
            if (modelDescriptor.storedLocal)
            {
                snapshot = sampleModelSnapshot.bytes;
            }
            else
            {
                if (File.Exists(Path.Combine(snapshotPath, "snapshot_hd")))
                {
                    snapshot = StorageManager.ReadBinaryFile(snapshotPath, "snapshot_hd");
                }
                else
                {
                    snapshot = StorageManager.ReadBinaryFile(snapshotPath, "snapshot");
                }
            }

            m_loadingManagerUI.SetLoadingSnapshot(snapshot);
        }

        /// <summary>
        /// Completion of unpacking is the only trigger that moves into play here.
        /// </summary>
        void HandleUnpack(Bounds bounds)
        {
            ToPlayScreen();
        }

        #endregion

        #region Handling user events

        //!In an error screen, when the user press the return button
        //!He reactivate the QR code scanning
        public void OnErrorReturnBtn()
        {
            ToScanScreen();
        }

        public void OnLocalModelButton()
        {
            if (localModelDescriptor != null)
            {
                // Generate qrCode pointing at current Model's URL
                string modelPath = string.Empty;
                // A bundled model's packKey is already a folder path; a downloaded one is a
                // storage key turned into a path.
                if (localModelDescriptor.storedLocal)
                    modelPath = localModelDescriptor.packKey;
                else
                    modelPath = StorageManager.GetPackPath(localModelDescriptor.packKey);
                qrCode.Display("https://zalrania.com/p/" + localModelDescriptor.id);

                // Reset Player component
                playManager.ModelUrl = "https://zalrania.com/p/" + localModelDescriptor.id;
                playManager.modelName = localModelDescriptor.title;
                Debug.Log("OnLocalModelButton >> " + modelPath);
                StorageManager.LogMeFolder();
                PlayConductor.LoadPlayScene(localModelDescriptor);
            }

            // The tap is tracked even when no local model descriptor is set.
            Analyser.TrackLastModelBtnPushed();
        }

		#endregion

		#region Handling Password

		void HandlePasswordRequired()
		{
			ToPasswordScreen();
			m_passwordManagerUI.PasswordRequired();
		}

		void HandleSubmitPassword(string password)
		{
            ToLoadingScreen();
		}

		public void OnDismissPassword()
		{
			ToScanScreen();
		}

		/// <summary>
		/// The password screen is shown again with the wrong-password message.
		/// </summary>
		public void HandleWrongPassword()
		{
			ToPasswordScreen();
			m_passwordManagerUI.DisplayWrongPassword();
		}

		/// <summary>
		/// The success message is shown first; HandleSuccessPasswordTimeout then moves on to
		/// loading.
		/// </summary>
		public void HandlePasswordSuccess()
		{
			ToPasswordScreen();
			m_passwordManagerUI.DisplaySuccessPassword();
		}

		public void HandleSuccessPasswordTimeout()
		{
            Debug.Log("Conductor >> HandleSuccessPasswordTimeout");
			ToLoadingScreen();
		}

        public void HandleDiscardPassword()
        {
            m_passwordManagerUI.DiscardPassword();
            ToScanScreen();
        }

		#endregion

		#region HandleFetchModelMetadata

		public void HandleFetchModelMetadata(ModelDescriptor modelDescriptor)
		{
			Debug.Log("Conductor >> HandleFetchModelMetadata >> " + modelDescriptor);
			HandleSnapshotLoad(modelDescriptor);
		}						
		#endregion

		/// <summary>
		/// Called when Play is Quit
		/// </summary>
		public void OnReturnFromPlayBtn()
		{
			ToScanScreen();
		}

        public void OnOpenSettingBtn()
        {
            StorageAccessManager.OpenSettings();
        }

		public void OnAllModelsButton()
		{
			// LoadScene completes on the next frame, so the tracking call below still runs.
			SceneManager.LoadScene("Deck");
			Analyser.TrackAllModelBtnPushed();
		}

        public void HandleRequestCameraResponse( string bCameraAccessGranted ){
            Debug.Log("Conductor >> HandleRequestCameraResponse >> " + bCameraAccessGranted);
            // The native side reports the answer as text; only a case-insensitive "true" counts as
            // granted, and anything else, null included, leads to the no-camera screen.
            bool cameraAccessGranted = string.Compare(bCameraAccessGranted, "true", true) == 0;
            if (cameraAccessGranted)
            {
                ToScanScreen();
            }
            else
            {
                ToNoCameraScreen();
            }
        }

        private void GetUrlScheme()
        {
        }
    }
}
