using Zalrania.SharedFetcher.Tools;
using System.IO;
using UnityEngine;

namespace Zalrania.App
{
    public static class StorageAccessManager {
        public static bool CheckWritingPermission()
        {
            try
            {
                using (FileStream file = File.OpenWrite(Path.Combine(StorageManager.sharedCachePath, "ZalraniaGo"))) { }
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }

        }

        public static void OpenSettings()
        {
#if UNITY_ANDROID
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                string package = currentActivity.Call<string>("getPackageName");

                using (var uriClass = new AndroidJavaClass("android.net.Uri"))
                using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", package, null))
                using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject))
                {
                    intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                    intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);
                    currentActivity.Call("startActivity", intentObject);
                }
            }

#endif
        }
    }
}
