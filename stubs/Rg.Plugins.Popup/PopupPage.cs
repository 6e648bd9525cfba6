// Stands in for Rg.Plugins.Popup's PopupPage: a ContentPage shown over the current page, with
// CloseWhenBackgroundIsClicked (set from the popups' XAML).
namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : Xamarin.Forms.ContentPage
    {
        public static readonly Xamarin.Forms.BindableProperty CloseWhenBackgroundIsClickedProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }
    }
}
