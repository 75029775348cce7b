/*
 * Wraps one UnityWebRequest. The constructor builds it; callers then add headers, a timeout and
 * progress listeners, and drive Send as a coroutine. Send polls the request once per frame,
 * reporting downloaded bytes and counting elapsed time toward the timeout. It then raises either
 * the success events or the error event with the URL, status code and body. Whatever the outcome,
 * the request is disposed and every listener removed, so an instance serves a single Send.
 */
using Zalrania.App;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace Zalrania.Utils.Tools
{
    public class WebRequest
    {
        /// <summary>
        /// Gates only the Log helper; the constructor's first Debug.Log prints the URL regardless.
        /// </summary>
        public bool verbose;

        private string url = string.Empty;
        private UnityWebRequest www;

        private bool enableTimeout = false;
        private float timeoutDelay = 5.0f;
        /// <summary>
        /// Accumulated from Time.deltaTime in Send, so it measures scaled frame time; with
        /// Time.timeScale at 0 the timeout never fires.
        /// </summary>
        private float elapsedTime = 0.0f;

        private bool enableProgression = false;
        /// <summary>
        /// Zero means the size is not known yet, and HandleProgression keeps looking for it each
        /// frame until a header gives a positive value.
        /// </summary>
        private ulong totalFileSize = 0;

        /// <summary>
        /// Both success events fire for the same response, first with the body as text and then as
        /// raw bytes.
        /// </summary>
        public RequestResponseTextEvent onSuccess = new RequestResponseTextEvent();
        public RequestResponseDataEvent onSuccessData = new RequestResponseDataEvent();
        /// <summary>
        /// Receives code 900 with "No network" when the connection check fails before sending,
        /// otherwise the real HTTP code and body text.
        /// </summary>
        public RequestResponseTextEvent onError = new RequestResponseTextEvent();

        private RequestProgressionDataEvent onTotalSize = new RequestProgressionDataEvent();
        private RequestProgressionDataEvent onProgress = new RequestProgressionDataEvent();
        private UnityEvent onTimeout = new UnityEvent();

        private class RequestProgressionDataEvent : UnityEvent<ulong> { }

        public class RequestResponseTextEvent : UnityEvent<string, long, string> { }
        public class RequestResponseDataEvent : UnityEvent<string, long, byte[]> { }
        public WebRequest(string pUrl, string method = "GET", string bodyData = "")
        {
            Debug.Log(pUrl);

            url = pUrl;

            Log("Creation");
            // Only a PUT with a non-empty body gets an upload handler through UnityWebRequest.Put;
            // any other method, or a PUT with an empty body, takes the else branch and sends no
            // body.
            if (method == "PUT" && bodyData != "" && !String.IsNullOrEmpty(bodyData))
            {
                www = UnityWebRequest.Put(pUrl, bodyData);
            }
            else
            {
                www = new UnityWebRequest(url);
                www.downloadHandler = new DownloadHandlerBuffer();
            }

            // Set after either branch so the plain request built in the else branch carries the
            // requested verb.
            www.method = method;
            elapsedTime = 0.0f;

            Log("Created");
        }

        public void SetRequestHeader(string key, string value)
        {
            www.SetRequestHeader(key, value);
        }

        public void SetTimeout(bool active, float pTimeoutDelay = 5.0f)
        {
            enableTimeout = active;
            timeoutDelay = pTimeoutDelay;
        }

        /// <summary>
        /// Each call adds another listener, so calling it twice runs both callbacks on timeout.
        /// </summary>
        public void SetTimeout(bool active, float pTimeoutDelay, UnityAction OnTimeout)
        {
            SetTimeout(active, pTimeoutDelay);
            onTimeout.AddListener(OnTimeout);
        }

        /// <summary>
        /// The listeners are added even when active is false; they just never fire then.
        /// </summary>
        public void EnableProgression(bool active, UnityAction<ulong> OnTotalSize, UnityAction<ulong> OnProgress)
        {
            enableProgression = active;
            onTotalSize.AddListener(OnTotalSize);
            onProgress.AddListener(OnProgress);
        }

        public IEnumerator Send()
        {
            if (DeviceInfo.HasConnection())
            {
                Log("Sent");
                www.Send();

                // Loops once per frame; a timeout aborts the request, fires onTimeout, disposes
                // and clears listeners, then leaves without raising success or error.
                while (!www.isDone)
                {
                    Log("In Progress");
                    HandleProgression();
                    if (enableTimeout)
                    {
                        elapsedTime += Time.deltaTime;
                        if (elapsedTime >= timeoutDelay)
                        {
                            www.Abort();
                            onTimeout.Invoke();
                            www.Dispose();
                            Destroy();
                            yield break;
                        }
                    }
                    yield return new WaitForEndOfFrame();
                }

                // Any 2xx code is a success, as is code 0 when the request reports no error; a
                // 404, for example, goes to onError with the response body.
                if ((www.responseCode >= 200 && www.responseCode <= 299) || (www.responseCode == 0 && string.IsNullOrEmpty(www.error)))
                {
                    // One more progress report after completion, so listeners see the final byte
                    // count.
                    HandleProgression();
                    Log("Success >> " + www.responseCode);
                    onSuccess.Invoke(url, www.responseCode, www.downloadHandler.text);
                    onSuccessData.Invoke(url, www.responseCode, www.downloadHandler.data);
                }
                else
                {
                    Log("Failure >> " + www.responseCode + " : " + www.downloadHandler.text);
                    onError.Invoke(url, www.responseCode, www.downloadHandler.text);
                }
            }
            else
            {
                onError.Invoke(url, 900, "No network");
            }
            // Reached after success, HTTP failure and the no-network case alike.
            www.Dispose();
            Destroy();
        }

        /// <summary>
        /// While the total size is still 0, looks it up first from the x-goog-stored-content-length
        /// header and then from content-length. Headers read as null until the response arrives, so
        /// the lookup repeats each frame. Once a positive size is stored, onTotalSize fires once,
        /// and onProgress gets the downloaded byte count on every later call.
        /// </summary>
        private void HandleProgression()
        {
            if (enableProgression)
            {
                if (totalFileSize == 0)
                {
                    string goolgeHeader = "x-goog-stored-content-length";
                    string googleMetaData = www.GetResponseHeader(goolgeHeader);
                    if(googleMetaData == null)
                    {
                        googleMetaData = www.GetResponseHeader("content-length");
                    }
                    if (googleMetaData != null && ulong.Parse(googleMetaData) > 0)
                    {
                        totalFileSize = ulong.Parse(googleMetaData);
                        onTotalSize.Invoke(totalFileSize);
                    }
                }

                if (totalFileSize > 0)
                {
                    onProgress.Invoke(www.downloadedBytes);
                }
            }
        }

        /// <summary>
        /// Like HandleProgression, but takes the size only from the x-goog-meta-original-size
        /// header and logs the fraction done; for example, 512 of 2048 bytes logs 0.25.
        /// </summary>
        private void HandleTimeout()
        {
            if (enableProgression)
            {
                if (totalFileSize == 0 && www.GetResponseHeader("x-goog-meta-original-size") != null && ulong.Parse(www.GetResponseHeader("x-goog-meta-original-size")) > 0)
                {
                    totalFileSize = ulong.Parse(www.GetResponseHeader("x-goog-meta-original-size"));
                    onTotalSize.Invoke(totalFileSize);
                }

                if (totalFileSize > 0)
                {
                    Debug.Log("WebRequest >> Download Progress >> " + ((float)www.downloadedBytes / (float)totalFileSize));
                    onProgress.Invoke(www.downloadedBytes);
                }
            }
        }

        /// <summary>
        /// Prints every response header of the current request, but only when a URL was given.
        /// </summary>
        public void LogMetadata()
        {
            if (url != string.Empty)
            {
                Debug.Log("WebRequest >> Loggin Response Metadata >> " + url);
                foreach (KeyValuePair<string, string> item in www.GetResponseHeaders())
                {
                    Debug.Log(item.Key + " : " + item.Value);
                }
            }
        }

        private void Log(string toBeLogged)
        {
            if (verbose)
            {
                Debug.Log("WebRequest [" + url + "] >> " + toBeLogged);
            }
        }

        /// <summary>
        /// Drops every subscriber reference; with the request reference nulled too, the instance
        /// cannot be sent again.
        /// </summary>
        private void Destroy()
        {
            onSuccess.RemoveAllListeners();
            onSuccessData.RemoveAllListeners();
            onTimeout.RemoveAllListeners();
            onTotalSize.RemoveAllListeners();
            onProgress.RemoveAllListeners();
            onError.RemoveAllListeners();

            www = null;
        }
    }
}
