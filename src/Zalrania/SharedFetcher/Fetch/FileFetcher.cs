/*
 * Runs one GET download of downloadUrl as a coroutine. Download configures a FetcherWebRequest
 * with an optional timeout, an auth token header, a password header and a device info header. It
 * subscribes the private Handle methods to that request's size, progress, success and error
 * events, then advances the request's Send enumerator once per end of frame. Each handler stores
 * the latest size, progress, code, text or data in the public fields before forwarding to the
 * matching public delegate, so a caller can listen or read the fields after the coroutine ends.
 */
namespace Zalrania.SharedFetcher.Fetch
{
	using System.Collections;
	using UnityEngine;
	using UnityEngine.Events;
	using Zalrania.SharedFetcher.Descriptors;
	using Zalrania.SharedFetcher.Tools;
	
	public class FileFetcher
	{

		// -->> PUBLIC
		public readonly string downloadUrl = string.Empty;
		
		public ulong requestSize;
		public ulong requestProgress;

		public long requestCode;
		public string requestText		= string.Empty;
		public byte[] requestData;

		public readonly bool isZipped;

		/// <summary>
		/// Initialised to empty delegates so the handlers can invoke them without a null check;
		/// callers attach with +=.
		/// </summary>
		public UnityAction<float, float> onDownloadProgress 	= delegate{};
		public UnityAction<string, long, string, byte[]> onDownloadSuccess	= delegate{};
		public UnityAction<string, long, string, byte[]> onDownloadError 	= delegate{};

		/* Constructor */

		public FileFetcher(string pUrl, bool pIsZipped=false)
		{
			downloadUrl = pUrl;
			isZipped = pIsZipped;
		}
		
		/* Handling */

		private void HandleDownloadSize(ulong size)
		{
			Debug.Log("FileFetcher >> HandleDownloadTotalSize >> " + size);

			requestSize = size;

			// Reports zero progress against the new total so a listener can reset its display
			// before byte counts arrive.
			onDownloadProgress(0, requestSize);
		}

		private void HandleDownloadProgress(ulong progress)
		{
			Debug.Log("FileFetcher >> HandleDownloadProgress >> " + progress);

			requestProgress = progress;

			onDownloadProgress(progress, requestSize);
		}

		private void HandleDownloadSuccess(string url, long code, string text, byte[] data)
		{
			Debug.Log("FileFetcher >> HandleDownloadSuccess >> " + code);

			requestCode = code;
			requestText = text;
			requestData = data;
			
			onDownloadSuccess(url, code, text, data);
		}

		private void HandleDownloadError(string url, long code, string text, byte[] data)
		{
			Debug.Log("FileFetcher >> HandleDownloadError >> " + code);

			requestCode = code;
			requestText = text;
			requestData = data;
			
			onDownloadError(url, code, text, data);
		}
		
		/* Process */

		public IEnumerator Download(string password="", float timeout=0)
		{	
			// An empty url never creates a request: the error path fires at once with code 0, a
			// JSON-shaped message and null data.
			if(downloadUrl == string.Empty)
			{
				this.HandleDownloadError(string.Empty, 0, "{\"code\": \"0\", \"message\": \"Empty url\", \"name\": \"\", \"status_code\": 0}", null);
				yield break;
			}

			FetcherWebRequest www = new FetcherWebRequest(downloadUrl, "GET");

			// A timeout of 0 means no timeout. Any other value is measured by FetcherWebRequest in
			// summed frame time.
			if(timeout != 0) www.SetTimeout(true, timeout);
			// The token header is sent only when both its name and its value are non-empty.
			if(FetchManager.requestTokenName != string.Empty && FetchManager.requestTokenValue != string.Empty) www.SetRequestHeader(FetchManager.requestTokenName, FetchManager.requestTokenValue);
			www.SetRequestHeader("Accept-Encoding", "identity, gzip");
			if(password != string.Empty) www.SetRequestHeader("password", password);
			
			www.EnableProgression(true, HandleDownloadSize, HandleDownloadProgress);

			string deviceInfo = SystemInfo.deviceModel + ";" + SystemInfo.operatingSystem + ";" + FetchManager.requestVersionIdentifier;
		
			// Parentheses are stripped from the whole string, so "Model (A);OS 1 (64bit);v"
			// becomes "Model A;OS 1 64bit;v".
			www.SetRequestHeader("X-Device-Info", deviceInfo.Replace("(", string.Empty).Replace(")", string.Empty));

			www.onSuccess.AddListener(this.HandleDownloadSuccess);
			www.onError.AddListener(this.HandleDownloadError);

			// Send is stepped by hand rather than yielded. Its own yielded values are discarded,
			// and this coroutine yields once per step instead.
			IEnumerator sending = www.Send();
			while(sending.MoveNext())
			{
				yield return new WaitForEndOfFrame();
			}

		}

	}
}
