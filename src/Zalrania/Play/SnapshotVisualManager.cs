using UnityEngine;
using UnityEngine.UI;

namespace Zalrania.Play
{
	public class SnapshotVisualManager : MonoBehaviour
	{
		[SerializeField]
		Image photoImage;

		public void SetPhotoPanelSprite(Texture2D tex)
		{
			Debug.Log("SnapshotVisualManager >> SetPhotoPanelSprite >> " + tex.width + "x" + tex.height);
			if (photoImage == null)
			{
				photoImage = GetComponent<Image>();
			}
			// the previous photo is let go
			if (photoImage.sprite != null) { Destroy(photoImage.sprite.texture); Destroy(photoImage.sprite); }
			// The sprite keeps tex, so the next call destroys tex. Callers should not use it after
			// handing it over.
			photoImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			photoImage.preserveAspect = true;
		}
	}
}
