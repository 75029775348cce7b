using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

using Zalrania.SharedFetcher.Tools;
using Zalrania.SharedFetcher.Descriptors;
using Zalrania.Fetch.UI;
using Zalrania.Play;
using Zalrania.Utils.Tools;

namespace Zalrania.App
{
    public class PlayConductor : MonoBehaviour
    {

        #region Inspector

        [Header("Managers objects")]
        public PlayManager playManager;
        public UnpackerManager unpackerManager;
        public Analyser analyser;
        public QRCodeGenerator qrCode;

        [Header("UI Managers objects")]
        public LoadingManagerUI loadingManagerUI;
        public PasswordManagerUI passwordManagerUI;

        [Header("UI screens objects")]
        public GameObject loadingScreen;
        public GameObject passwordScreen;
        public GameObject playScreen;
        public GameObject onboardingScreen;
        public GameObject wrongQRCodeErrorScreen;
        public GameObject modelNotFoundErrorScreen;
        public GameObject noNetworkErrorScreen;
        public GameObject notEnoughStorageErrorScreen;
        public GameObject somethingWrongErrorScreen;

        [Header("Default Model")]
        public TextAsset defaultModelSnapshot;

        #endregion

        //File Management
        FetchManager fetchManager;

        ScreenState currentState;
        bool haveApplicationPaused = false;
        bool passwordSubmitted = false;

        static string previousSceneName;
        string defaultModelPath;

        //State
        static bool isScanned = false;
        static string modelUrl;
        public static ModelDescriptor modelDescriptor;

        public class ProgressionEvent : UnityEvent<float> { }
        public ProgressionEvent onLoadingProgress = new ProgressionEvent();

        enum ScreenState
        {
            Loading = 0,
            Password = 1,
            Play = 2,
            Error = 3,
            WrongQRCodeError = 4,
            ModelNotFoundError = 5,
            NoNetworkError = 6,
            NotEnoughStorageError = 7,
        }

        #region MonoBehaviour Methods

        void Start()
        {

            defaultModelPath = Application.streamingAssetsPath + "/DefaultModel";

            // Keeps the display on through loading and play.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            //File Management
            fetchManager = new FetchManager();
            fetchManager.onSuccess += HandleFetchSuccess;
            fetchManager.onFailure += HandleFetchError;

            //Callback
            unpackerManager.onUnpackComplete.AddListener(HandleUnpack);
            passwordManagerUI.onConfirmPassword.AddListener(HandleSubmitPassword);
            passwordManagerUI.onSuccessScreenTimeout.AddListener(HandleSuccessPasswordTimeout);

            playManager.onQuit.AddListener(OnReturnFromPlayBtn);
            playManager.onPlayManagerReady.AddListener(HandlePlayManagerReady);
            playManager.onShare.AddListener(TrackShare);
            playManager.onSharePhoto.AddListener(TrackSharePhoto);

            //Analytics
            analyser = GameObject.Find("Analyser").GetComponent<Analyser>();
            analyser._FetchManager = fetchManager;
            analyser._UnpackerManager = unpackerManager;
            analyser.ObserveEvents();

            StatusBarController.InitStatusBarVisibility();

            //Fetch Url
            if (string.IsNullOrEmpty(modelUrl))
            {
                modelUrl = modelDescriptor.host + "/p/" + modelDescriptor.id;
                isScanned = false;
            }
            else
            {
                isScanned = true;
            }
                

            string mid = PortalUrlDecoder.ExpressionMID(modelUrl);
            string domain = PortalUrlDecoder.ExpressionDomain(modelUrl);

            Debug.Log("Playing model: " + modelUrl);

            // The loading screen attaches the progress listeners, so it has to be shown before the
            // fetch coroutine starts reporting.
            ToLoadingScreen();
            StartCoroutine(fetchManager.FetchModel(mid, domain, string.Empty));

        }

        void OnApplicationPause(bool paused)
        {
            Debug.Log("Conductor >> OnApplicationPause >> " + paused);

            if (paused)
            {
                haveApplicationPaused = true;
            }
        }

        void OnApplicationFocus(bool focus)
        {
            Debug.Log("Conductor >> OnApplicationFocus >> " + focus + " || " + currentState);

            // A focus event alone is not a return from background; it only counts after a pause
            // was seen. Only the Play state reacts to it.
            if (focus && haveApplicationPaused)
            {
                haveApplicationPaused = false;
                switch (currentState)
                {
                    case ScreenState.Play:

                        playManager.HandleAppReturnFromBackground();
                        break;
                }
            }
        }

