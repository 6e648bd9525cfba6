/*
 * Android renderer for the custom Forms button, registered through ExportRenderer. When an element
 * attaches, it lowers the native minimum width and applies gravity from HorizontalTextAlignment,
 * and later changes to that property reapply it through OnElementPropertyChanged. AlignmentHelper
 * supplies the mapping from TextAlignment to GravityFlags that the gravity step uses.
 */
using _jalroVo.Custom;
using Android.Content;
using System.ComponentModel;
using Xamarin.Forms;
using AndroidX.AppCompat.Widget;
using Android.Widget;
using Android.Util;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Content.Res;
using Xamarin.Forms.Platform.Android.AppCompat;
using Xamarin.Forms.Platform.Android;
using Button = Xamarin.Forms.Button;
using TextAlignment = Xamarin.Forms.TextAlignment;

[assembly: ExportRenderer(typeof(_jalroVo.Custom.Button), typeof(_jalroVo.Droid.Custom.ButtonRenderer))]

namespace _jalroVo.Droid.Custom
{
	/// <summary>
	/// Maps the Forms HorizontalTextAlignment onto native gravity for _jalroVo.Custom.Button.
	/// </summary>
	public class ButtonRenderer : Xamarin.Forms.Platform.Android.AppCompat.ButtonRenderer
    {
        public ButtonRenderer(Context context) : base(context) { }

        /// <summary>
        /// The cast assumes this renderer is only attached to _jalroVo.Custom.Button; any other
        /// element type throws here.
        /// </summary>
        public new _jalroVo.Custom.Button Element => (_jalroVo.Custom.Button)base.Element;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            // NewElement is null when the renderer is being detached, so there is nothing to
            // configure.
            if (e.NewElement == null)
                return;

            // Lowers the minimum width so short buttons are not widened
            Control.SetMinWidth(1);
            // TextView and View keep separate minimum widths, so both are set.
            Control.SetMinimumWidth(1);

            SetHorizontalTextAlignment();
            SetImageAlignment();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);


            // Only the two custom properties are handled here; every other property is left to the
            // base renderer call above.
            if (e.PropertyName == _jalroVo.Custom.Button.HorizontalTextAlignmentProperty.PropertyName)
                SetHorizontalTextAlignment();
            else if (e.PropertyName == _jalroVo.Custom.Button.ImageAlignmentProperty.PropertyName)
                SetImageAlignment();
        }

        /// <summary>
        /// Assigning Gravity replaces both axes, which is why every result from the helper carries
        /// a vertical component.
        /// </summary>
        void SetHorizontalTextAlignment() =>
            Control.Gravity = Element.HorizontalTextAlignment.ToHorizontalGravityFlags();

        void SetImageAlignment() { }

    }

    public static class AlignmentHelper
    {
        /// <summary>
        /// Uses absolute Left and Right rather than Start and End, so alignment does not mirror in
        /// right-to-left layouts. Example: End gives Right | CenterVertical, while Start and any
        /// value not listed fall to Left | CenterVertical.
        /// </summary>
        public static GravityFlags ToHorizontalGravityFlags(this TextAlignment alignment)
        {
            switch (alignment)
            {
                case TextAlignment.Center:
                    return GravityFlags.Center;

                case TextAlignment.End:
                    return GravityFlags.Right | GravityFlags.CenterVertical;

                case TextAlignment.Start:
                default:
                    return GravityFlags.Left | GravityFlags.CenterVertical;
            }
        }
    }
}
