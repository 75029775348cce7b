using System.Collections;
using System.Text.RegularExpressions;
using Zalrania.App;
using Zalrania.SharedFetcher.Descriptors;
using Zalrania.SharedFetcher.Tools;
using Zalrania.MobileInterop;
using Zalrania.Utils.Tools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
#if UNITY_ANDROID            
using UnityEngine.Android;
#endif
using Zalrania.GUI;
#pragma warning disable 0618
namespace Zalrania.Scan
{
    public class ScanConductor : MonoBehaviour
    {
        public const string LAST_MODEL_ID_PLAYER_PREF = "lastModelId";
        private const string ONBOARDING_PREF = "ScanOnboardingsFirst";

        public class ProgressionEvent : UnityEvent<float>
        {
        }

        private enum ScreenState
        {
            Scan,
            NoNetworkError,
            NoCameraError,
            WrongQrcodeError,
            SomethingWrongError,
            StorageError,
            StorageAccessError,
            ModelNotFoundError,
            Error,
            Loading,
            Password,
            Play,
            Onboard,
            Settings
        };
        // Managers

        [Header("Managers objects")]
        public Analyser analyser;

        public ScanManager scanManager;
        public VersionManager versionManager;
        public SettingsManager settingsManager;
        public OnboardingManager onboardingManager;

        public ProgressionEvent onLoadingProgress = new ProgressionEvent();

        // Scan UI Manager
        [Header("UI Managers objects")]
        public ScanManagerUI scanManagerUI;

        // Screens
        [Header("UI screens objects")]
        public GameObject scanScreen;
        public GameObject settingsScreen;
        public GameObject onboardingScreen;
        public GameObject noNetworkScreen;
        public GameObject noCameraScreen;
        public GameObject somethingWrongScreen;
        public GameObject wrongQrcodeScreen;
        public GameObject storageScreen;
        public GameObject storageAccessScreen;
        public GameObject modelNotFoundScreen;
        public GameObject noCameraBackground;

        // Sample Model        
        [Header("Sample Model")]
        public TextAsset sampleModelMetadata;
        public TextAsset sampleModelSnapshot;

        // Private vars
        private ScreenState currentState;
        private bool haveApplicationPaused;

        private float networkCheckingTimer;

        private ModelDescriptor localModelDescriptor;

        private bool cameraAccess = true;
        private bool handlingURlScheme;

        private string toBeFetchedUrl = string.Empty;

        #region Unity Events

        private void Start()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            DeviceInfo.RequestCameraAccess();
            DeviceInfo.RequestPhotosLibraryAccess();

            versionManager.CheckAppUpdate();

            scanManager.qrCodeReader.camUtils.onCameraPermissionDenied.AddListener(ToNoCameraScreen);
            scanManager.qrCodeReader.camUtils.onCameraPermissionGranted.AddListener(() =>
            {
                if (currentState == ScreenState.NoCameraError)
                {
                    ToScanScreen();
                }
            });


            scanManager.onWritingPermissionDenied.AddListener(ToStorageAccessErrorScreen);
            scanManager.onWritingPermissionGranted.AddListener(() =>
            {
                if (currentState == ScreenState.StorageAccessError)
                {
                    ToScanScreen();
                }
            });

            scanManager.qrCodeReader.onQRCodeScanned.AddListener(HandleScan);

            analyser = GameObject.Find("Analyser").GetComponent<Analyser>();

            settingsManager.endSettingsScreen.AddListener(ToScanScreen);
            onboardingManager.endOnboardingScreen.AddListener(ToScanScreen);

            StatusBarController.InitStatusBarVisibility();
            StartCoroutine(DelayedToScanScreen());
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
            cameraAccess = DeviceInfo.CheckCameraAvailable();

            if (currentState == ScreenState.Scan)
            {
                ToScanScreen();
            }