        #endregion

        #region Loadscene Methods

        public void OnURLSchemeCaught()
        {

        }

        /// <summary>
        /// Scene entry point by URL. The fields are static so they survive the load of "Play"; the
        /// descriptor is cleared so Start takes the URL path and a fresh descriptor comes from the
        /// fetch.
        /// </summary>
        public static void LoadPlayScene(string toBeFetchedUrl)
        {

            modelUrl = toBeFetchedUrl;
            modelDescriptor = null;


            previousSceneName = SceneManager.GetActiveScene().name;
            SceneManager.LoadScene("Play");
        }

        /// <summary>
        /// Scene entry point by descriptor. The URL is emptied so Start rebuilds it from the
        /// descriptor's host and id.
        /// </summary>
        public static void LoadPlayScene(ModelDescriptor toBeFetchedDescriptor)
        {

            modelUrl = string.Empty;
            modelDescriptor = toBeFetchedDescriptor;

            previousSceneName = SceneManager.GetActiveScene().name;
            SceneManager.LoadScene("Play");
        }
        #endregion

        #region Screen Management

        /// <summary>
        /// Hides all the screens.
        /// </summary>
        void HideAllScreen()
        {
            loadingScreen.SetActive(false);
            passwordScreen.SetActive(false);
            somethingWrongErrorScreen.SetActive(false);
            
            playScreen.SetActive(false);
            onboardingScreen.SetActive(false);

            // Leaving Loading detaches the three progress listeners that ToLoadingScreen attaches.
            // Each screen change calls this before updating currentState, so it still sees the
            // state being left. Loading to Loading therefore removes and re-adds, keeping one
            // subscription each.
            switch (currentState)
            {
                case ScreenState.Loading:
                    fetchManager.onProgress -= OnFetchProgress;
                    unpackerManager.onUnpackProgress.RemoveListener(OnUnpackProgress);
                    onLoadingProgress.RemoveListener(loadingManagerUI.SetProgressValue);
                    break;
            }
        }

        public void ToWrongQRCodeScreen()
        {
            HideAllScreen();

			Screen.orientation = ScreenOrientation.Portrait;
			StatusBarController.DisplayStatusBar(true);

            wrongQRCodeErrorScreen.SetActive(true);
            currentState = ScreenState.WrongQRCodeError;
        }

        public void ToModelNotFoundScreen()
        {
            HideAllScreen();

			Screen.orientation = ScreenOrientation.Portrait;
			StatusBarController.DisplayStatusBar(true);

            modelNotFoundErrorScreen.SetActive(true);
            currentState = ScreenState.ModelNotFoundError;
        }
        
        public void ToNoNetworkScreen()
        {
            HideAllScreen();

			Screen.orientation = ScreenOrientation.Portrait;
			StatusBarController.DisplayStatusBar(true);

            noNetworkErrorScreen.SetActive(true);
			currentState = ScreenState.NoNetworkError;
		}
        
		public void ToNotEnoughStorageScreen()
		{
            HideAllScreen();

			Screen.orientation = ScreenOrientation.Portrait;
			StatusBarController.DisplayStatusBar(true);

            notEnoughStorageErrorScreen.SetActive(true);
			currentState = ScreenState.NotEnoughStorageError;
		}

		public void ToSomethingWrongScreen()
		{
            HideAllScreen();

			Screen.orientation = ScreenOrientation.Portrait;
			StatusBarController.DisplayStatusBar(true);

            somethingWrongErrorScreen.SetActive(true);
            currentState = ScreenState.Error;
		}

        public void OnOpenSettingBtn()
        {
            playManager.EnterPlay();
            StorageAccessManager.OpenSettings();
        }

        /// <summary>
        /// Loading Screen
        /// </summary>
        public void ToLoadingScreen()
        {
            HideAllScreen();

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(false);

            fetchManager.onProgress += OnFetchProgress;
            unpackerManager.onUnpackProgress.AddListener(OnUnpackProgress);
            onLoadingProgress.AddListener(loadingManagerUI.SetProgressValue);

            loadingManagerUI.ResetLoading();

            loadingScreen.SetActive(true);
            currentState = ScreenState.Loading;

            Debug.Log("To Loading screen OK");
        }

        /// <summary>
        /// Password Screen
        /// </summary>
        public void ToPasswordScreen()
        {
            HideAllScreen();

            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(false);

            passwordScreen.SetActive(true);
            currentState = ScreenState.Password;
        }

