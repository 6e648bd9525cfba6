using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using _jalroVo.Custom;

[assembly: ExportRenderer(typeof(_jalroVo.Custom.ContentPage), typeof(_jalroVo.Droid.Custom.ContentPageRenderer))]

namespace _jalroVo.Droid.Custom
{
	public class ContentPageRenderer : Xamarin.Forms.Platform.Android.PageRenderer
    {
        public ContentPageRenderer(Context context) : base(context) { }

        /// <summary>
        /// Typed view of the element; this throws if the page is not a
        /// _jalroVo.Custom.ContentPage.
        /// </summary>
        public new _jalroVo.Custom.ContentPage Element => (_jalroVo.Custom.ContentPage)base.Element;
    }
}
