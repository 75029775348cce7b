/*
 * Drives a loading screen made of a percentage label and a background snapshot that fades in. Each
 * new snapshot replaces the previous one, whose sprite and texture are destroyed first.
 * ResetLoading clears and hides both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalrania.Fetch.UI
{
	public class LoadingManagerUI : MonoBehaviour
	{
		// Elements
		public Image ed_BGImage;
		public Text ed_progress;

		// Internal
		private float lerpTimer;

		public void ResetLoading()
		{
			ed_progress.text = string.Empty;
			if (ed_BGImage.sprite != null) { Destroy(ed_BGImage.sprite.texture); Destroy(ed_BGImage.sprite); }
			ed_BGImage.sprite = null;
			ed_BGImage.gameObject.SetActive(false);
		}

		public void SetProgressValue(float progress)
		{
			// Expects progress in 0..1. F0 rounds to a whole number, so 0.427 becomes 42.7 and
			// shows as 43%.
			ed_progress.text = (progress * 100).ToString("F0") + "%";
		}

		public void SetLoadingSnapshot(byte[] snapshotData)
		{
			// Restarting at zero makes the fade begin from fully transparent, and alpha reaches 1
			// after about one second of frames.
			lerpTimer = 0;

			Texture2D snapshotTex = new Texture2D(4, 4);
			snapshotTex.LoadImage(snapshotData);
			snapshotTex.Compress(true);
			snapshotTex.Apply();

			ed_BGImage.gameObject.SetActive(true);
			StartCoroutine(FadeCoroutine());
			if (ed_BGImage.sprite != null) { Destroy(ed_BGImage.sprite.texture); Destroy(ed_BGImage.sprite); }
			ed_BGImage.sprite = Sprite.Create(snapshotTex, new Rect(0, 0, snapshotTex.width, snapshotTex.height), new Vector2(.5f, .5f));
			ed_BGImage.preserveAspect = true;

			Debug.Log("Set loading snapshot OK");
		}

		IEnumerator FadeCoroutine()
		{
			while (lerpTimer < 1)
			{
				lerpTimer += Time.deltaTime;
				ed_BGImage.color = Color.Lerp(new Color(1f, 1f, 1f, 0f), Color.white, lerpTimer);
				yield return null;
			}
		}
	}
}
