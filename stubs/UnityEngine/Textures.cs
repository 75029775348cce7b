// Stand-in for Unity's Texture, Texture2D, RenderTexture and Sprite (engine not rebuilt): pixels kept in memory, PNG/JPEG via Stb.
using System;
using System.IO;

namespace UnityEngine.Rendering
{
	public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
}

namespace UnityEngine
{
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
	public enum TextureFormat
	{
		Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
		RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31,
		PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, EAC_R = 41, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47, ASTC_4x4 = 48
	}
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RFloat = 14, RHalf = 15, R8 = 16, RGB111110Float = 22 }

	public partial class Texture : Object
	{
		protected int m_Width, m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public TextureWrapMode wrapMode { get; set; }
		public virtual Rendering.TextureDimension dimension { get; set; } = Rendering.TextureDimension.Tex2D;
	}

	public partial class Texture2D : Texture
	{
		Color32[] m_Pixels;      // row 0 is the bottom row, as Unity
		byte[] m_Raw;
		public TextureFormat format { get; private set; }
		public int mipmapCount { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			format = textureFormat;
			mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
			Alloc(width, height);
		}

		void Alloc(int w, int h)
		{
			m_Width = Math.Max(0, w); m_Height = Math.Max(0, h);
			m_Pixels = new Color32[m_Width * m_Height];
			m_Raw = null;
		}

		int Index(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0) return -1;
			if (wrapMode == TextureWrapMode.Repeat) { x = ((x % m_Width) + m_Width) % m_Width; y = ((y % m_Height) + m_Height) % m_Height; }
			else { x = Math.Clamp(x, 0, m_Width - 1); y = Math.Clamp(y, 0, m_Height - 1); }
			return y * m_Width + x;
		}
		public Color GetPixel(int x, int y) { int i = Index(x, y); return i < 0 ? default(Color) : (Color)m_Pixels[i]; }
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			m_Pixels[y * m_Width + x] = color;
		}
		public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }
		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length < m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: size of data is too small");
			Array.Copy(colors, m_Pixels, m_Pixels.Length);
		}

		/// <summary>
		/// Apply does nothing here because the pixels live only in memory, whereas in Unity it
		/// uploads pending pixel changes to the GPU.
		/// </summary>
		public void Apply() { }
		/// <summary>
		/// Compress leaves the format and pixels unchanged here, while Unity converts the texture
		/// to a compressed format such as DXT or ETC.
		/// </summary>
		public void Compress(bool highQuality) { }

		// the screen is never drawn by the stand-in renderer: it reads as opaque black
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			int w = (int)source.width, h = (int)source.height;
			for (int y = Math.Max(0, destY); y < Math.Min(m_Height, destY + h); y++)
				for (int x = Math.Max(0, destX); x < Math.Min(m_Width, destX + w); x++)
					m_Pixels[y * m_Width + x] = new Color32(0, 0, 0, 255);
		}

		// raw data: RGBA32/ARGB32/RGB24 of the exact size become pixels; other formats are only kept
		public void LoadRawTextureData(byte[] data)
		{
			m_Raw = (byte[])data.Clone();
			int n = m_Width * m_Height, bpp = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 ? 4 : 0;
			if (bpp == 0 || data.Length < n * bpp) return;
			for (int i = 0; i < n; i++)
			{
				int o = i * bpp;
				m_Pixels[i] = bpp == 3 ? new Color32(data[o], data[o + 1], data[o + 2], 255)
					: format == TextureFormat.ARGB32 ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o])
					: new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
			}
		}
		/// <summary>
		/// Without raw data, this returns four bytes per pixel in RGBA order, bottom row first,
		/// whatever the format; Unity lays the bytes out in the texture's own format, such as three
		/// per pixel for RGB24.
		/// </summary>
		public byte[] GetRawTextureData() { return m_Raw != null ? (byte[])m_Raw.Clone() : ToRgba(false); }

		byte[] ToRgba(bool topFirst)
		{
			var b = new byte[m_Width * m_Height * 4];
			for (int y = 0; y < m_Height; y++)
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[y * m_Width + x];
					int o = ((topFirst ? m_Height - 1 - y : y) * m_Width + x) * 4;
					b[o] = c.r; b[o + 1] = c.g; b[o + 2] = c.b; b[o + 3] = c.a;
				}
			return b;
		}

		// Unity's ImageConversion.LoadImage: PNG or JPEG; false (texture unchanged) on empty or bad data
		public bool LoadImage(byte[] data) { return LoadImage(data, false); }
		/// <summary>
		/// markNonReadable is ignored here, so the pixels stay readable afterwards, whereas in
		/// Unity it frees the CPU copy and later pixel reads fail.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length == 0) return false;
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			if (img == null || img.Width <= 0 || img.Height <= 0) return false;
			format = img.SourceComp == StbImageSharp.ColorComponents.RedGreenBlue || img.SourceComp == StbImageSharp.ColorComponents.Grey ? TextureFormat.RGB24 : TextureFormat.RGBA32;
			Alloc(img.Width, img.Height);
			byte[] d = img.Data;
			for (int y = 0; y < m_Height; y++)
				for (int x = 0; x < m_Width; x++)
				{
					int o = ((m_Height - 1 - y) * m_Width + x) * 4;
					m_Pixels[y * m_Width + x] = new Color32(d[o], d[o + 1], d[o + 2], d[o + 3]);
				}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			if (m_Width == 0 || m_Height == 0) return null;
			using var ms = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WritePng(ToRgba(true), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
			return ms.ToArray();
		}
	}

	public partial class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width; m_Height = height;
			this.depth = depth;
			this.format = format;
		}
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; } = true;
		/// <summary>
		/// Create allocates nothing and always returns true here, whereas Unity creates the GPU
		/// resource and returns whether that succeeded.
		/// </summary>
		public bool Create() { return true; }
	}

	public partial class Sprite : Object
	{
		Sprite() { }
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
			if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
			{
				Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
				return null;
			}
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
		}
	}
}
