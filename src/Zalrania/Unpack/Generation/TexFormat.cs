/*
 * Serializable header for a texture set: a version, a texture count, and for each texture its
 * length, alpha flag and pixel size.
 */
namespace Zalrania.Unpack.Generation {

[System.Serializable]
public sealed class TexFormat {
	public short version = 1;
	public uint textureCount;

	public KubTexture[] textures; 
}

[System.Serializable]
public sealed class KubTexture {
	public uint length; 
	public bool isAlpha;
	public int  pixelSize;
}



}
