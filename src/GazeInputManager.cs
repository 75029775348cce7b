/*
 * Each frame while SettingsValues.isAutoGazeEnabled is set, Gaze compares the main camera's
 * forward direction with a stored reference direction. While the view stays within 5 degrees and
 * no finger touches the screen, beforeAutoGazeTimer grows and fills reticleBorder. Once the timer
 * reaches autoGazeDuration, onGaze fires and the timer, fill and reference reset. Turning away or
 * touching resets them at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class GazeInputManager : MonoBehaviour {
    public float beforeAutoGazeTimer;
    public float delayBeforeAutoGaze = 1f;
    public float autoGazeDuration = 2f;
    public Image reticleBorder;
    public UnityEvent onGaze = new UnityEvent();
    private float gazeTime;
    private Gyroscope gyro;
    private Vector3 previousForward;
    public float GazeTime { 
        get{ 
            return gazeTime;
        }
        set{
            gazeTime = value;
        }
    }
    void Start()
    {
        previousForward = Camera.main.transform.forward;
    }
    void Update () {
        if (SettingsValues.isAutoGazeEnabled)
        {
            Gaze();    
        }
    }

    private void Gaze () {
        // The reference is not updated while the view holds steady, so slow drift is measured
        // against where the dwell began.
        if (Vector3.Angle(previousForward, Camera.main.transform.forward) < 5f)
        {
            if (Input.touchCount == 0)
            {
                if (beforeAutoGazeTimer < autoGazeDuration)
                {
                    beforeAutoGazeTimer += Time.deltaTime;
                    // Example with the defaults: a timer of 1.5 gives (1.5 - 1) / (2 - 1) = 0.5.
                    // During the first second the value is below zero, so the border shows as
                    // empty.
                    reticleBorder.fillAmount = (beforeAutoGazeTimer - delayBeforeAutoGaze) / (autoGazeDuration - delayBeforeAutoGaze);
                }
                else if (beforeAutoGazeTimer >= autoGazeDuration)
                {
                    Debug.Log("gazed !!");
                    onGaze.Invoke();
                    // Rebasing on the current direction makes the next dwell start from where the
                    // user is now looking.
                    previousForward = Camera.main.transform.forward;
                    beforeAutoGazeTimer = 0f;
                    reticleBorder.fillAmount = 0f;
                }
            }
            else
            {
                previousForward = Camera.main.transform.forward;
                reticleBorder.fillAmount = 0f;
                beforeAutoGazeTimer = 0f;
            }
        }
        else
        {
            previousForward = Camera.main.transform.forward;
            reticleBorder.fillAmount = 0f;
            beforeAutoGazeTimer = 0f;
        }
    }
}