            if (focus && haveApplicationPaused)
            {
                haveApplicationPaused = false;
                switch (currentState)
                {
                    case ScreenState.Scan:
                        ManageLoadModelButtonBehaviour();
                        break;
                    case ScreenState.StorageAccessError:
                        scanManager.CheckWritingPermission();
                        break;
                    default:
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
        #endregion

        #region Screens Management

        private void HideAllScreen()
        {
            scanScreen.SetActive(false);
            settingsScreen.SetActive(false);
            onboardingScreen.SetActive(false);
            noNetworkScreen.SetActive(false);
            noCameraScreen.SetActive(false);
            somethingWrongScreen.SetActive(false);
            storageScreen.SetActive(false);
            modelNotFoundScreen.SetActive(false);
            wrongQrcodeScreen.SetActive(false);
            storageAccessScreen.SetActive(false);
            noCameraBackground.SetActive(false);

            switch (currentState)
            {
                case ScreenState.Scan:
                    scanManager.Pause();
                    break;
                default: break;
            }
        }

        public void ToSettingsScreen()
        {
            HideAllScreen();
            StatusBarController.DisplayStatusBar(false);
            currentState = ScreenState.Settings;
            scanManager.qrCodeReader.shouldScan = false;
            settingsManager.OpenSettings();
        }

        public void ToOnboardingScreen()
        {
            HideAllScreen();
            StatusBarController.DisplayStatusBar(false);
            currentState = ScreenState.Onboard;
            scanManager.qrCodeReader.shouldScan = false;
            onboardingManager.StartOnboarding();
        }

        public IEnumerator DelayedToScanScreen()
        {
            while (DeviceInfo.CheckCameraAvailabilityPending())
            {
                yield return new WaitForEndOfFrame();
            }

            if (DeviceInfo.CheckCameraAvailable())
            {
                ToScanScreen();
            }
            else
            {
                ToNoCameraScreen();
            }
        }

        public void ToScanScreen()
        {
            HideAllScreen();
            handlingURlScheme = false;
            Screen.orientation = ScreenOrientation.Portrait;

            toBeFetchedUrl = string.Empty;
            if (StorageAccessManager.CheckWritingPermission())
            {
                ManageLoadModelButtonBehaviour();
                scanManager.qrCodeReader.shouldScan = true;
                currentState = ScreenState.Scan;
                scanScreen.SetActive(true);
                StatusBarController.DisplayStatusBar(true);

                if (DeviceInfo.CheckCameraAvailable())
                {
                    scanManager.Play();
                }
                else if (!DeviceInfo.CheckCameraAvailabilityPending() && cameraAccess)
                {
                    ToNoCameraScreen();
                }

                noCameraBackground.SetActive(!cameraAccess);

                if (PlayerPrefs.GetInt(ONBOARDING_PREF, 0) == 0)
                {
                    PlayerPrefs.SetInt(ONBOARDING_PREF, 1);
                }
            }
            else
            {
                storageAccessScreen.SetActive(true);
                currentState = ScreenState.StorageAccessError;
            }
        }

        private void ManageLoadModelButtonBehaviour()
        {
            string lastModelId = PlayerPrefs.GetString(LAST_MODEL_ID_PLAYER_PREF);
            if (lastModelId != string.Empty && FetchManager.HasModel(StorageManager.GetModelKey(lastModelId)))
            {
                string descriptor = StorageManager.ReadTextFile(StorageManager.GetModelPath(StorageManager.GetModelKey(lastModelId)), "metadata");
                localModelDescriptor = FetchManager.GetModelDescriptor(StorageManager.GetModelKey(lastModelId));

                if (FetchManager.HasPack(localModelDescriptor.packKey))
                {
                    if (DeviceInfo.HasConnection())
                    {
                        WebRequest testModelUpdate = new WebRequest(localModelDescriptor.host + "/api/model/updated?id=" + localModelDescriptor.id + "&deviceId=" + DeviceInfo.GetDeviceGUID());
                        testModelUpdate.verbose = true;
                        testModelUpdate.SetRequestHeader(FetchManager.requestTokenName, FetchManager.requestTokenValue);
                        testModelUpdate.SetTimeout(true, 4.5f, DisplayLastModelBtn);
                        testModelUpdate.onSuccess.AddListener(ManageReloadBtnVisibilityCallback);
                        testModelUpdate.onError.AddListener((url, code, msg) => { DisplayLastModelBtn();});
                        StartCoroutine(testModelUpdate.Send());
                    }
                    else
                    {
                        DisplayLastModelBtn();
                    }
                }
                else
                {
                    DisplaySampleModelBtn();
                }
            }
            else
            {
                DisplaySampleModelBtn();
            }
		}

        private void ManageReloadBtnVisibilityCallback(string url, long code, string msg)
        {
			Debug.Log("ManageReloadBtnVisibilityCallback >> " + code + " // " + msg);

            UpdatedModel[] updatedModels = JsonUtils.Deserialize<UpdatedModel[]>(msg);

            if (updatedModels != null && updatedModels.Length > 0)
            {
                DisplayLastModelBtn();
            }
            else
            {
                DisplaySampleModelBtn();
            }			
        }

        private void DisplaySampleModelBtn()
        {
            localModelDescriptor = JsonUtils.Deserialize<ModelDescriptor>(sampleModelMetadata.text);
			localModelDescriptor.packKey = Application.streamingAssetsPath + "/DefaultModel";
            DisplayReloadModelBtn(sampleModelSnapshot.bytes, "Sample model");
        }

        private void DisplayLastModelBtn()
        {
            byte[] snapshot = StorageManager.ReadBinaryFile(StorageManager.GetModelPath(localModelDescriptor.key), "snapshot");
            DisplayReloadModelBtn(snapshot, "Previous model");
        }

        private void DisplayReloadModelBtn(byte[] snapshot, string buttonLabel)
        {
            Texture2D texturePreview = new Texture2D(4, 4);
            texturePreview.LoadImage(snapshot);
            texturePreview.Compress(true);
            texturePreview.Apply();

            if (scanManagerUI.m_localModelSnapshot.sprite != null) { Destroy(scanManagerUI.m_localModelSnapshot.sprite.texture); Destroy(scanManagerUI.m_localModelSnapshot.sprite); }
            scanManagerUI.m_localModelSnapshot.sprite = Sprite.Create(texturePreview, new Rect(0, 0, texturePreview.width, texturePreview.height), new Vector2(0.5f, 0.5f));
            scanManagerUI.m_localModelText.text = buttonLabel;
            scanManagerUI.m_localModelBtn.gameObject.SetActive(true);

            scanManagerUI.ModelIsReady();
        }

        public void ToNoNetworkScreen()
        {
            HideAllScreen();
            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            noNetworkScreen.SetActive(true);
            currentState = ScreenState.NoNetworkError;
        }

        public void ToNoCameraScreen()
        {
            HideAllScreen();
            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            cameraAccess = false;
            noCameraScreen.SetActive(true);
            currentState = ScreenState.NoCameraError;
        }

        public void ToWrongQrcodeScreen()
        {
            HideAllScreen();
            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            wrongQrcodeScreen.SetActive(true);
            currentState = ScreenState.WrongQrcodeError;
        }

        public void ToStorageErrorScreen()
        {
            HideAllScreen();
            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            storageScreen.SetActive(true);
            currentState = ScreenState.StorageError;
        }

        public void ToStorageAccessErrorScreen()
        {
            HideAllScreen();
            Screen.orientation = ScreenOrientation.Portrait;
            StatusBarController.DisplayStatusBar(true);
            storageAccessScreen.SetActive(true);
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
            somethingWrongScreen.SetActive(true);
            currentState = ScreenState.SomethingWrongError;
        }

        #endregion

        #region Handle scan

        private void HandleScan(string encodedString)
        {

            UnityEngine.Debug.Log("Conductor >> HandleScan >> " + encodedString + " // " + DeviceInfo.HasConnection());
            Handheld.Vibrate();
            if (DeviceInfo.HasConnection())
            {
                Regex zalraniaMirrorUrlRegex = new Regex(@"(https?:\/\/((dev|test|it|experiments|fusion|preprod|www).)?modelviewer.example)\/p\/([0-9a-zA-Z]+)_([0-9a-zA-Z]+)");
                Regex zalraniaArUrlRegex = new Regex(@"(https?:\/\/((dev|test|it|experiments|fusion|preprod|www).)?modelviewer.example)\/ar\/([0-9a-zA-Z])");
                Regex zalraniaVRUrlRegex = new Regex(@"(https?:\/\/((dev|test|it|experiments|fusion|preprod|www).)?modelviewer.example)\/vr\/([0-9a-zA-Z])");
				Regex zalraniaShortRegex = new Regex(@"(https?:\/\/((dev|test|it|experiments|fusion|preprod|www).)?modelviewer.example)\/p\/([0-9a-zA-Z])");
                toBeFetchedUrl = encodedString;

                if (zalraniaArUrlRegex.IsMatch(toBeFetchedUrl))
                {
                    toBeFetchedUrl = toBeFetchedUrl.Replace("/ar/", "/p/");
                    scanManager.qrCodeReader.shouldScan = true;
                    Interop.LaunchOrDownloadZalraniaAR(toBeFetchedUrl);
                }
                else if (zalraniaVRUrlRegex.IsMatch(toBeFetchedUrl))
                {
                    toBeFetchedUrl = toBeFetchedUrl.Replace("/vr/", "/p/");
                    scanManager.qrCodeReader.shouldScan = true;
                    PlayConductor.LoadPlayScene(toBeFetchedUrl);
                }
                else if (zalraniaMirrorUrlRegex.IsMatch(toBeFetchedUrl))
                {
                    scanManager.qrCodeReader.shouldScan = true;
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

        private void HandleSnapshotLoad(ModelDescriptor modelDescriptor)
        {
            string modelSource = string.Empty;
            if (modelDescriptor.storedLocal)
            {
                modelSource = modelDescriptor.packKey;
            }
            else
            {
                modelSource = StorageManager.GetModelPath(modelDescriptor.key);
            }
            byte[] snapshot;
            if (modelDescriptor.storedLocal)
            {
                snapshot = sampleModelSnapshot.bytes;
            }
            else if (System.IO.File.Exists(System.IO.Path.Combine(modelSource, "snapshot_hd")))
            {
                snapshot = StorageManager.ReadBinaryFile(modelSource, "snapshot_hd");
            }
            else
            {
                snapshot = StorageManager.ReadBinaryFile(modelSource, "snapshot");
            }
        }

        #endregion

        #region Button responses

        public void OnErrorReturnBtn()
        {
            ToScanScreen();
        }

        public void OnLocalModelButton()
        {
            if (localModelDescriptor != null)
            {
                string modelSource = string.Empty;

				modelSource = StorageManager.GetPackPath(localModelDescriptor.packKey);

				Debug.Log("OnLocalModelButton >> " + modelSource);
				StorageManager.LogMeFolder();
				PlayConductor.LoadPlayScene(localModelDescriptor);
            }
            Analyser.TrackLastModelBtnPushed();
        }

        public void OnOpenSettingBtn()
        {
            StorageAccessManager.OpenSettings();
        }

        public void OnAllModelsButton()
        {
            SceneManager.LoadScene("Deck");
            Analyser.TrackAllModelBtnPushed();
        }

        public void OnCallZalraniaAppDeckBtn()
        {
            Interop.LaunchOrDownloadZalraniaMobile("www.modelviewer.example/interrop/com.zalrania.ar");
            Analyser.TrackAllModelBtnPushed();
        }
        #endregion

        #region Handle callbacks from mobile

        public void HandleRequestCameraResponse(string bCameraAccessGranted)
        {
            Debug.Log("Conductor >> HandleRequestCameraResponse >> " + bCameraAccessGranted);
            bool hasCameraAccess = string.Compare(bCameraAccessGranted, "true",true) == 0;
            if (hasCameraAccess)
            {
                ToScanScreen();
            }
            else
            {
                ToNoCameraScreen();
            }
        }


        #endregion

        private void GetUrlScheme()
        {

        }
    }
}
