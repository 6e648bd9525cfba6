/*
 * A toolbar button built on a Grid that shows a label and an icon bound to its own Text and
 * ImageSource properties. The constructor wires a tap handler, which awaits the Click subscribers
 * when there are any and otherwise pops the current page. Setting ImageSource to null hides the
 * icon.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolbarMid : Grid
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ToolbarMid), "", BindingMode.TwoWay);
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ToolbarMid), null, BindingMode.TwoWay);
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public event Func<object, EventArgs, Task> Click;

        public ToolbarMid()
        {
            InitializeComponent();
            // Pointing the child's BindingContext at the control makes the "Text" path resolve
            // against this control rather than an inherited context.
            LblText.BindingContext = this;
            LblText.SetBinding(Label.TextProperty, "Text");
            ImgIcon.BindingContext = this;
            ImgIcon.SetBinding(Image.SourceProperty, "ImageSource");

            this.OnTap(Toolbar_OnTap);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "ImageSource")
            {
                ImgIcon.IsVisible = ImageSource != null;
            }
        }

        public async Task Toolbar_OnTap()
        {
            if (Click != null)
            {
                // With several subscribers, Invoke runs each but returns, and so awaits, only the
                // last one's Task.
                await Click.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // When nothing subscribes to Click, the tap acts as a back button.
                await Navigation.PopAsync();
            }
        }
    }
}
