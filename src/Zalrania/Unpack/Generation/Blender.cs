/*
 * Holds shader slots and sets a material's blend, depth-write, keyword and queue state from a
 * BlendMode.
 */
using UnityEngine;

namespace Zalrania.Unpack.Generation
{
	public static class Blender
	{
		public static Shader shaderDiffuse;
		public static Shader shaderCutOut;
		public static Shader shaderTransparent;
		public static Shader shaderDiffuseDistorted;
		public static Shader shaderCutOutDistorted;
		public static Shader shaderTransparentDistorted;
		public static Shader shaderDiffuseColor;
		public static Shader shaderTransparentColor;
		public static Shader shaderEdges;

		// Render state of Unity's Standard shader modes: Opaque, Cutout, Fade
		public static void Setup(Material material, BlendMode mode)
		{
			// Transparent, TransparentDistorted and TransparentColor blend, and Cutout and
			// CutoutDistorted alpha-test. Every other mode, OpaqueColor included, gets the opaque
			// state.
			bool transparent = mode == BlendMode.Transparent || mode == BlendMode.TransparentDistorted || mode == BlendMode.TransparentColor;
			bool cutout = mode == BlendMode.Cutout || mode == BlendMode.CutoutDistorted;

			material.SetFloat("_Mode", transparent ? 2f : cutout ? 1f : 0f);
			material.SetInt("_SrcBlend", transparent ? 5 : 1); // BlendMode.SrcAlpha : One
			material.SetInt("_DstBlend", transparent ? 10 : 0); // BlendMode.OneMinusSrcAlpha : Zero
			// Blended surfaces don't write depth, so objects behind them still render.
			material.SetInt("_ZWrite", transparent ? 0 : 1);
			SetKeyword(material, "_ALPHATEST_ON", cutout);
			SetKeyword(material, "_ALPHABLEND_ON", transparent);
			// Premultiplied alpha is always off, whatever the mode.
			material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
			// Queue order draws opaque surfaces first, then alpha-tested ones, then blended ones
			// over them.
			material.renderQueue = transparent ? 3000 : cutout ? 2450 : 2000; // Transparent, AlphaTest, Geometry
		}

		private static void SetKeyword(Material material, string keyword, bool on)
		{
			if (on)
			{
				material.EnableKeyword(keyword);
			}
			else
			{
				material.DisableKeyword(keyword);
			}
		}
	}
}
