/*
 * A labelled number field: the XAML's Label shows Title and its Entry edits Text, both bound to
 * this control, and the Entry's TextChanged is passed on. ToDecimal and ToInt read the value.
 * Validate throws an Exception with a localized message when a visible field is required but
 * empty, not a number, or out of range.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NumericWithLabel : Grid, IViewWithLabel
	{
		public event EventHandler<TextChangedEventArgs> TextChanged;

		public NumericWithLabel()
		{
			InitializeComponent();

			// Binding the inner views to this control lets Title and Text be set from outside;
			// Entry.Text binds two-way by default, so typing updates Text.
			Label.BindingContext = this;
			Label.SetBinding(Xamarin.Forms.Label.TextProperty, "Title");

			Entry.BindingContext = this;
			Entry.SetBinding(Xamarin.Forms.Entry.TextProperty, "Text");

			// The sender passed on is the inner Entry, not this control.
			Entry.TextChanged += (sender, e) => TextChanged?.Invoke(sender, e);
		}

		public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(NumericWithLabel), "");

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(NumericWithLabel), "");

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// Required defaults to true, so an optional field must set it to false.
		/// </summary>
		public static readonly BindableProperty RequiredProperty = BindableProperty.Create("Required", typeof(bool), typeof(NumericWithLabel), true);

		public bool Required
		{
			get { return (bool)GetValue(RequiredProperty); }
			set { SetValue(RequiredProperty, value); }
		}

		public static readonly BindableProperty MinProperty = BindableProperty.Create("Min", typeof(decimal), typeof(NumericWithLabel), 0m);
		public static readonly BindableProperty MaxProperty = BindableProperty.Create("Max", typeof(decimal), typeof(NumericWithLabel), 0m);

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
		/// A hidden field reads as null, like an empty one.
		/// </summary>
		public decimal? ToDecimal()
		{
			if (!IsVisible)
				return null;

			return this.Text.ToDecimal();
		}

		public int? ToInt()
		{
			if (!IsVisible)
				return null;

			return this.Text.ToInt();
		}

		public void Validate()
		{
			if (!IsVisible)
				return;

			if (this.Required && this.Text.IsEmpty())
				throw new Exception(_jalroVo.Properties.Testo.inserire_un_valore.FormatWith(Title));

			if (!this.Text.IsEmpty())
			{
				// Example: Min 0 and Max 100 with Text 150 fails the range check. Min -5 and Max 0
				// still check -5 to 0, since only both bounds at zero skip the check.
				var num = this.Text.ToDecimal();

				// A null result from ToDecimal is reported as an invalid value.
				if (num == null)
					throw new Exception(_jalroVo.Properties.Testo.errore_valore_non_valido);

				// Both bounds at zero means no range check.
				if (Min != 0 || Max != 0)
					if (num < Min || num > Max)
						throw new Exception(_jalroVo.Properties.Testo.inserire_un_valore_tra.FormatWith(Title, Min, Max));
			}
		}
	}
}
