using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Sunshine;
using Zalrania.App;
using Zalrania.Play;
using Zalrania.SharedFetcher.Tools;
using Zalrania.MobileVR;
using Zalrania.MobileInterop;
using Zalrania.Utils.Tools;
using Zalrania.DeepLinker;
using UnityEngine.Events;

namespace Zalrania.Play {
public class PlayManager : MonoBehaviour
{
    public PlayManagerUI playManagerUI;
    [SerializeField]
    private UnpackerManager unpackerManager;
    [SerializeField]
    private Explorer explorer;
    public SunManager sunManager;
    public NativeSharing shareNative;
    public ShakeInputManager shakeInputManager;
    public VRManager vrManager;
    public EscapeButtonManager escapeButtonManager;
    public InputManager padInputManager;
    public TouchInputManager touchInputManager;
    [HideInInspector]
    public UnityEvent onQuit = new UnityEvent();
    [HideInInspector]
    public UnityEvent onShare = new UnityEvent();
    [HideInInspector]
    public UnityEvent onSharePhoto = new UnityEvent();
    [HideInInspector]
    public UnityEvent onPlayManagerReady = new UnityEvent();

    [HideInInspector]
    public bool photoInProgress = false;
    [HideInInspector]
    public bool photoShared = false;

    [HideInInspector]
    public string modelName;

    // PRO VERSION
    bool isProVersion = true;
    public bool IsProVersion{
            set{ 
                isProVersion = value;
                playManagerUI.ManageWatermarkVisibility(isProVersion);
            }
        }

    // SHARING
    string modelUrl = String.Empty;
    public string ModelUrl { 
        set{ 
            modelUrl = value;
        }
    }
    string modelID = String.Empty;
    public string ModelID { 
        set{ 
            modelID = value;
        }
    }
    string lastPhotoPath;

    
    Texture2D photoTexture;

    private void Start()
    {
        playManagerUI.onQuit.AddListener(QuitPlay);
        playManagerUI.onBack.AddListener(GoToPlayMode);
        playManagerUI.onReset.AddListener(ResetModelView);
        playManagerUI.onClay.AddListener(SwitchClayMode);
        playManagerUI.onVRWalk.AddListener(GoToVrWalkMode);
        playManagerUI.onVR.AddListener(LaunchVR);
        playManagerUI.onTour.AddListener(GoToTourMode);
        playManagerUI.onFree.AddListener(GoToFreeMode);
        playManagerUI.onWalk.AddListener(GoToWalkMode);
        playManagerUI.onDragCharacter.AddListener(HandleDrag);
        playManagerUI.onDropCharacter.AddListener(HandleDrop);
        playManagerUI.onTimeChange.AddListener((float val) => { ChangeTime(val); });
        playManagerUI.onShareModel.AddListener(ShareModel);
        playManagerUI.onHelp.AddListener(CheckHelpType);
        playManagerUI.onTakePhoto.AddListener(TakePhoto);
        playManagerUI.onPhotoSaved.AddListener(SavePhoto);
        playManagerUI.onDiscardPhoto.AddListener(DiscardPhoto);
        playManagerUI.onSharePhoto.AddListener(SharePhoto);
        padInputManager.StartPressedEvent.AddListener(CheckHelpType);
        padInputManager.ShortPressEvent.AddListener(CheckHelpClose);
        touchInputManager.onSingleFingerTap.AddListener(CheckHelpCloseTouch);
        Deeplinker.onURLSchemeCaught.AddListener(EscapeVr);
        escapeButtonManager.onEscapePlay.AddListener(QuitPlay);
        escapeButtonManager.onEscapeVr.AddListener(EscapeVr);

        unpackerManager.onUnpackComplete.AddListener((bounds) =>
        {
            Sunshine.Sunshine.Instance.CustomLightBoundsRadius = bounds.extents.magnitude;
            sunManager.ChangeSun();
        });

        explorer.defaultRotation.y = Mathf.Lerp(-70, 70, sunManager.clock / 24);
    }