        /// <summary>
        /// Main Play Screen
        /// </summary>
        public void ToPlayScreen()
        {
            // Play is the only state allowing rotation; every other screen forces Portrait.
            Screen.orientation = ScreenOrientation.AutoRotation;
            StatusBarController.DisplayStatusBar(false);
            qrCode.Display(modelUrl);
            playManager.ModelID = modelDescriptor.id;
            playManager.ModelUrl = "https://models.example/p/" + modelDescriptor.id;

            // No HideAllScreen here. The loading screen stays up until playManager raises
            // onPlayManagerReady, and HandlePlayManagerReady swaps the screens.
            playManager.EnterPlay();
        }

        #endregion

        #region Send Progress

        /// <summary>
        /// First half of progress
        /// </summary>
        /// <param name="loaded">Amount loaded.</param>
        /// <param name="total">Total amount to load.</param>
        void OnFetchProgress(float loaded, float total)
        {
            float loadedRatio = Mathf.Clamp01(loaded / total);

            // Fetch fills the first half of the bar in 1% steps of the ratio. For 30 of 120
            // loaded: 0.25, ceil(25) = 25, times 0.005 gives 0.125.
            onLoadingProgress.Invoke(Mathf.Ceil(loadedRatio * 100.0f) * 0.005f);
        }

        /// <summary>
        /// Second half of progress
        /// </summary>
        /// <param name="progress">Total progressed.</param>
        void OnUnpackProgress(float progress)
        {
            // Unpack fills the second half, with progress expected in 0..1. For 0.5: ceil(25)
            // times 0.01 is 0.25, plus 0.5 gives 0.75. Progress 1 gives 1.0.
            onLoadingProgress.Invoke(0.5f + Mathf.Ceil(progress * 50.0f) * 0.01f);
        }

        #endregion

        #region Back buttons

        public void OnReturnFromPlayBtn()
        {
            ReturnToPreviousScene();
        }

        public void OnErrorReturnBtn()
        {
            ReturnToPreviousScene();
        }

        public void OnDismissPassword()
        {
            ReturnToPreviousScene();
        }

        #endregion

        #region Handlers

        void HandlePlayManagerReady()
        {
            HideAllScreen();
            playScreen.SetActive(true);
            onboardingScreen.SetActive(true);

			StatusBarController.DisplayStatusBar(false);
            currentState = ScreenState.Play;
        }

        /// <summary>
        /// Called when fetching the model online was a success.
        /// </summary>
        void HandleFetchSuccess()
        {

            // Without a model fetcher, the descriptor already held from LoadPlayScene is kept.
            if (fetchManager.modelFetcher != null)
            {
                modelDescriptor = fetchManager.modelFetcher.modelDescriptor;
            }

            // No pack fetcher means only metadata arrived. Otherwise the pack is on disk and is
            // unpacked; onUnpackComplete then leads to the play screen.
            if (fetchManager.packFetcher == null)
            {
                HandleFetchModelMetadata(modelDescriptor);
            }
            else
            {

                PlayerPrefs.SetString("lastModelId", modelDescriptor.id);
                playManager.modelName = modelDescriptor.title;

                // The unlocked status is written back into the stored metadata file, so the saved
                // copy no longer reads as locked.
                if (modelDescriptor.status == "locked")
                {
                    modelDescriptor.status = "unlocked";

                    StorageManager.SaveTextFile(
                        StorageManager.GetModelPath(StorageManager.GetModelKey(modelDescriptor.id)),
                        "metadata",
                        JsonUtils.Serialize(modelDescriptor)
                    );
                }

                unpackerManager.Engage(StorageManager.GetPackPath(StorageManager.GetPackKey(modelDescriptor.packId)), modelDescriptor.id);
                playManager.IsProVersion = !modelDescriptor.freemium;
            }

            if (isScanned)
            {
                analyser.TrackScanSuccess(modelDescriptor.id);
            }
            
            HandleSnapshotLoad(modelDescriptor);
        }

