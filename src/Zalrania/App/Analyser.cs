using Zalrania.SharedFetcher.Tools;
using UnityEngine;

namespace Zalrania.App
{
	/// <summary>
	/// Sends each tracked UI or load event to Analytics under a fixed event name.
	/// </summary>
	public class Analyser : MonoBehaviour
	{
		public FetchManager _FetchManager;
		public UnpackerManager _UnpackerManager;

		/// <summary>
		/// Below zero means no load is being timed. The first progress report of a load sets it,
		/// and a failure or a finished unpack sets it back.
		/// </summary>
		private float loadStartTime = -1;

		/// <summary>
		/// Each call adds another set of handlers, so calling it twice sends every event twice.
		/// </summary>
		public void ObserveEvents()
		{
			if (_FetchManager != null)
			{
				_FetchManager.onSuccess += () => Send("fetch_success");
				_FetchManager.onFailure += (error) =>
				{
					Send("fetch_error", ("error", error.ToString()));
					loadStartTime = -1;
				};
				_FetchManager.onProgress += (progress, total) =>
				{
					if (loadStartTime < 0)
					{
						loadStartTime = Time.time;
						Send("fetch_start");
					}
				};
			}
			if (_UnpackerManager != null)
			{
				_UnpackerManager.onUnpackComplete.AddListener((bounds) =>
				{
					// Duration is 0 when no progress was reported before unpacking.
					Send("unpack_complete", ("size", bounds.size.magnitude), ("duration", loadStartTime < 0 ? 0 : Time.time - loadStartTime));
					loadStartTime = -1;
				});
			}
		}

		public void TrackScanSuccess(string modelId)
		{
			Send("scan_success", ("model_id", modelId));
		}

		public void TrackShare(string modelId)
		{
			Send("share", ("model_id", modelId));
		}

		public void TrackSharePhoto(string modelId)
		{
			Send("share_photo", ("model_id", modelId));
		}

		public static void TrackAllModelBtnPushed() { Send("all_model_btn"); }
		public static void TrackLastModelBtnPushed() { Send("last_model_btn"); }
		public static void TrackPhotoBtnPushed() { Send("photo_btn"); }
		public static void TrackHelpBtnPushed() { Send("help_btn"); }
		public static void TrackShareBtnPushed() { Send("share_btn"); }
		public static void TrackResetBtnPushed() { Send("reset_btn"); }
		public static void TrackClayBtnPushed() { Send("clay_btn"); }
		public static void TrackPhotoShareBtnPushed() { Send("photo_share_btn"); }

		private static void Send(string eventName, params (string, object)[] parameters)
		{
			Analytics.LogEvent(eventName, parameters);
		}
	}
}
