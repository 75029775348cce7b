/*
 * Codes 0 to 5: three kinds, each in a plain and a _DISTORTED form.
 */
namespace Zalrania.Unpack.Generation
{
	// KubMaterial.shader byte of kub.bin
	public enum KubShaderEnum
	{
		NORMAL = 0,
		ALPHA = 1,
		ALPHATEST = 2,
		NORMAL_DISTORTED = 3,
		ALPHA_DISTORTED = 4,
		ALPHATEST_DISTORTED = 5
	}
}
