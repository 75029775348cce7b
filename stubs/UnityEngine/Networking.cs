// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest, handlers) and WWW.EscapeURL: HTTP over HttpClient (proxy from env HTTP_PROXY; TLS not rebuilt), file:// read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWW
	{
		const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

		// as Unity: UTF-8 bytes, space → '+', reserved and non-ASCII bytes → %xx (lower-case hex)
		public static string EscapeURL(string s)
		{
			if (s == null) return null;
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				if (b == ' ') sb.Append('+');
				else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
				else sb.Append((char)b);
			}
			return sb.ToString();
		}
	}
}

namespace UnityEngine.Networking
{
	public partial class DownloadHandler : IDisposable
	{
		readonly MemoryStream buffer = new MemoryStream();

		public bool isDone { get; private set; }
		public byte[] data { get { lock (buffer) return buffer.ToArray(); } }

		public string text
		{
			get
			{
				byte[] d = data;
				int skip = d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(d, skip, d.Length - skip);
			}
		}

		internal void Receive(byte[] bytes, int count) { lock (buffer) buffer.Write(bytes, 0, count); }
		internal void Complete() { isDone = true; }
		/// <summary>
		/// Empty in this stub; in Unity, Dispose frees the handler's native buffer.
		/// </summary>
		public void Dispose() { }
	}

	public partial class DownloadHandlerBuffer : DownloadHandler { }

