/*
 * One static flag, shared app-wide, that starts true and gates toasts.
 */
namespace Zalrania.Play
{
	public static class ToastMenuManager
	{
		public static bool allowToast = true;
	}
}