        /// <summary>
        /// Called when fetching has failed.
        /// </summary>
        /// <param name="err">Error.</param>
        void HandleFetchError(FetchManager.ErrorSource err)
        {
            switch (err)
            {

                case FetchManager.ErrorSource.SUCCESS:
                    break;
                    
                case FetchManager.ErrorSource.QRCODE:
                    ToWrongQRCodeScreen();
                    break;
                    
                case FetchManager.ErrorSource.NETWORK:
                    ToNoNetworkScreen();
                    break;
                    
                case FetchManager.ErrorSource.SERVER:
                    ToSomethingWrongScreen();
                    break;

                case FetchManager.ErrorSource.STORAGE:
                    ToNotEnoughStorageScreen();
                    break;

                case FetchManager.ErrorSource.INCOMPATIBLE:
                    ToSomethingWrongScreen();
                    break;
                    
                case FetchManager.ErrorSource.NOT_FOUND:
                    ToModelNotFoundScreen();
                    break;

                case FetchManager.ErrorSource.REMOVED:
                    ToModelNotFoundScreen();
                    break;

                case FetchManager.ErrorSource.DEFAULT:
                    ToSomethingWrongScreen();
                    break;

                // passwordSubmitted tells a first password prompt from a rejected one. It is never
                // reset, so after one submission every later PASSWORD error shows the
                // wrong-password message.
                case FetchManager.ErrorSource.PASSWORD:
                    if (passwordSubmitted)
                    {
                        HandleWrongPassword();
                    }
                    else
                    {
                        HandlePasswordRequired();
                    }
                    break;

                default:
                    ToSomethingWrongScreen();
                    break;
            }
        }

        void HandleSnapshotLoad(ModelDescriptor modelDescriptor) {

            
            string storedPath = string.Empty;

            // Locally stored models use packKey as the path and show no snapshot; null is passed
            // to the loading UI.
            if (modelDescriptor.storedLocal)
            {
                storedPath = modelDescriptor.packKey;
            }
            else
            {
                storedPath = StorageManager.GetModelPath(modelDescriptor.key);
            }

            byte[] snapshot = null;

            if (modelDescriptor.storedLocal)
            {
                snapshot = null;
            }
            else if (File.Exists(Path.Combine(storedPath, "snapshot_hd")))
            {
                snapshot = StorageManager.ReadBinaryFile(storedPath, "snapshot_hd");
            }
            else
            {
                snapshot = StorageManager.ReadBinaryFile(storedPath, "snapshot");
            }

            Debug.Log(snapshot != null ? snapshot.Length : 0);
            loadingManagerUI.SetLoadingSnapshot(snapshot);
        }

        void HandleUnpack(Bounds bounds)
        {
            ToPlayScreen();
        }

        void HandlePasswordRequired()
        {
            ToPasswordScreen();
            passwordManagerUI.PasswordRequired();
        }

        /// <summary>
        /// Refetches from the same URL with the password. Going through the loading screen first
        /// re-attaches the progress listeners.
        /// </summary>
        void HandleSubmitPassword(string password)
        {
            passwordSubmitted = true;
            ToLoadingScreen();

            string mid = PortalUrlDecoder.ExpressionMID(modelUrl);
            string domain = PortalUrlDecoder.ExpressionDomain(modelUrl);

            StartCoroutine(fetchManager.FetchModel(mid, domain, password));
        }

        public void HandleWrongPassword()
        {
            ToPasswordScreen();
            passwordManagerUI.DisplayWrongPassword();
        }

        public void HandlePasswordSuccess()
        {
            ToLoadingScreen();
        }

        public void HandleSuccessPasswordTimeout() {

            Debug.Log("Conductor >> HandleSuccessPasswordTimeout");

            ToLoadingScreen();
        }

        public void HandleDiscardPassword()
        {
            passwordManagerUI.DiscardPassword();
            ReturnToPreviousScene();
        }

        public void HandleFetchModelMetadata(ModelDescriptor modelDescriptor)
        {

            Debug.Log("Conductor >> HandleFetchModelMetadata >> " + modelDescriptor.title);

            // Metadata arriving while the password screen is up means the password was accepted.
            if (currentState == ScreenState.Password)
            {
                HandlePasswordSuccess();
            }

            HandleSnapshotLoad(modelDescriptor);

        }
        #endregion

        #region Track Share

        void TrackShare()
        {
            analyser.TrackShare(modelDescriptor.id);
        }

        void TrackSharePhoto()
        {
            analyser.TrackSharePhoto(modelDescriptor.id);
        }

        #endregion

        #region Helper Methods

        void ReturnToPreviousScene()
        {
            // Any previous scene other than "Deck", including none recorded, returns to "Scan".
            if (previousSceneName == "Deck")
            {
                SceneManager.LoadScene("Deck");
            }
            else if (previousSceneName == "Scan")
            {
                SceneManager.LoadScene("Scan");
            }
            else
            {
                SceneManager.LoadScene("Scan");
            }
        }

        #endregion 
    }
}
