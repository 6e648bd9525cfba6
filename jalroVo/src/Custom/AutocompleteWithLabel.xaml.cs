/*
 * A Grid that pairs a label with an autocomplete box, exposing Title, Text and Required as
 * bindable properties and passing ItemsSource straight through to the inner box. The constructor
 * binds the label to Title and the box's text two-way to Text. ToText and Validate both treat a
 * hidden control as absent.
 */
using System;
using dotMorten.Xamarin.Forms;
using _jalroVo.Lista;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutocompleteWithLabel : Grid, IViewWithLabel
    {
        // Define bindable properties
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(AutocompleteWithLabel), "", BindingMode.TwoWay);
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(AutocompleteWithLabel), "", BindingMode.TwoWay);
        /// <summary>
        /// Required defaults to true, so the field is mandatory unless set otherwise.
        /// </summary>
        public static readonly BindableProperty RequiredProperty =
            BindableProperty.Create(nameof(Required), typeof(bool), typeof(NumericWithLabel), true, BindingMode.TwoWay);

        // Properties
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        public bool Required
        {
            get => (bool)GetValue(RequiredProperty);
            set => SetValue(RequiredProperty, value);
        }
        /// <summary>
        /// This is a plain property, so reads and writes go directly to the inner box and it cannot
        /// be a binding target.
        /// </summary>
        public ListaAutocomplete<string> ItemsSource
        {
            get => Autocomplete.ItemsSource;
            set => Autocomplete.ItemsSource = value;
        }

        public AutocompleteWithLabel()
        {
            InitializeComponent();

            // Pointing BindingContext at this control makes the paths resolve against its own
            // properties rather than an inherited context.
            Label.BindingContext = this;
            Label.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(Title)));
            Autocomplete.BindingContext = this;
            Autocomplete.SetBinding(AutoSuggestBox.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay));
        }

        public string ToText()
        {
            // A hidden control yields null rather than whatever text it still holds.
            if (!IsVisible)
                return null;

            return Text;
        }

        public void Validate()
        {
            if (!IsVisible)
                return;

            // Throws with a message formatted from Title, so callers must catch the exception to
            // report the failure.
            if (Required && Text.IsEmpty())
                throw new Exception(_jalroVo.Properties.Testo.inserire_un_valore.FormatWith(Title));
        }

        public event EventHandler CheckedChanged;
    }
}
