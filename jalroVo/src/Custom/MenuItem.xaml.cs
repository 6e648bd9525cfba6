/*
 * A tappable menu row on a Grid that shows a text label, an icon and a separator line. Three
 * bindable properties hold those values, and the constructor binds each child view to them, so
 * setting Text, ImageSource or LineVisible updates the row. Taps are passed to an awaitable Click
 * event.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItem : Xamarin.Forms.Grid
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), "", BindingMode.TwoWay);

        /// <summary>
        /// Defaults to true, so the separator shows unless a caller sets it to false.
        /// </summary>
        public static readonly BindableProperty LineVisibleProperty =
            BindableProperty.Create(nameof(LineVisible), typeof(bool), typeof(MenuItem), true, BindingMode.TwoWay);

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(MenuItem), null, BindingMode.TwoWay);

        public event Func<object, EventArgs, Task> Click;

        public MenuItem()
        {
            InitializeComponent();
            // The label's binding context must be this control rather than the inherited page
            // context, or the path nameof(Text) would resolve against the wrong object.
            LblText.BindingContext = this;
            LblText.SetBinding(Label.TextProperty, nameof(Text));

            Line.BindingContext = this;
            Line.SetBinding(VisualElement.IsVisibleProperty, nameof(LineVisible));

            ImgIcon.BindingContext = this;
            ImgIcon.SetBinding(Image.SourceProperty, nameof(ImageSource));


            this.OnTap(OnTap);
        }

        async Task OnTap()
        {
            
            // With no subscriber a tap does nothing; with several handlers, each one runs, but
            // only the Task of the last one is awaited.
            if (Click != null)
            { 
                await Click(this, EventArgs.Empty);
            }
        }

        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }

        public bool LineVisible
        {
            set { SetValue(LineVisibleProperty, value); }
            get { return (bool)GetValue(LineVisibleProperty); }
        }

        public ImageSource ImageSource
        {
            set { SetValue(ImageSourceProperty, value); }
            get { return (ImageSource)GetValue(ImageSourceProperty); }
        }
    }
}
