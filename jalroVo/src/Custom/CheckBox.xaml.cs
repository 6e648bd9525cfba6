/*
 * Wraps the inner check box and label from the XAML so that both read and write this control's own
 * bindable properties: the inner check box binds to IsChecked and the label to Text, and a tap on
 * the label flips IsChecked. Each change to IsChecked, whether from a binding, from code or from a
 * tap, runs OnIsCheckedChanged, which raises CheckedChanged with the new value.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckBox : StackLayout
    {
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        /// <summary>
        /// The change callback here is what raises CheckedChanged, so subscribers hear about
        /// changes from every source, not only from taps on the label.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay, propertyChanged: OnIsCheckedChanged);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBox), "", BindingMode.TwoWay);
        public static readonly BindableProperty IsWhiteProperty = BindableProperty.Create(nameof(IsWhite), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay, propertyChanged: OnIsWhiteChanged);

        public CheckBox()
        {
            // Check and Label are created here, so this call must come before the bindings below
            // use them.
            InitializeComponent();

            // The binding context is this control, so the path "IsChecked" resolves to the
            // property below rather than to the page's context.
            Check.BindingContext = this;
            Check.SetBinding(Xamarin.Forms.CheckBox.IsCheckedProperty, "IsChecked");

            Label.BindingContext = this;
            Label.SetBinding(Xamarin.Forms.Label.TextProperty, "Text");

            Label.OnTap(Label_OnTap);
        }

        private static void OnIsWhiteChanged(BindableObject bindable, object oldValue, object newValue)
        {
           var checkBox = (CheckBox)bindable;

            // Only true recolours the parts; setting false leaves whatever colours they have.
            if ((bool)newValue == true)
            {
                checkBox.Label.TextColor = Color.White;
                checkBox.Check.Color = Color.White;
            }
               
        }

        private static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CheckBox receiver = bindable as CheckBox;

            receiver.CheckedChanged?.Invoke(receiver, new CheckedChangedEventArgs((bool)newValue));
        }


        /// <summary>
        /// Goes through SetValue so that the change callback fires and the inner check box follows
        /// through its binding.
        /// </summary>
        private async Task Label_OnTap()
        {
            SetValue(IsCheckedProperty, !IsChecked);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsWhite
        {
            get { return (bool)GetValue(IsWhiteProperty); }
            set { SetValue(IsWhiteProperty, value); }
        }

        /// <summary>
        /// Hidden gives null whatever the state, so hidden and checked gives null, while visible
        /// and unchecked gives false.
        /// </summary>
        public bool? ToBool()
        {
            if (!IsVisible)
                return null;
            return IsChecked;
        }
    }
}
