/*
 * Shows rows in a popup for picking one, with a case-insensitive search over each row's ToString
 * text when the list has more than ten rows. A pick resets every row's IsSelected flag, marks the
 * chosen row, closes the popup and then awaits any ItemSelected handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using _jalroVo.Lista;

namespace _jalroVo.Popup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListaSelezioneSingola : Custom.PopupPage
	{
		IRighe RigheLista;

		public ListaSelezioneSingola(string title, IRighe righe, IRiga rigaSelezionata = null)
		{
			InitializeComponent();

			LblTitolo.Text = title;
			if (title.IsEmpty())
				LblTitolo.IsVisible = false;

			ViewTop.OnTap(ViewTop_Tap);
			TxtCerca.TextChanged += TxtCerca_TextChanged;

			RigheLista = righe;
			Lista.ItemsSource = RigheLista;
			Lista.SelectionMode = ListViewSelectionMode.Single;
			// Eleven rows show the search box; ten or fewer hide it.
			TxtCerca.IsVisible = RigheLista.Count > 10;

			if (rigaSelezionata != null && rigaSelezionata != null)
			{
				rigaSelezionata.IsSelected = true;
				Lista.SelectedItem = rigaSelezionata;
			}

			// Subscribing after the preselection keeps setting SelectedItem above from closing the
			// popup at once.
			Lista.ItemSelected += Lista_ItemSelected;
		}


		private void TxtCerca_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Clearing the search restores the full list.
			if (e.NewTextValue.IsEmpty())
			{
				Lista.ItemsSource = RigheLista;
				return;
			}

			var txt = e.NewTextValue;
			var righeFiltrate = new List<IRiga>();
			foreach (IRiga riga in RigheLista)
			{
				if (riga.ToString().ContainsIgnoreCase(txt))
					righeFiltrate.Add(riga);
			}
			Lista.ItemsSource = righeFiltrate;
		}

		public event Func<object, RigaSelezionataEventArgs, System.Threading.Tasks.Task> ItemSelected;
		private async void Lista_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Flags are reset across the full list, so rows hidden by a filter are cleared too.
			foreach (var r in RigheLista.OfType<IRiga>())
			{
				r.IsSelected = false;
			}

			var rigaSelezionata = (e.SelectedItem as IRiga);
			if (rigaSelezionata != null)
				rigaSelezionata.IsSelected = true;

			// The popup closes before handlers run.
			await PopPopupAsync();
			if (ItemSelected != null)
				await ItemSelected(this, new RigaSelezionataEventArgs(rigaSelezionata, e.SelectedItemIndex));
		}

		/// <summary>
		/// Tapping the top area closes the popup without raising ItemSelected.
		/// </summary>
		private async System.Threading.Tasks.Task ViewTop_Tap()
		{
			await PopPopupAsync();
		}
	}
}
