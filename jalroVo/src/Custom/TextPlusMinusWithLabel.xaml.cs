/*
 * Builds a grid control that pairs a title label with an entry and plus/minus buttons. Its Title,
 * Text and Keyboard bindable properties are bound to those parts in the constructor. Entry text
 * changes and button clicks are raised again as the control's own events, so the owner decides
 * what plus and minus do. ToDecimal and Validate both read Text and ignore the control while it is
 * hidden.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TextPlusMinusWithLabel : Grid, IViewWithLabel
	{
		/// <summary>
		/// Raised with the entry, not this control, as sender.
		/// </summary>
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler PlusClicked;
		public event EventHandler MinusClicked;

		public TextPlusMinusWithLabel ()
		{
			InitializeComponent();

			// Each child's binding context is the control itself, so the property paths below
			// resolve against its bindable properties.
			Label.BindingContext = this;
			Label.SetBinding(Xamarin.Forms.Label.TextProperty, "Title");

			Entry.BindingContext = this;
			Entry.SetBinding(Xamarin.Forms.Entry.TextProperty, "Text");

			Entry.BindingContext = this;
			Entry.SetBinding(InputView.KeyboardProperty, "Keyboard");

			Entry.TextChanged += Entry_TextChanged;
			this.BtnPlus.Click += BtnPlus_Click;
			this.BtnMinus.Click += BtnMinus_Click;
		}

		async Task BtnMinus_Click(object sender, EventArgs e)
		{
			MinusClicked?.Invoke(sender, e);
		}

		async Task BtnPlus_Click(object sender, EventArgs e)
		{
			PlusClicked?.Invoke(sender, e);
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
		public static readonly BindableProperty RequiredProperty = BindableProperty.Create("Required", typeof(bool), typeof(NumericWithLabel), true);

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

		/// <summary>
		/// A hidden control gives null, so its value counts as absent rather than read from stale
		/// text.
		/// </summary>
		public decimal? ToDecimal()
		{
			if (!IsVisible)
				return null;

			return this.Text.ToDecimal();
		}

		public static readonly BindableProperty MinProperty = BindableProperty.Create("Min", typeof(decimal), typeof(NumericWithLabelAndCalc), 0m);
		public static readonly BindableProperty MaxProperty = BindableProperty.Create("Max", typeof(decimal), typeof(NumericWithLabelAndCalc), 0m);

		public decimal Min
		{
			get { return (decimal)GetValue(MinProperty); }
			set { SetValue(MinProperty, value); }
		}
		public decimal Max
		{
			get { return (decimal)GetValue(MaxProperty); }
			set { SetValue(MaxProperty, value); }
		}

		/// <summary>
		/// Signals failure by throwing an Exception with a localized message; a hidden control
		/// always passes.
		/// </summary>
		public void Validate()
		{
			if (!IsVisible)
				return;

			// An empty entry fails only when Required, which defaults to true; an empty optional
			// entry skips the remaining checks.
			if (this.Required && this.Text.IsEmpty())
				throw new Exception(_jalroVo.Properties.Testo.inserire_un_valore.FormatWith(Title));

			if (!this.Text.IsEmpty())
			{
				var num = this.Text.ToDecimal();

				if (num == null)
					throw new Exception(_jalroVo.Properties.Testo.errore_valore_non_valido);

				// Min and Max both 0, their defaults, turn off the range check. With Min 1 and Max
				// 10, text converting to 12 throws, and 10 passes because the bounds are
				// inclusive.
				if (Min != 0 || Max != 0)
					if (num < Min || num > Max)
						throw new Exception(_jalroVo.Properties.Testo.inserire_un_valore_tra.FormatWith(Title, Min, Max));
			}
		}


		private void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextChanged?.Invoke(sender, e);
		}
	}
}