    public void VrPlay()
    {
        StereoscopyManager.isActive = true;
    }

    public void EnterPlay()
    {
        onPlayManagerReady.Invoke();
        Debug.Log("PlayManager >> Enter Play");
        playManagerUI.ToPlayScreen();
        playManagerUI.SetModelName(modelName);

        explorer.ResetFreePosition(VRManager.isMagicWindowEnabled);
        explorer.ToFree();
        playManagerUI.ToggleVrFree();

        StartCoroutine(vrManager.ToggleVR(true, true, false));
        StartCoroutine(EnterPlayCoroutine());
    }

    public IEnumerator EnterPlayCoroutine(){
        FetchManager fetchManager = new FetchManager();

        StartCoroutine(fetchManager.UpdateModelsListCoroutine(DeviceInfo.GetDefaultEndpointDomain()));

        StartCoroutine(explorer.LongFade(0, 0.5f, 0.5f));
        yield return new WaitForSecondsRealtime(0.5f);
        explorer.ResetFreePosition(true);
    }

    public void EscapeVr()
    {
        Debug.Log("PlayManager >> Disable Cardborad");
        explorer.ResetViewTargetPoint();

        StartCoroutine(vrManager.ToggleVR(true, true, false));
        StartCoroutine(EscapeVrCoroutine());
    }

    public IEnumerator EscapeVrCoroutine()
    {
        StartCoroutine(explorer.LongFade(0, 0.5f, 0.5f));
        yield return new WaitForSecondsRealtime(0.5f);

        explorer.ResetViewTargetFocus();

        if (explorer.GetMode() == Explorer.MODE.TOUR)
        {
            playManagerUI.ToTourScreen();
        }
        else
        {
            playManagerUI.ToPlayScreen();
        }
    }

    void LaunchVR()
    {
        Debug.Log("PlayManager >> LaunchVR");
        explorer.ResetViewTargetPoint();
        StartCoroutine(vrManager.ToggleVR(true, false, false));
        StartCoroutine(LaunchVrCoroutine());
    }

    public IEnumerator LaunchVrCoroutine(){
        StartCoroutine(explorer.LongFade(0, 0.5f, 0.5f));
        yield return new WaitForSecondsRealtime(0.5f);

        explorer.ResetViewTargetFocus();

        playManagerUI.LauchVrOnboarding();

        if (explorer.GetMode() == Explorer.MODE.WALK)
        {
            playManagerUI.ToggleVrWalk();
        }
    }

    void GoToPlayMode()
    {
        Debug.Log("PlayManager >> GoToPlayMode");
        explorer.ToFree();
        playManagerUI.ToggleVrFree();
        playManagerUI.ToPlayScreen();
        TouchInputManager.TeleportEnabled = true;
    }

    void QuitPlay()
    {
        onQuit.Invoke();
        playManagerUI.HandleQuit();
    }

    public void HandleAppReturnFromBackground()
    {
        Debug.Log("PlayManager >> HandleAppReturnFromBackground");
    }

    void ResetModelView()
    {
        Debug.Log("PlayManager >> ResetModelView");
        StartCoroutine(ResetModelCoroutine());
    }

    IEnumerator ResetModelCoroutine()
    {
        StartCoroutine(explorer.LongFade(0, 0.5f, 0.5f));
        explorer.ToFree();
        playManagerUI.ToggleVrFree();
        yield return new WaitForEndOfFrame();
        explorer.ResetFreePosition(VRManager.isMagicWindowEnabled);
    }

    void LaunchAR()
    {
        Debug.Log("PlayManager >> LaunchAR");
        string urlScheme = Interop.zalraniaAR.urlScheme + "://www.modelviewer.example/p/" + modelID;
        Interop.LaunchOrDownloadZalraniaAR(urlScheme);
    }

    void GoToTourMode()
    {
        Debug.Log("PlayManager >> GoToTourMode");
        explorer.ToTour();
        playManagerUI.ToTourScreen();
    }

