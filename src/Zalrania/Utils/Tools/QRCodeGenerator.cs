using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;

namespace Zalrania.Utils.Tools
{
	public class QRCodeGenerator : MonoBehaviour
	{
		public RawImage qrRawImage;
		public Image qrImage;
		public int size = 256;

		public void Display(string url)
		{
			Debug.Log("QRCodeGenerator >> Display >> " + url);
			// The margin is a quiet zone of 2 modules around the code.
			var hints = new Dictionary<EncodeHintType, object> { { EncodeHintType.MARGIN, 2 }, { EncodeHintType.CHARACTER_SET, "UTF-8" } };
			// ZXing can return a matrix larger than size when the text needs more modules. Because
			// of that, the pixels and the texture follow the matrix's own dimensions.
			BitMatrix matrix = new MultiFormatWriter().encode(url, BarcodeFormat.QR_CODE, size, size, hints);

			Color32[] pixels = new Color32[matrix.Width * matrix.Height];
			Color32 black = new Color32(0, 0, 0, 255);
			Color32 white = new Color32(255, 255, 255, 255);
			for (int y = 0; y < matrix.Height; y++)
			{
				for (int x = 0; x < matrix.Width; x++)
				{
					// texture rows go bottom-up
					pixels[(matrix.Height - 1 - y) * matrix.Width + x] = matrix[x, y] ? black : white;
				}
			}
			Texture2D texture = new Texture2D(matrix.Width, matrix.Height);
			texture.SetPixels32(pixels);
			texture.Apply();

			// Components are looked up only when both fields are unset. If one field is assigned,
			// the other stays null.
			if (qrRawImage == null && qrImage == null)
			{
				qrRawImage = GetComponent<RawImage>();
				qrImage = GetComponent<Image>();
			}
			if (qrRawImage != null)
			{
				if (qrRawImage.texture != null) Destroy(qrRawImage.texture);
				qrRawImage.texture = texture;
			}
			if (qrImage != null)
			{
				if (qrImage.sprite != null) { Destroy(qrImage.sprite.texture); Destroy(qrImage.sprite); }
				qrImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			}
		}
	}
}
