// etc1.bin layout (little-endian), read into TexFormat / KubTexture:
//  i16 version (1) | u32 textureCount
//  textureCount * KubTexture: u32 length | u8 isAlpha | i32 pixelSize
//  textureCount * length bytes: ETC1 blocks (8 bytes per 4x4 block, rows of blocks from the top), a pixelSize square;
//  an alpha texture has its alpha as a second ETC1 image (in red) below the colour one, pixelSize x 2*pixelSize.
// Texture i becomes the mainTexture of every material whose KubMaterial.texture is i.
using System.Collections;
using System.IO;
using UnityEngine;

namespace Zalrania.Unpack.Generation
{
	public class TexParser : ScriptableObject
	{
		public uint offset = 0;

		public PostTexParseEvent onPostTexParse = new PostTexParseEvent();
		public TextureProgressEvent onTextureProgress = new TextureProgressEvent();

		private bool useTex;
		private KubFormat kub;
		private Material[] materials;
		private Texture2D[] textures;

		public void Initialize(bool useTex)
		{
			this.useTex = useTex;
			kub = null;
			materials = null;
			textures = null;
		}

		public void PreParse(KubFormat kub, Material[] materials)
		{
			this.kub = kub;
			this.materials = materials;
			ApplyTextures();
		}

		public IEnumerator Parse(byte[] texData)
		{
			if (useTex)
			{
				TexFormat tex = new TexFormat();
				using (BinaryReader br = new BinaryReader(new MemoryStream(texData)))
				{
					tex.version = br.ReadInt16();
					tex.textureCount = br.ReadUInt32();
					tex.textures = new KubTexture[tex.textureCount];
					for (int i = 0; i < tex.textures.Length; i++)
					{
						tex.textures[i] = new KubTexture { length = br.ReadUInt32(), isAlpha = br.ReadBoolean(), pixelSize = br.ReadInt32() };
					}

					Texture2D[] parsed = new Texture2D[tex.textureCount];
					for (int i = 0; i < parsed.Length; i++)
					{
						KubTexture kubTexture = tex.textures[i];
						parsed[i] = new Texture2D(kubTexture.pixelSize, kubTexture.isAlpha ? 2 * kubTexture.pixelSize : kubTexture.pixelSize, TextureFormat.ETC_RGB4, false);
						parsed[i].name = "Texture" + i;
						parsed[i].LoadRawTextureData(br.ReadBytes((int)kubTexture.length));
						parsed[i].Apply();

						onTextureProgress.Invoke((i + 1f) / parsed.Length);
						yield return null;
					}
					textures = parsed;
				}
				Debug.Log("TexParser >> Parse >> " + textures.Length + " textures");
				ApplyTextures();
			}

			onTextureProgress.Invoke(1f);
			onPostTexParse.Invoke();
		}

		private void ApplyTextures()
		{
			if (textures == null || materials == null)
			{
				return;
			}

			for (int i = 0; i < materials.Length; i++)
			{
				int texture = kub.materials[i].texture;
				if (texture >= 0 && texture < textures.Length && i != kub.opaqueColorMaterial && i != kub.alphaColorMaterial)
				{
					materials[i].mainTexture = textures[texture];
				}
			}
		}
	}
}
