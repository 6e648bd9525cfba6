/*
 * Extends the AutoSuggestBox so it keeps the full ListaAutocomplete and, on each text change,
 * shows only the models of entries whose text contains the typed text.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using dotMorten.Xamarin.Forms;

namespace _jalroVo.Custom
{
	public class AutocompleteBoxed : AutoSuggestBox
	{
		private Lista.ListaAutocomplete<string> _ItemsSourceOriginal;

		public AutocompleteBoxed()
		{
			this.TextChanged += AutocompleteBoxed_TextChanged;
			this.Focused += AutocompleteBoxed_Focused;
		}

		private void AutocompleteBoxed_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
		}

		private void AutocompleteBoxed_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
		{
			// string.Contains is ordinal and case-sensitive; empty text restores every model.
			if (!Extentions.IsEmpty(this.Text))
				base.ItemsSource = _ItemsSourceOriginal.Where(x => x.ToString()?.Contains(this.Text) == true).Select(x => x.Model).ToList();
			else
				base.ItemsSource = _ItemsSourceOriginal.Select(x => x.Model).ToList();
		}

		new public Lista.ListaAutocomplete<string> ItemsSource
		{
			get => _ItemsSourceOriginal;
			set
			{
				_ItemsSourceOriginal = value;
				// Until the text changes, the base control lists the wrappers themselves, not
				// their models.
				base.ItemsSource = _ItemsSourceOriginal;
			}
		}
	}
}
