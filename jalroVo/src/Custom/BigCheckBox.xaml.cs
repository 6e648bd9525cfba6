/*
 * A large tappable checkbox made of an image and a label, where tapping either part flips
 * IsChecked. The IsChecked setter holds the visual state: it stores the value, recolors the label,
 * swaps the image and raises CheckedChanged, and it does this only when the value actually
 * changes. Text is bound to the label.
 */
using System;
using System.Threading.Tasks;
using _jalroVo;
using _jalroVo.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BigCheckBox : StackLayout
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(BigCheckBox), false);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BigCheckBox), string.Empty);

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
        
        public BigCheckBox()
        {
            InitializeComponent();
            Label.BindingContext = this;
            Label.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(Text));
            Label.OnTap(OnTap);
            Image.OnTap(OnTap);
        }

        private async Task OnTap()
        {
            // Goes through the property setter, so the colors, image and event update along with
            // the value.
            IsChecked = !IsChecked;
        }

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                // Assigning the value it already holds, such as true on a checked box, changes
                // nothing and raises no event.
                if (IsChecked != value)
                {
                    // Only assignments through this property run these steps; a binding or a
                    // direct SetValue on IsCheckedProperty stores the value without them.
                    SetValue(IsCheckedProperty, value);
                    Label.TextColor = value ? Colore.Giallo : Colore.Bianco;
                    Image.Source = value ? "of_yellow.png" : "on_white.png";
                    CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
                }
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
