using Zalrania.App;
using Zalrania.MobileInterop;
using Zalrania.SharedFetcher.Tools;
using Zalrania.Utils.Tools;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;
using System.IO;

public static class SettingsValues {
	static SettingsValues () {
		if (!PlayerPrefs.HasKey ("magicWindowEnabled")) {
			PlayerPrefs.SetInt ("magicWindowEnabled", 0);
		}
		if (!PlayerPrefs.HasKey ("isAutoGazeEnabled")) {
			PlayerPrefs.SetInt ("isAutoGazeEnabled", 0);
		}
		if (!PlayerPrefs.HasKey ("controllerHeight")) {
			PlayerPrefs.SetInt ("controllerHeight", 170);
		}
	}

	public static bool isMagicWindowEnabled {
		get {
			return PlayerPrefs.GetInt ("magicWindowEnabled", 0) == 1;
		}
		set {
			PlayerPrefs.SetInt ("magicWindowEnabled", value ? 1 : 0);
		}
	}

	public static bool isAutoGazeEnabled {
		get {
			return PlayerPrefs.GetInt ("isAutoGazeEnabled", 0) == 1;
		}
		set {
			PlayerPrefs.SetInt ("isAutoGazeEnabled", value ? 1 : 0);
		}
	}

	public static float controllerHeight {
		get {
			return PlayerPrefs.GetInt ("controllerHeight", 170) / 100f;
		}
		set {
			PlayerPrefs.SetInt ("controllerHeight", Mathf.RoundToInt(value * 100));
		}
	}
}

public class SettingsManager : MonoBehaviour {

	public class SettingsEvent : UnityEvent {}
    public Toggle toggleAutoGaze;
    public Text heightText;
    public Sprite toggleOn;
    public Sprite toggleOff;
    public Sprite magicWindowEnabledSprite;
    public Sprite magicWindowDisabledSprite;
    public Sprite autoGazeEnabledSprite;
    public Sprite autoGazeDisabledSprite;
    public GameObject gazeAndGoDescription;
    public Text autoGazeEnabledText;
    public Image autoGazeEnabledImage;

    public QRCodeReader qrCodeReader;

    public SettingsEvent endSettingsScreen = new SettingsEvent();

    public Text pairingCodeText;
    private int heightValue;
    private float buttonTimer;
    private bool alreadyDone;
    private float buttonHoldTimer;
    private bool isDown;
    private bool isPositive;

    void Start () {
        if(File.Exists(StorageManager.oculusGoPairingCodePath))
        {
            if (string.IsNullOrEmpty(File.ReadAllText(StorageManager.oculusGoPairingCodePath)))
            {
                StartCoroutine(GenerateOculusPairingCode());
            }
            else
            {
                pairingCodeText.text = JsonUtils.Deserialize<OculusGoPairingCode>(File.ReadAllText(StorageManager.oculusGoPairingCodePath)).id;
            }
            
        }
        else
        {
            StartCoroutine(GenerateOculusPairingCode());
        }

        toggleAutoGaze.isOn = SettingsValues.isAutoGazeEnabled;

#if UNITY_IOS
		Destroy( heightText.transform.parent.gameObject );
		gazeAndGoDescription.SetActive( false );
#endif

        heightValue = Mathf.RoundToInt(SettingsValues.controllerHeight * 100);
        heightText.text = heightValue.ToString();
    }

    private void Update()
    {
        if (isDown)
        {
            if (((heightValue == 250) && isPositive) || ((heightValue == 100) && !isPositive))
                return;

            buttonTimer += Time.deltaTime;

            if (!alreadyDone)
            {
                heightValue += isPositive ? 1 : -1;
                alreadyDone = true;
            }

            if (buttonTimer > 0.7f)
            {
                buttonHoldTimer += Time.deltaTime;

                if (buttonHoldTimer > 0.07f)
                {
                    heightValue += isPositive ? 1 : -1;
                    buttonHoldTimer = 0;
                }
            }
            heightText.text = heightValue.ToString();
            SettingsValues.controllerHeight = (heightValue / 100f);
        }
    }

    public void UpdateAutoGazeValue (Toggle toggle) {
		SettingsValues.isAutoGazeEnabled = toggle.isOn;
        toggle.targetGraphic.GetComponent<Image>().sprite = toggle.isOn ? toggleOn : toggleOff;

		autoGazeEnabledText.text = toggle.isOn ? "Enabled" : "Disabled";
		autoGazeEnabledImage.sprite = toggle.isOn ? autoGazeEnabledSprite : autoGazeDisabledSprite;
    }

    public void UpdateMagicWindowValue(Toggle toggle)
    {
        PlayerPrefs.SetInt("magicWindowEnabled", toggle.isOn ? 1 : 0);
        SettingsValues.isMagicWindowEnabled = toggle.isOn;
        toggle.targetGraphic.GetComponent<Image>().sprite = toggle.isOn ? toggleOn : toggleOff;
    }

    public void UpdateHeightValue(bool positive)
    {
        isDown = true;
        isPositive = positive;
    }

    public void OnPointerUp () {
		alreadyDone = false;
		isDown = false;
		buttonHoldTimer = 0;
		buttonTimer = 0;
        heightText.text = heightValue.ToString();
        SettingsValues.controllerHeight = (heightValue / 100f);
    }

    public void CloseSettings()
    {
        StatusBarController.DisplayStatusBar(true);
        gameObject.SetActive(false);
        qrCodeReader.shouldScan = true;
        endSettingsScreen.Invoke();
    }

    public void OpenSettings()
    {
        StatusBarController.DisplayStatusBar(true);
        gameObject.SetActive(true);
        qrCodeReader.shouldScan = false;
    }

    // OnClick function from Cardboard SDK button.
    public void OpenGetCardboardLink()
    {
        Application.OpenURL("https://vr.google.com/cardboard/get-cardboard/");
    }
    public IEnumerator GenerateOculusPairingCode()
    {
        Debug.Log("Get Pairing Code");
        string url = DeviceInfo.GetDefaultEndpointDomain() + "/api/model/sync/code";
        WebRequest www = new WebRequest(url);
        www.SetRequestHeader("Content-Type", "application/json");
        www.SetRequestHeader(FetchManager.requestTokenName, FetchManager.requestTokenValue);
        www.SetRequestHeader("x-device-name", SystemInfo.deviceModel);

        www.onError.AddListener((message, responseCode, textData) =>
        {
            Debug.Log("Get oculus go pairing code failed. HTTP error : " + responseCode);
        });

        www.onSuccess.AddListener((message, responseCode, textData) =>
        {
            OculusGoPairingCode pairingCode = JsonUtils.Deserialize<OculusGoPairingCode>(textData);

            pairingCodeText.text = pairingCode.id;

            File.WriteAllText(StorageManager.oculusGoPairingCodePath, JsonUtils.Serialize(pairingCode));

            FetchManager fetchManager = new FetchManager();
            StartCoroutine(fetchManager.UpdateModelsListCoroutine(DeviceInfo.GetDefaultEndpointDomain()));
        });

        yield return www.Send();
    }
}
