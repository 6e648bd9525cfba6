/*
 * Each read of Current resolves the platform ICrossHud through DependencyService.
 */
using _jalroVo.Dependency;
using Xamarin.Forms;

namespace _jalroVo
{
	public static class CrossHud
	{
		public static ICrossHud Current
		{
			get
			{
				return DependencyService.Get<ICrossHud>();
			}
		}
	}
}
