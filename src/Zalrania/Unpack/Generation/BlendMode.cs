/*
 * Blender.Setup groups these into opaque, cutout and transparent render states.
 */
namespace Zalrania.Unpack.Generation
{
	public enum BlendMode
	{
		Opaque,
		Cutout,
		Transparent,
		OpaqueDistorted,
		CutoutDistorted,
		TransparentDistorted,
		OpaqueColor,
		TransparentColor
	}
}
