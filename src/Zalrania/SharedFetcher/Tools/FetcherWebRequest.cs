/*
 * Wraps a UnityWebRequest in a coroutine that adds a frame-timed timeout, byte progress based on
 * response headers, and gzip decoding of the body, reporting through UnityEvents. Callers set
 * headers, the timeout and progression listeners first, then drive Send, which starts the request,
 * polls once per end of frame and finally invokes onSuccess, onError or onTimeout. Every exit of
 * Send disposes the request, clears all listeners and nulls the inner request, so an instance
 * serves one request and must not be reused.
 */
namespace Zalrania.SharedFetcher.Tools
{
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using Unity.IO.Compression;
	using System;
	using UnityEngine;
	using UnityEngine.Networking;
	using UnityEngine.Events;

	public class FetcherWebRequest
	{
		public bool verbose;

		private UnityWebRequest www;
		private string url				= string.Empty;
		private bool enableTimeout;
		/// <summary>
		/// Used only when enableTimeout is set, in seconds of summed frame time.
		/// </summary>
		private float timeoutDelay		= 5f;
		private float elapsedTime		= 0;
		
		private bool enableProgression;
		/// <summary>
		/// Zero means the total is still unknown; progress events are held back until it is set.
		/// </summary>
		private ulong totalFileSize		= 0;
		
		/* Event */

		public RequestResponseEvent onSuccess 	= new RequestResponseEvent();
		public RequestResponseEvent onError 	= new RequestResponseEvent();

		private RequestProgressionDataEvent onTotalSize = new RequestProgressionDataEvent();
		private RequestProgressionDataEvent onProgress 	= new RequestProgressionDataEvent();
		private UnityEvent 					onTimeout 	= new UnityEvent();

		/* Constructor */

		public FetcherWebRequest(string pUrl, string method = "GET")
		{
			Debug.Log(pUrl);
			this.url		= pUrl;
			this.Log("Creation");
			
			this.www 							= new UnityWebRequest(this.url);

			// Redirects are not followed, so a 3xx response is not in the 2xx range and takes the
			// error branch.
			this.www.redirectLimit 				= 0;
            // The buffered handler keeps the whole body, so both bytes and text are available
            // after completion.
            this.www.downloadHandler 			= new DownloadHandlerBuffer();
			this.www.method 					= method;

			this.elapsedTime 					= 0;

			this.Log("Created");
		}

		public void SetRequestHeader(string key, string value)
		{
			this.www.SetRequestHeader(key, value);
		}

		public void SetTimeout(bool active, float pTimeoutDelay = 5f)
		{
			this.enableTimeout = active;
			this.timeoutDelay = pTimeoutDelay;
		}

		public void SetTimeout(bool active, float pTimeoutDelay, UnityAction OnTimeout)
		{
			this.SetTimeout(active, pTimeoutDelay);
			this.onTimeout.AddListener(OnTimeout);
		}

		public void EnableProgression(bool active, UnityAction<ulong> OnTotalSize, UnityAction<ulong> OnProgress)
		{
			this.enableProgression = active;
			this.onTotalSize.AddListener(OnTotalSize);
			this.onProgress.AddListener(OnProgress);
		}

