/*
 * A labelled text field built like NumericWithLabel: the XAML's Label and Entry are bound to
 * Title, Text and Keyboard on this control, and TextChanged is passed on. ToText reads the text,
 * and Validate only checks that a required, visible field is not empty.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TextWithLabel : Grid, IViewWithLabel
	{
		public event EventHandler<TextChangedEventArgs> TextChanged;

		public TextWithLabel()
		{
			InitializeComponent();

			Label.BindingContext = this;
			Label.SetBinding(Xamarin.Forms.Label.TextProperty, "Title");

			Entry.BindingContext = this;
			Entry.SetBinding(Xamarin.Forms.Entry.TextProperty, "Text");
			// Keyboard defaults to Keyboard.Default; setting it on this control changes the
			// Entry's keyboard.
			Entry.SetBinding(InputView.KeyboardProperty, "Keyboard");

			Entry.TextChanged += (sender, e) => TextChanged?.Invoke(sender, e);
		}

		public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(TextWithLabel), "");

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TextWithLabel), "");

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(TextWithLabel), Keyboard.Default);

		public Keyboard Keyboard
		{
			get { return (Keyboard)GetValue(KeyboardProperty); }
			set { SetValue(KeyboardProperty, value); }
		}

		public static readonly BindableProperty RequiredProperty = BindableProperty.Create("Required", typeof(bool), typeof(TextWithLabel), true);

		public bool Required
		{
			get { return (bool)GetValue(RequiredProperty); }
			set { SetValue(RequiredProperty, value); }
		}

		/// <summary>
		/// A hidden field reads as null.
		/// </summary>
		public string ToText()
		{
			if (!IsVisible)
				return null;

			// A visible field returns its text as is, which can be empty rather than null, since
			// Text defaults to an empty string.
			return this.Text;
		}

		public void Validate()
		{
			// A hidden field always passes validation.
			if (!IsVisible)
				return;

			if (this.Required && this.Text.IsEmpty())
				throw new Exception(_jalroVo.Properties.Testo.inserire_un_valore.FormatWith(Title));
		}
	}
}