	public partial class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
		public void Dispose() { }
	}

	public partial class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public partial class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }

		public override bool isDone => webRequest.isDone;
	}

	public partial class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		/// <summary>
		/// Only GET and PUT are defined here; Unity also has kHttpVerbPOST, kHttpVerbHEAD,
		/// kHttpVerbCREATE and kHttpVerbDELETE.
		/// </summary>
		public const string kHttpVerbGET = "GET", kHttpVerbPUT = "PUT";

		static readonly Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();

		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		volatile Dictionary<string, string> responseHeaders;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly object sync = new object();
		UnityWebRequestAsyncOperation operation;
		long received;
		volatile bool done, aborted;

		public string url { get; set; }
		public string method { get; set; } = kHttpVerbGET;
		public int redirectLimit { get; set; } = 32;
		public int timeout { get; set; }
		public bool chunkedTransfer { get; set; }
		public bool useHttpContinue { get; set; } = true;
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; } = Result.InProgress;
		public bool isDone => done;
		public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);

		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url;
			this.method = method;
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));

		public void SetRequestHeader(string name, string value)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
			requestHeaders[name] = value;
		}

		public string GetResponseHeader(string name)
		{
			Dictionary<string, string> h = responseHeaders;
			return h != null && h.TryGetValue(name, out string v) ? v : null;
		}

		public Dictionary<string, string> GetResponseHeaders()
		{
			Dictionary<string, string> h = responseHeaders;
			return h == null ? new Dictionary<string, string>() : new Dictionary<string, string>(h, StringComparer.OrdinalIgnoreCase);
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
			operation = new UnityWebRequestAsyncOperation { webRequest = this };
			if (aborted) return operation;
			if (string.IsNullOrEmpty(url)) Finish(Result.ConnectionError, "Cannot connect to destination host", 0);
			else Task.Run(Run);
			return operation;
		}

		[Obsolete("Use SendWebRequest")]
		public UnityWebRequestAsyncOperation Send() => SendWebRequest();

		public void Abort()
		{
			if (done) return;
			aborted = true;
			Finish(Result.ConnectionError, "Request aborted", 0);
			cancel.Cancel();
		}

		public void Dispose()
		{
			// Here this only aborts a request that is still running; Unity's Dispose also disposes
			// the attached download and upload handlers while disposeDownloadHandlerOnDispose and
			// disposeUploadHandlerOnDispose are true, which is their default.
			if (operation != null && !done) Abort();
		}

		void Finish(Result r, string err, long code)
		{
			lock (sync)
			{
				if (done) return;
				result = r;
				error = err;
				responseCode = code;
				downloadHandler?.Complete();
				done = true;
			}
		}

		void Received(byte[] bytes, int count)
		{
			downloadHandler?.Receive(bytes, count);
			Interlocked.Add(ref received, count);
		}

		async Task Run()
		{
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase))
				{
					ReadLocal();
					return;
				}
				HttpClient client = Client(redirectLimit);
				// TLS is not rebuilt: through the proxy (this machine's portal stand-in) https goes as plain http.
				string target = Proxy() != null && url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "http://" + url.Substring(8) : url;
				using HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), target);
				byte[] body = uploadHandler?.data;
				if (body != null) request.Content = new ByteArrayContent(body);
				string contentType = requestHeaders.TryGetValue("Content-Type", out string ct) ? ct : uploadHandler?.contentType ?? (body != null ? "application/octet-stream" : null);
				foreach (KeyValuePair<string, string> h in requestHeaders)
				{
					if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) || request.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
					request.Content ??= new ByteArrayContent(new byte[0]);
					request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				if (contentType != null)
				{
					request.Content ??= new ByteArrayContent(new byte[0]);
					request.Content.Headers.Remove("Content-Type");
					request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
				}
				if (!useHttpContinue) request.Headers.ExpectContinue = false;
				if (chunkedTransfer && request.Content != null) request.Headers.TransferEncodingChunked = true;

				using CancellationTokenSource token = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token);
				if (timeout > 0) token.CancelAfter(TimeSpan.FromSeconds(timeout));
				try
				{
					using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token.Token);
					long code = (long)response.StatusCode;
					Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
					responseCode = code;
					responseHeaders = headers;
					using Stream stream = await response.Content.ReadAsStreamAsync(token.Token);
					byte[] chunk = new byte[65536];
					int n;
					while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, token.Token)) > 0) Received(chunk, n);
					if (redirectLimit > 0 && code >= 300 && code < 400 && response.Headers.Location != null) Finish(Result.ConnectionError, "Redirect limit exceeded", code);
					else if (code >= 400) Finish(Result.ProtocolError, "HTTP/1.1 " + code + " " + response.ReasonPhrase, code);
					else Finish(Result.Success, null, code);
				}
				catch (OperationCanceledException) when (!cancel.IsCancellationRequested)
				{
					Finish(Result.ConnectionError, "Request timeout", 0);
				}
			}
			catch (Exception e)
			{
				Finish(Result.ConnectionError, aborted ? "Request aborted" : Describe(e), 0);
			}
		}

		// local files answer like a server: 200 with the bytes, 404 when missing
		void ReadLocal()
		{
			string path = url.Substring(url.IndexOf("file://", StringComparison.OrdinalIgnoreCase) + 7).Replace("!/", "/");
			path = Uri.UnescapeDataString(path);
			if (!File.Exists(path))
			{
				Finish(Result.ProtocolError, "HTTP/1.1 404 Not Found", 404);
				return;
			}
			byte[] bytes = File.ReadAllBytes(path);
			responseCode = 200;
			responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Content-Length"] = bytes.Length.ToString() };
			Received(bytes, bytes.Length);
			Finish(Result.Success, null, 200);
		}

		static string Describe(Exception e)
		{
			SocketException s = e as SocketException ?? e.InnerException as SocketException;
			if (s != null && (s.SocketErrorCode == SocketError.HostNotFound || s.SocketErrorCode == SocketError.TryAgain || s.SocketErrorCode == SocketError.NoData)) return "Cannot resolve destination host";
			if (e is HttpRequestException || s != null) return "Cannot connect to destination host";
			return e.Message;
		}

		static string Proxy()
		{
			string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY") ?? Environment.GetEnvironmentVariable("http_proxy");
			return string.IsNullOrEmpty(proxy) ? null : proxy;
		}

		// one client per proxy value and redirect setting; the proxy is read from env HTTP_PROXY at each request
		static HttpClient Client(int redirects)
		{
			string proxy = Proxy();
			string key = proxy + "|" + redirects;
			lock (clients)
			{
				if (!clients.TryGetValue(key, out HttpClient client))
				{
					SocketsHttpHandler handler = new SocketsHttpHandler
					{
						AutomaticDecompression = DecompressionMethods.None,
						AllowAutoRedirect = redirects > 0,
						UseCookies = false,
						UseProxy = !string.IsNullOrEmpty(proxy),
					};
					if (redirects > 0) handler.MaxAutomaticRedirections = redirects;
					if (handler.UseProxy) handler.Proxy = new WebProxy(proxy);
					client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
					clients[key] = client;
				}
				return client;
			}
		}
	}
}