    void GoToFreeMode()
    {
        Debug.Log("PlayManager >> GoToTourMode");
        explorer.ToFree();
        playManagerUI.ToggleVrFree();
    }

    void GoToWalkMode()
    {
        Debug.Log("PlayManager >> GoToWalkMode");
        playManagerUI.ToggleVrWalk();
        explorer.GenerateCubeMap();
        TouchInputManager.TeleportEnabled = false;
        playManagerUI.ToWalkScreen();
    }

    void GoToVrWalkMode()
    {
        Debug.Log("PlayManager >> GoToVRWalkMode");
        int layerMask = 1 << LayerMask.NameToLayer("ModelTransparent");
        layerMask = ~layerMask;
        RaycastHit[] hits;
        Ray ray = new Ray(Camera.main.transform.position, Vector3.down);
        hits = Physics.RaycastAll(ray, Mathf.Infinity, layerMask);
        if (hits.Length > 0)
        {
            Debug.Log("hit the model");
            explorer.SetVrCapsulePosition();
            explorer.ToWalk();
            playManagerUI.ToggleVrWalk();
        }
        else
        {
            playManagerUI.VrWalkAlert();
        }
    }

    public void CheckHelpCloseTouch(Vector3 vector)
    {
        CheckHelpClose();
    }

    public void CheckHelpClose()
    {
        StartCoroutine(CloseHelpCoroutine());
    }

    public IEnumerator CloseHelpCoroutine()
    {
        yield return new WaitForEndOfFrame();
        if (playManagerUI.vrHelpOpened && !CameraRaycastManager.isOnVrButton)
        {
            CheckHelpType();
        }
    }

    public void CheckHelpType()
    {
        if (VRManager.isMagicWindowEnabled)
        {
            if (explorer.GetMode() == Explorer.MODE.SPIN) 
            {
                playManagerUI.HelpSpin();
            } 
            else if (explorer.GetMode() == Explorer.MODE.TOUR)
            {
                playManagerUI.HelpTour();
            }
            else 
            {
                playManagerUI.HelpWalk();
            }
        }
        else
        {
            string[] sticks = Input.GetJoystickNames();
            Debug.Log("Joystick Names lenght = " + sticks.Length);
            if (sticks.Length <= 0)
            {
                if (explorer.GetMode() == Explorer.MODE.TOUR)
                {
                    playManagerUI.VrHelpTour();
                }
                else
                {
                    playManagerUI.VrHelp();
                }
            }
            else
            {
                if (explorer.GetMode() == Explorer.MODE.SPIN)
                {
                    playManagerUI.VrPadHelpSpin();
                }
                else if (explorer.GetMode() == Explorer.MODE.TOUR)
                {
                    playManagerUI.VrPadHelpTour();
                }
                else
                {
                    playManagerUI.VrPadHelpWalk();
                }

            }
        }
        playManagerUI.ToggleVrHelp();
    }

    public void SwitchClayMode()
    {
        Debug.Log("PlayManager >> SwitchClayMode");
        unpackerManager.SetClayMode(!UnpackerManager.isUsingClay);
        playManagerUI.ToggleVrClay();
        explorer.LerpBackground();
        explorer.GenerateCubeMap();
        Camera.main.transform.hasChanged = true;
    }

    void HandleDrag()
    {
        bool canDrop = explorer.TestDrop(playManagerUI.draggableCharacterUI.dropShadow.transform.position);
        playManagerUI.draggableCharacterUI.dropShadow.alpha = canDrop ? 1 : 0;
    }

    void HandleDrop()
    {
        Debug.Log("PlayManager >> HandleDrop");
        explorer.Drop(playManagerUI.draggableCharacterUI.dropShadow.transform.position);
        TouchInputManager.TeleportEnabled = true;
        playManagerUI.ToggleVrWalk();
        playManagerUI.ToPlayScreen();
    }

