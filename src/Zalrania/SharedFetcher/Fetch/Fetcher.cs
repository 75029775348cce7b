/*
 * Base for download jobs; Fetch is virtual and empty here. DownloadFile, available to subclasses,
 * stores one file and bumps downloadedFileCounter on success. It also reports progress and records
 * failures in status as an ErrorSource.
 */
namespace Zalrania.SharedFetcher.Fetch
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Text;
	using UnityEngine;
	using UnityEngine.Events;

	public class Fetcher
	{
		public enum ErrorSource
		{
			SUCCESS,
			PASSWORD,
			NETWORK,
			STORAGE,
			INCOMPATIBLE,
			REMOVED,
			NOT_FOUND
		}

		public ErrorSource status = ErrorSource.SUCCESS;

		/// <summary>
		/// These start as empty delegates, so invoking one with no subscriber does nothing rather
		/// than throwing.
		/// </summary>
		public UnityAction onFetchSuccess = delegate{};
		public UnityAction onFetchError = delegate{};
		public UnityAction<float, float> onFetchProgress = delegate{};

		public int totalFileCounter;
		public int downloadedFileCounter;

		protected readonly string password;

		/* Constructor */

		public Fetcher(string password)
		{
			// Null becomes empty, so every download gets a non-null password.
			this.password = password ?? string.Empty;
		}

		/* Process */

		public virtual IEnumerator Fetch()
		{
			yield break;
		}

		// Downloads url into dir/fileName. Only failures change status, so a PASSWORD answer on the metadata stays while the public snapshot still comes in.
		protected IEnumerator DownloadFile(string url, string dir, string fileName, bool isMetadata, bool overwrite)
		{
			string path = Path.Combine(dir, fileName);

			// An existing file counts as downloaded without a request: it reports progress 1 and
			// bumps the counter.
			if(!overwrite && File.Exists(path))
			{
				Debug.Log("Fetcher >> DownloadFile >> Already stored >> " + path);
				this.FileDone();
				yield break;
			}

			FileFetcher fileFetcher = new FileFetcher(url ?? string.Empty);

			fileFetcher.onDownloadProgress += (progress, size) => { this.onFetchProgress(progress, size); };

			fileFetcher.onDownloadSuccess += (downloadUrl, code, text, data) =>
			{
				// Code 0 with no bytes is a network failure; any other successful answer is
				// written, even if empty.
				if(code == 0 && (data == null || data.Length == 0))
				{
					this.Fail(ErrorSource.NETWORK, downloadUrl, code);
				}
				else if(this.Write(path, data ?? new byte[0]))
				{
					this.FileDone();
				}
			};

			fileFetcher.onDownloadError += (downloadUrl, code, text, data) =>
			{
				// Each code maps to one status; anything other than 401, 404 or 410 becomes
				// NETWORK.
				switch(code)
				{
					case 401:
						this.Fail(ErrorSource.PASSWORD, downloadUrl, code);
						// the portal answers with the model's public descriptor: kept so the app can show its title and snapshot
						if(isMetadata && !string.IsNullOrEmpty(text) && this.Write(path, Encoding.UTF8.GetBytes(text))) this.FileDone();
						break;
					case 404:
						this.Fail(ErrorSource.NOT_FOUND, downloadUrl, code);
						break;
					case 410:
						this.Fail(ErrorSource.REMOVED, downloadUrl, code);
						break;
					default:
						this.Fail(ErrorSource.NETWORK, downloadUrl, code);
						break;
				}
			};

			yield return fileFetcher.Download(this.password);
		}

		private bool Write(string path, byte[] data)
		{
			try
			{
				File.WriteAllBytes(path, data);
				return true;
			}
			catch(Exception e)
			{
				Debug.LogError("Fetcher >> DownloadFile >> Cannot write " + path + " >> " + e.Message);
				this.status = ErrorSource.STORAGE;
				return false;
			}
		}

		private void Fail(ErrorSource error, string url, long code)
		{
			Debug.Log("Fetcher >> DownloadFile >> " + error + " (" + code + ") >> " + url);
			// status is never reset to SUCCESS here, so the latest failure sticks: a 404 after a
			// 401 leaves NOT_FOUND.
			this.status = error;
		}

		private void FileDone()
		{
			this.onFetchProgress(1f, 1f);
			this.downloadedFileCounter++;
		}
	}
}
