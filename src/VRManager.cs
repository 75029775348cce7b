/*
 * While in magic-window mode, the phone's gyroscope aims the camera; this also switches XR between
 * no device and Cardboard. ToggleVR starts LoadDevice, waits at least half a second of real time,
 * then waits until LoadDevice raises isCoroutineFinished, and only then sets the stereo
 * separation. LoadDevice turns cameraPivot to the current gyro heading and zeroes the camera's own
 * local position and rotation. The static instance refers to the latest VRManager to run Awake.
 */
using System.Collections;
using Zalrania.Utils.Tools;
using UnityEngine;
using UnityEngine.XR;

public class VRManager : MonoBehaviour
{
    #region Fields

    public Camera mainCam;
    public Transform cameraPivot;
    public Transform vrUiPivot;

    public GameObject magicWindowCanvas;
    public static bool isMagicWindowEnabled = true;

    public Quaternion cameraYOffset;
    public static VRManager instance;

    private bool isVREnabled = false;
    private bool isCoroutineFinished;

    public bool IsVREnabled
    {
        get { return isVREnabled; }
        set { isVREnabled = value; }
    }

    #endregion

    #region Methods

    #region MonoBehaviour

    private void Awake()
    {
        Input.gyro.enabled = true;
        StatusBarController.InitStatusBarVisibility();
        mainCam = Camera.main;
        instance = this;
    }

    private void Update()
    {
        if (isMagicWindowEnabled)
        {
            // Only the camera's local rotation follows the gyro; cameraPivot supplies the heading
            // that LoadDevice set.
            mainCam.transform.localRotation = GyroInputAngle(Input.gyro.attitude);
        }
    }

    #endregion
    
    public IEnumerator ToggleVR(bool toggleOn, bool isMagicWindow, bool isFirstTime = false)
    {
        isCoroutineFinished = false;

        StartCoroutine(LoadDevice(toggleOn, isMagicWindow, isFirstTime));

        yield return new WaitForSecondsRealtime(.5f);

        while (!isCoroutineFinished)
            yield return null;

        Camera.main.stereoSeparation = 0.022f;
    }

    private IEnumerator LoadDevice(bool toggleOn, bool isMagicWindow, bool isFirstTime = false)
    {
        // The yaw of the inverted gyro orientation turns the pivot, with 180 degrees added in
        // magic-window mode.
        var currentGyro = Quaternion.Inverse(GyroInputAngle(Input.gyro.attitude));
        if (isMagicWindow)
        {
            XRSettings.LoadDeviceByName("None");
            cameraPivot.localRotation = Quaternion.Euler(0, 180 + currentGyro.eulerAngles.y, 0);
            StereoscopyManager.DisableSteroscopy();
        }
        else
        {
            XRSettings.LoadDeviceByName("Cardboard");
            cameraPivot.localRotation = Quaternion.Euler(0, currentGyro.eulerAngles.y, 0);
        }

        // XRSettings.LoadDeviceByName takes effect on the next frame, so XR is enabled only after
        // this yield.
        yield return null;

        StatusBarController.DisplayStatusBar(false);
        XRSettings.enabled = true;
        mainCam.fieldOfView = 60;
        isMagicWindowEnabled = isMagicWindow;

        Camera.main.transform.localPosition = Vector3.zero;
        Camera.main.transform.localRotation = Quaternion.Euler(0, 0, 0);

        isVREnabled = toggleOn;

        yield return null;

        isCoroutineFinished = true;
    }



    /// <summary>
    /// Multiplies a 90 degree turn about X before the raw attitude and a 180 degree turn about Z
    /// after it. Update and LoadDevice both use this conversion, so their angles agree.
    /// </summary>
    public static Quaternion GyroInputAngle(Quaternion q)
    {
        return Quaternion.Euler(90f, 0f, 0f) * q * Quaternion.Euler(0f, 0f, 180f);
    }

    #endregion
}