    void TakePhoto()
    {
        Debug.Log("PlayManager >> TakePhoto");

        if (!photoInProgress)
        {
            Rect rect = new Rect(0, 0, Screen.width, Screen.height);
            photoInProgress = true;
            TouchInputManager.inputActive = false;

            if (DeviceInfo.CheckPhotosLibraryAvailable())
            {
                playManagerUI.viewLogo();
                StartCoroutine(TakePhotoCoroutine(rect, 1f));
            }
            else
            {
                playManagerUI.HandleErrorPhoto();
                playManagerUI.ToStorageDeniedErrorScreen();
            }
        }
    }

    IEnumerator TakePhotoCoroutine(Rect rect, float ratio)
    {
        Debug.Log("PlayManager >> TakePhotoCoroutine >> " + rect.ToString());

        yield return new WaitForEndOfFrame();
        Camera camera = Camera.main;

        rect.height = rect.height * ratio;
        rect.width = rect.width * ratio;

        photoTexture = new Texture2D(camera.pixelWidth, camera.pixelHeight);
        photoTexture.ReadPixels(rect, 0, 0);
        RemoveAlpha();
        playManagerUI.SetPhotoPanelSprite(photoTexture);
        playManagerUI.Flash();

        yield return null;
    }

    private void RemoveAlpha()
    {
        Color32 pixel;
        for (int x = 0; x < photoTexture.width; x++)
        {
            for (int y = 0; y < photoTexture.height; y++)
            {
                pixel = photoTexture.GetPixel(x, y);
                pixel.a = 255;
                photoTexture.SetPixel(x, y, pixel);
            }
        }
        photoTexture.Apply();
    }

    void SavePhoto()
    {
        byte[] photoBytes = photoTexture.EncodeToPNG();
        Debug.Log("PlayManager >> SavePhoto >> " + photoBytes);
        string fileName = "ZalraniaArPicture_" + DateTime.Now.Ticks + ".png";

        string photosDir = Application.persistentDataPath;
#if UNITY_ANDROID
        AndroidJavaObject externalStorage = new AndroidJavaObject("android.os.Environment");
        AndroidJavaObject pictureExternalStorage = externalStorage.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", externalStorage.GetStatic<string>("DIRECTORY_PICTURES"));
        photosDir = pictureExternalStorage.Call<string>("getAbsolutePath");
        pictureExternalStorage.Dispose();
        externalStorage.Dispose();
#endif

        photosDir = Path.Combine(photosDir, "Zalrania");

        if (!Directory.Exists(photosDir))
        {
            Directory.CreateDirectory(photosDir);
        }
        if (lastPhotoPath != Path.Combine(photosDir, fileName))
        {
            File.WriteAllBytes(Path.Combine(photosDir, fileName), photoBytes);
#if UNITY_IOS
            _SaveImageToPhotoAlbum(Path.Combine(photosDir, fileName));
#endif
        }
        lastPhotoPath = Path.Combine(photosDir, fileName);
        photoTexture = null;

        playManagerUI.currentPhotoSaved = true;

        Debug.Log("PlayManager >> SavePhoto >> Photo Saved");
    }

    private void PhotosLibraryAccessErrorCallback()
    {
        photoInProgress = false;
    }

    [DllImport("__Internal")]
    private static extern void _SaveImageToPhotoAlbum(string imagePath);

    void DiscardPhoto()
    {
        photoInProgress = false;
        TouchInputManager.inputActive = true;
        Debug.Log("PlayManager >> DiscardPhoto");
        photoShared = false;
        playManagerUI.OnPhotoPanelBackBtn();
    }

    void SharePhoto()
    {
        Debug.Log("PlayManager >> SharePhoto");
        photoShared = true;
        shareNative.Share("Hello,\nI took a pic of this model in Augmented Reality. Check it out !", lastPhotoPath, "", modelName + " in VR");
        onSharePhoto.Invoke();
    }

    void ShareModel()
    {
        Debug.Log("PlayManager >> ShareModel");
        shareNative.Share(modelUrl, "", "", "");
        onShare.Invoke();
    }

    void ChangeTime(float value)
    {
        sunManager.ChangeTime(value);
    }
}
}
