/*
 * Shows a title label above an autocomplete text box with a QR code tap target, and exposes Title,
 * Text and Required as bindable properties. The constructor binds the label to Title and binds the
 * autocomplete's text two-way to Text, so typing updates Text and setting Text updates the box.
 * Tapping the QR code awaits any QRCodeClicked handler. ToText and Validate treat a hidden control
 * as absent: ToText returns null and Validate skips its check.
 */
using System;
using System.Threading.Tasks;
using dotMorten.Xamarin.Forms;
using _jalroVo;
using _jalroVo.Lista;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace _jalroVo.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AutocompleteWithLabelAndQRCode : Grid, IViewWithLabel
	{
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(AutocompleteWithLabelAndQRCode), "");

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AutocompleteWithLabelAndQRCode), "");

        public static readonly BindableProperty RequiredProperty = BindableProperty.Create(nameof(Required), typeof(bool), typeof(NumericWithLabel), true);

        public event Func<object, EventArgs, Task> QRCodeClicked;

        public event EventHandler CheckedChanged;

        public AutocompleteWithLabelAndQRCode()
        {
            InitializeComponent();
            // The binding context is the control itself, so bindings by property name resolve
            // against Title and Text here rather than against the page's context.
            Label.BindingContext = this;
            Label.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(Title));
            Autocomplete.BindingContext = this;
            // Two-way, so edits in the box flow back into Text, which ToText and Validate read.
            Autocomplete.SetBinding(AutoSuggestBox.TextProperty, nameof(Text), BindingMode.TwoWay);
            QRCode.OnTap(QRCode_OnTap);
        }

        async Task QRCode_OnTap()
        {
            // With no subscriber, the tap does nothing.
            if (QRCodeClicked != null)
            {
                // Awaiting a multicast Func event awaits only the task returned by the last
                // subscriber.
                await QRCodeClicked(this, EventArgs.Empty);
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool Required
        {
            get { return (bool)GetValue(RequiredProperty); }
            set { SetValue(RequiredProperty, value); }
        }

        /// <summary>
        /// Passes straight through to the autocomplete control.
        /// </summary>
        public ListaAutocomplete<string> ItemsSource
        {
            get => Autocomplete.ItemsSource;
            set => Autocomplete.ItemsSource = value;
        }

        public string ToText()
        {
            return IsVisible ? Text : null;
        }

        public void Validate()
        {
            if (!IsVisible) return;

            // A visible required field with empty Text throws, and the message is formatted with
            // Title so the user knows which field to fill; an optional field never throws here.
            if (Required && Text.IsEmpty())
            {
                throw new System.Exception(Properties.Testo.inserire_un_valore.FormatWith(Title));
            }
        }
    }
}
