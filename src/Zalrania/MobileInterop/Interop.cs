/*
 * Keeps bundle ids, URL schemes and store links for a set of companion apps, and uses them on
 * Android to detect, open or fetch those apps. The static constructor fills the AppInfo entries.
 * CheckEnvironement chooses between dev and release ids, and CheckAppExistance asks the Android
 * PackageManager about that id. LaunchApp rewrites a URL onto the target app's scheme, and
 * DownloadApp opens its Play Store page. LaunchOrDownload chains these: it launches when the
 * package is found and otherwise opens the store.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.XR;

namespace Zalrania.MobileInterop
{
    public static class Interop
    {


        /// <summary>
        /// One value record per app. bundleId is used for release builds, bundleIdDev when
        /// CheckEnvironement is true, and urlScheme becomes the deep-link scheme.
        /// </summary>
        public struct AppInfo
        {
            public string bundleId;
            public string bundleIdDev;
            public string urlScheme;
            public string appStoreUrl;
            public string playStoreUrl;

            public AppInfo(string pBundleId, string pBundleIdDev, string pUrlScheme, string pAppStoreUrl, string pPlayStoreUrl)
            {
                bundleId = pBundleId;
                bundleIdDev = pBundleIdDev;
                urlScheme = pUrlScheme;
                appStoreUrl = pAppStoreUrl;
                playStoreUrl = pPlayStoreUrl;
            }
        }

        public static AppInfo zalraniaMobile;
        public static AppInfo zalraniaAR;
        public static AppInfo zalraniaCardboard;
        public static AppInfo kubitygearvr;
        public static AppInfo zalraniaMirror;

        /// <summary>
        /// Runs once before any Interop member is first used, so every entry is filled before a
        /// check or launch reads it.
        /// </summary>
        static Interop()
        {
            zalraniaMobile = new AppInfo("com.zalrania.player", "com.zalrania.qrvr.dev", "zalrania", "https://itunes.apple.com/us/app/zalrania-play-share-3d-models-in-ar-vr-more/id1012366115", "https://play.google.com/store/apps/details?id=com.zalrania.player");
            zalraniaAR = new AppInfo("com.zalrania.ar", "com.zalrania.ar.dev", "kubityar", "https://itunes.apple.com/us/app/zalrania-ar/id1298049608", "https://play.google.com/store/apps/details?id=com.zalrania.ar");
            zalraniaCardboard = new AppInfo("com.zalrania.kubitycardboard", "com.zalrania.kubitycardboard.dev", "kubitycardboard", "https://itunes.apple.com/us/app/zalrania-vr/id1344930732", "https://play.google.com/store/apps/details?id=com.zalrania.kubitycardboard");
            kubitygearvr = new AppInfo("com.zalrania.kubitygearvr", "com.zalrania.kubitygearvr.dev", "kubitycardboard", "https://itunes.apple.com/us/app/zalrania-vr/id1344930732", "https://play.google.com/store/apps/details?id=com.zalrania.kubitycardboard");
            // LaunchApp reads this entry differently. Its urlScheme becomes a host, its bundleId
            // fills both the ibi and apn parameters, and its appStoreUrl fills isi.
            zalraniaMirror = new AppInfo("com.zalrania.kmir", "com.zalrania.kmir", "mirror-link.example", "1380731185", "");

            Debug.Log("Mobile Interoperability Module v1.0 2018-02-13");
        }

        public static bool ZalraniaMobileExists()
        {
            return CheckAppExistance(zalraniaMobile, CheckEnvironement());
        }

        public static bool ZalraniaARExists()
        {
            return CheckAppExistance(zalraniaAR, CheckEnvironement());
        }

        public static bool ZalraniaCardboardExists()
        {
            return CheckAppExistance(zalraniaCardboard, CheckEnvironement());
        }

        /// <summary>
        /// getPackageInfo returns info for an installed package and throws otherwise, so the result
        /// is true only when it returns a non-null object. Any AndroidJavaException leaves
        /// appExists false, whatever its message.
        /// </summary>
        private static bool CheckAppExistance(AppInfo app, bool isDev)
        {
            bool appExists = false;
            // These wrap Java references and are released by the Dispose calls at the end of the
            // method.
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");

            try
            {
                AndroidJavaObject packageInfo;
                if (isDev)
                {
                    // The 0 is the flags argument of getPackageInfo and asks for no extra package
                    // details.
                    packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", new object[2] { app.bundleIdDev, 0 });
                }
                else
                {
                    packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", new object[2] { app.bundleId, 0 });
                }

                if (packageInfo != null)
                {
                    appExists = true;
                    packageInfo.Dispose();
                }
            }
            catch (AndroidJavaException e)
            {
                //the app doesn't exist
                if (e.Message == "NameNotFoundException")
                {
                    appExists = false;
                }
            }

            // Logs the id actually queried, so dev and release lookups can be told apart.
            if (isDev)
            {
                Debug.Log("Zalrania Interop >> CheckAppExistance >> " + app.bundleIdDev + " : " + appExists.ToString());
            }
            else
            {
                Debug.Log("Zalrania Interop >> CheckAppExistance >> " + app.bundleId + " : " + appExists.ToString());
            }

            packageManager.Dispose();
            ca.Dispose();
            up.Dispose();
            return appExists;
        }

        public static void DownloadZalraniaMobile()
        {
            DownloadApp(zalraniaMobile);
        }

        public static void DownloadZalraniaAR()
        {
            DownloadApp(zalraniaAR);
        }

        public static void DownloadZalraniaCardboard()
        {
            DownloadApp(zalraniaCardboard);
        }

        /// <summary>
        /// Only the Play Store link is read here.
        /// </summary>
        private static void DownloadApp(AppInfo app)
        {
            string url = app.playStoreUrl;

            Debug.Log("Zalrania Interop >> DownloadApp >> " + url);

            Application.OpenURL(url);
        }


        //-----------------
        // LAUNCH EXISTING APP
        //-----------------

        public static void LaunchZalraniaMobile(string url)
        {
            LaunchApp(zalraniaMobile, url);
        }

        public static void LaunchZalraniaAR(string url)
        {
            LaunchApp(zalraniaAR, url);
        }

        public static void LaunchZalraniaCardboard(string url)
        {
            LaunchApp(zalraniaCardboard, url);
        }

        public static void LaunchZalraniaMirror(string url)
        {
            LaunchApp(zalraniaMirror, url);
        }

        private static void LaunchApp(AppInfo app, string url)
        {
            // Entries are matched by urlScheme, so any AppInfo that shares the mirror's scheme
            // also takes this branch.
            if (app.urlScheme == zalraniaMirror.urlScheme)
            {
                // Escaping keeps any ? or & in the incoming URL from breaking the query string it
                // is embedded in.
                string encodedUrl = WWW.EscapeURL(url);
                string newUrl = "https://" + zalraniaMirror.urlScheme + "/?link=" + encodedUrl + "&ibi=" + zalraniaMirror.bundleId + "&isi=" + zalraniaMirror.appStoreUrl + "&apn=" + zalraniaMirror.bundleId + "&efr=1";

                Debug.Log("Zalrania Interop >> LaunchApp >> " + newUrl);
                Application.OpenURL(newUrl);
            }
            else
            {
                string[] tmp = url.Split(new string[] { "://" }, 2, System.StringSplitOptions.None);
                string newUrl = app.urlScheme + "://";
                if (tmp.Length == 1)
                {
                    newUrl = newUrl + tmp[0];
                }
                else
                {
                    newUrl = newUrl + tmp[1];
                }

                Debug.Log("Zalrania Interop >> LaunchApp >> " + newUrl);

                Application.OpenURL(newUrl);
            }
        }

        //-----------------
        // LAUNCH EXISTING APP OR DOWNLOAD IF NOT
        //-----------------

        public static void LaunchOrDownloadZalraniaMobile(string url)
        {
            LaunchOrDownload(zalraniaMobile, url);
        }

        public static void LaunchOrDownloadZalraniaAR(string url)
        {
            LaunchOrDownload(zalraniaAR, url);
        }

        public static void LaunchOrDownloadZalraniaCardboard(string url)
        {
            LaunchOrDownload(zalraniaCardboard, url);
        }

        //-------------------

        public static bool CheckEnvironement()
        {
            bool result = false;
            // True only when this build's own identifier equals the dev id of the first, second or
            // third entry. Every other build queries release ids.
            if (Application.identifier == zalraniaMobile.bundleIdDev || Application.identifier == zalraniaAR.bundleIdDev || Application.identifier == zalraniaCardboard.bundleIdDev)
            {
                result = true;
            }
            return result;
        }

        private static void LaunchOrDownload(AppInfo app, string url)
        {
            // The environment is re-evaluated on each call. A package that is missing, or whose
            // lookup throws, sends the user to the store.
            if (CheckAppExistance(app, CheckEnvironement()))
            {
                LaunchApp(app, url);
            }
            else
            {
                DownloadApp(app);
            }
        }
    }
}
