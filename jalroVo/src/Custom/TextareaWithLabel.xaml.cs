/*
 * A labelled multi-line text input built on a Grid, exposing Title, Text, Keyboard and Required as
 * bindable properties. The constructor makes the control itself the binding context of its child
 * Label and Editor. Title then drives the label's text, and Text and Keyboard drive the editor.
 * Validate and ToText both skip the control while it is hidden.
 */
using _jalroVo.Properties;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static _jalroVo.Custom.NumericWithLabel;

namespace _jalroVo.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextareaWithLabel : Grid, IViewWithLabel
    {
        #region Bindable properties
        /// <summary>
        /// Each property is registered with two-way binding by default, so outer bindings also
        /// receive changes made inside the control, such as editor edits to Text.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(TextareaWithLabel), "", BindingMode.TwoWay);
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TextareaWithLabel), "", BindingMode.TwoWay);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(TextareaWithLabel), Keyboard.Default, BindingMode.TwoWay);
        public static readonly BindableProperty RequiredProperty = BindableProperty.Create("Required", typeof(bool), typeof(NumericWithLabel), true, BindingMode.TwoWay);
        #endregion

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
        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }

        public event EventHandler CheckedChanged;

        public TextareaWithLabel()
        {
            // InitializeComponent must run first because it creates the Label and Editor from the
            // XAML, and the bindings below refer to them.
            InitializeComponent();

            //Sets the control binding context
            Label.BindingContext = this;
            Label.SetBinding(Xamarin.Forms.Label.TextProperty, "Title");

            Editor.BindingContext = this;
            Editor.SetBinding(Xamarin.Forms.Editor.TextProperty, "Text");

            Editor.BindingContext = this;
            Editor.SetBinding(InputView.KeyboardProperty, "Keyboard");
        }

        public void Validate()
        {
            // A hidden control is never validated, so a required field the user cannot see does
            // not block input.
            if (!this.IsVisible)
                return;
            if (Required && Text.IsEmpty())
                throw new Exception(Testo.inserire_un_valore.FormatWith(Title));
        }

        public string ToText()
        {
            // Returning null rather than the text lets callers tell a hidden field apart from an
            // empty one.
            if (!this.IsVisible)
                return null;
            return Text;
        }

    }
}