		public IEnumerator Send()
		{
			// Without reachability nothing is sent, and onError fires with code 900 and "No
			// network".
			if(HasConnection())
			{
				this.Log("Sent");

				this.www.SendWebRequest();

				while(!this.www.isDone)
				{
					this.Log("In Progress");

					this.HandleProgression();

					if(this.enableTimeout)
					{
						// The timeout measures total time since sending, not idle time. A 5 second
						// delay at 60 frames per second is about 300 polls.
						this.elapsedTime += Time.deltaTime;
						if(this.elapsedTime >= this.timeoutDelay)
						{
							// On timeout only onTimeout listeners are called; neither onSuccess
							// nor onError fires.
							this.www.Abort();
							this.onTimeout.Invoke();
							this.www.Dispose();
							this.Destroy();
							yield break;
						}
					}

					yield return new WaitForEndOfFrame();
				}

				// A 2xx code counts as success, and so does code 0 with no error text.
				if((www.responseCode >= 200 && www.responseCode <= 299 ) || (www.responseCode == 0 && string.IsNullOrEmpty(www.error)))
				{

					byte[] data = www.downloadHandler.data;
					string text = null;

					Debug.Log("FetcherWebRequest >> Send >> data size : " + data.Length);

					if(www.GetResponseHeader("content-encoding") == "gzip")
					{
						Debug.Log("FetcherWebRequest >> Send >> GZIP");
					}

					if( www.GetResponseHeader("content-encoding") == "gzip")
					{
						// Decompression runs only when the header says gzip, the body is longer
						// than six bytes and starts with the gzip signature. Otherwise the raw
						// bytes pass through unchanged.
						if(data != null && data.Length > 6 && data[0] == 31 && data[1] == 139)
						{
							using (MemoryStream stream = new MemoryStream(www.downloadHandler.data))
							{
								using (GZipStream unzipper = new GZipStream(stream, CompressionMode.Decompress))
								{
									Debug.Log("FetcherWebRequest >> Send >> Ungzipping the file");

									using (MemoryStream unzipped = new MemoryStream())
									{
										byte[] buffer = new byte[81920];
										int read;
										// Copies in 81920-byte chunks until Read returns 0, then
										// replaces data with the decompressed bytes.
										while((read = unzipper.Read(buffer, 0, buffer.Length)) > 0)
										{
											unzipped.Write(buffer, 0, read);
										}
										data = unzipped.ToArray();
										// Text is decoded here only for unzipped bodies. Otherwise
										// the handler's own text is used below.
										text = System.Text.Encoding.UTF8.GetString(data);
									}
								}
							}
						}
					}

					// A final progression call so listeners see the completed byte count.
					this.HandleProgression();
					this.Log("Success >> " + www.responseCode);
					this.onSuccess.Invoke(this.url, www.responseCode, text ?? www.downloadHandler.text, data);
				}
				else
				{
					this.Log("Failure >> " + www.responseCode + " : " + www.downloadHandler.text);
					// The error path always passes null data; only the response text is kept.
					this.onError.Invoke(this.url, www.responseCode, www.downloadHandler.text, null);
				}
			}
			else
			{		
				this.onError.Invoke(this.url, 900, "No network", null);
			}

			// Reached after success, error or no network. The timeout path disposes and cleans up
			// on its own.
			this.www.Dispose();

			this.Destroy();
			
		}

		private void HandleProgression()
		{

			if(this.enableProgression)
			{
				// The total is looked up once: first the stored-content-length header, then
				// content-length. ulong.Parse throws on a malformed value.
				if(totalFileSize == 0)
				{
					string cloudTotalSize = "x-goog-stored-content-length";

					string storageStringSize = www.GetResponseHeader(cloudTotalSize);
					if(storageStringSize == null) storageStringSize = www.GetResponseHeader("content-length");

					if(storageStringSize != null && ulong.Parse(storageStringSize) > 0)
					{
						totalFileSize = ulong.Parse(storageStringSize);
						this.onTotalSize.Invoke(totalFileSize);
					}
				}
				
				if(this.totalFileSize > 0)
				{
					// Reports raw downloaded bytes; listeners divide by the total they received
					// earlier.
					this.onProgress.Invoke(www.downloadedBytes);
				}
			}
		}

		private void HandleTimeout()
		{
			if(this.enableProgression)
			{
				if(totalFileSize == 0)
				{
					if( www.GetResponseHeader("x-goog-meta-original-size") != null && ulong.Parse(www.GetResponseHeader("x-goog-meta-original-size")) > 0)
					{
						totalFileSize = ulong.Parse(www.GetResponseHeader("x-goog-meta-original-size"));
						this.onTotalSize.Invoke(totalFileSize);
					}
				}
				
				if(this.totalFileSize> 0)
				{
					Debug.Log("WebRequest >> Download Progress >> " + (float)www.downloadedBytes/(float)this.totalFileSize);
					this.onProgress.Invoke(www.downloadedBytes);
				}
			}
		}

		/// <summary>
		/// Must run before Send finishes, because Destroy sets the inner request to null.
		/// </summary>
		public void LogMetadata()
		{
			if(url != string.Empty)
			{
				Debug.Log("WebRequest >> Loggin Response Metadata >> " + this.url);
				foreach(KeyValuePair<string, string> entry in this.www.GetResponseHeaders())
				{
					Debug.Log(entry.Key + " : " + entry.Value);
				}
			}
		}

		private void Log(string toBeLogged)
		{
			if(this.verbose)
			{
				Debug.Log("WebRequest [" + this.url + "] >> " + toBeLogged);
			}
		}

		/// <summary>
		/// Clears every listener so callers' handlers are released once the request is over.
		/// </summary>
		private void Destroy()
		{
			this.onSuccess.RemoveAllListeners();
			this.onTimeout.RemoveAllListeners();
			this.onTotalSize.RemoveAllListeners();
			this.onProgress.RemoveAllListeners();
			this.onError.RemoveAllListeners();
			www = null;
		}

		/* Utils */

		public static bool HasConnection()
		{
			// Checks device reachability only; a reachable state does not prove the server
			// answers.
			if(Application.internetReachability == NetworkReachability.NotReachable)
			{
				return false;
			}

			return true;
		}

		/* Custom Events */

		public class RequestResponseEvent 			: UnityEvent<string, long, string, byte[]>{}
		private class RequestProgressionDataEvent 	: UnityEvent<ulong>{}

	}
}
