/*
 * Extends the Forms button with a loading state that swaps the button for a caller-supplied
 * activity indicator, and adds two bindable alignment properties. SetWaiting must be called before
 * IsLoading is set; until then, setting IsLoading only stores the flag and changes nothing on
 * screen.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
    public class Button : Xamarin.Forms.Button
    {
        bool isLoading;
        ActivityIndicator loadingIndicator;

        /// <summary>
        /// Takes the button's margin and layout options at call time, so the indicator can sit in
        /// the same spot; the indicator starts hidden.
        /// </summary>
        public void SetWaiting(ActivityIndicator loadingIndicator)
        {
            this.loadingIndicator = loadingIndicator;
            loadingIndicator.Margin = this.Margin;
            loadingIndicator.VerticalOptions = this.VerticalOptions;
            loadingIndicator.HorizontalOptions = this.HorizontalOptions;
            loadingIndicator.IsVisible = false;
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                if (loadingIndicator != null)
                {
                    // While loading, the button is hidden and the running indicator is shown in
                    // its place; setting false reverses both.
                    base.IsVisible = !value;
                    loadingIndicator.IsVisible = value;
                    loadingIndicator.IsRunning = value;
                }
            }
        }

        /// <summary>
        /// The defaults are Center for text alignment and End for image alignment.
        /// </summary>
        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Button), TextAlignment.Center);

        public static readonly BindableProperty ImageAlignmentProperty =
            BindableProperty.Create(nameof(ImageAlignment), typeof(TextAlignment), typeof(Button), TextAlignment.End);

        public TextAlignment HorizontalTextAlignment
        {
            get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }

        public TextAlignment ImageAlignment
        {
            get { return (TextAlignment)GetValue(ImageAlignmentProperty); }
            set { SetValue(ImageAlignmentProperty, value); }
        }
    }
}
