using Zalrania.MobileInterop;
using Zalrania.Utils.Tools;
using UnityEngine;
using UnityEngine.Events;

namespace Zalrania.App {
    public class VersionManager : MonoBehaviour {

        public class AppUpdateResponseEvent : UnityEvent<bool> { }

        public AppUpdateResponseEvent onAppUpdateResponse = new AppUpdateResponseEvent();

        public void CheckAppUpdate () {
            if (DeviceInfo.HasConnection ()) {
				string url = DeviceInfo.GetDefaultEndpointDomain() + "/api/version/last/mobile/kubityvr/" + DeviceInfo.AppVersion + "?platform=android&deviceId=" + DeviceInfo.GetDeviceGUID();
                WebRequest www = new WebRequest(url);
                www.onSuccess.AddListener(CheckAppUpdateCallback);
                www.onError.AddListener(CheckAppUpdateCallback);
                StartCoroutine(www.Send());
            } else {
                onAppUpdateResponse.Invoke (true);
            }
        }

        private void CheckAppUpdateCallback (string url, long code, string res) {
            if (code == 200) {
                Debug.Log ("VersionManager >> CheckAppUpdateCallback >> Update required (response code : " + code + ")");
                onAppUpdateResponse.Invoke (false);
                ShowUpdatePopup ();
            } else {
                if (code != 204) {
                    Debug.LogWarning ("VersionManager >> CheckAppUpdateCallback : Issue with /api/version/latest/... request. Response code : " + code + " / Response body : " + res);
                }
                onAppUpdateResponse.Invoke (true);
            }
        }

        private void ShowUpdatePopup () {
			#if(UNITY_ANDROID)
				NativeDialog dialog = new NativeDialog("Update required", "To continue using Zalrania, you must update to the latest version",
					"Update", "Not now");
				dialog.SetUrlString(Interop.zalraniaCardboard.playStoreUrl);
				dialog.init();
            #endif
        }
    }
}
