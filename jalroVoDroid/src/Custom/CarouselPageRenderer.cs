using Android.Content;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportRenderer(typeof(_jalroVo.Custom.CarouselPage), typeof(_jalroVo.Droid.Custom.CarouselPageRenderer))]

namespace _jalroVo.Droid.Custom
{
	public class CarouselPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.CarouselPageRenderer
    {
        public CarouselPageRenderer(Context context) : base(context)
        {
        }
        /// <summary>
        /// Typed view of the element; this throws if the page is not a
        /// _jalroVo.Custom.CarouselPage.
        /// </summary>
        public new _jalroVo.Custom.CarouselPage Element => (_jalroVo.Custom.CarouselPage)base.Element;
    }
}
