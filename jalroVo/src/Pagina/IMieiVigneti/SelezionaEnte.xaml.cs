/*
 * Shows the entities stored in the local database, sorted by name and filtered by the search box,
 * and opens a vineyard selection page for the tapped one. Each appearance and each search-text
 * change rebuild the list through the same query. The middle toolbar button pops back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _jalroVo.Lista;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IMieiVigneti
{
	public partial class SelezionaEnte : ContentPage
	{
		/// <summary>
		/// Bound as the list source once in the constructor, so later loads go through Reload
		/// rather than a new ItemsSource.
		/// </summary>
		private ListaEnti ListaEnti = new ListaEnti();

		public SelezionaEnte()
		{
			InitializeComponent();

			ToolbarMid.Text = Properties.Testo.seleziona_ente;
			ToolbarMid.Click += ToolbarMid_Clicked;

			TxtCerca.TextChanged += TxtCerca_TextChanged;
			Lista.ItemsSource = ListaEnti;
			Lista.ItemTapped += Lista_ItemTapped;

			ToolbarTop.RicaricaDati(null, null, null, null);
		}

		private Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
		{
			return Navigation.PopAsync();
		}

		private void TxtCerca_TextChanged(object sender, TextChangedEventArgs e)
		{
			RicaricaLista(false);
		}

		private async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (Lista.SelectedItem == null)
				return;

			var newPage = new SelezionaVigna((Lista.SelectedItem as ItemEnte).Model);
			await Navigation.PushAsync(newPage);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			RicaricaLista(true);
		}

		private void RicaricaLista(bool first)
		{
			using var conn = App.DBConnect();
			var query = conn.Table<Ente>().OrderBy(x => x.RagioneSociale);

			//cerca
			if (TxtCerca.Text.IsNotEmpty())
			{
				string search = TxtCerca.Text.ToLower();
				// Both sides are lowercased, so the match ignores case: "ros" matches "Rossi Srl".
				query = query.Where(x => x.RagioneSociale.ToLower().Contains(search));
				
			}

			var model = query.ToList();

			// The search box is hidden only on the first load with empty text and fewer than ten
			// entities, for example seven.
			if (first && TxtCerca.Text.IsEmpty() && model.Count < 10)
				TxtCerca.HeightRequest = 0;

			//ente specifico in cima
			Ente enteInCima = null;
			// Moved to the top after sorting, if present.
			enteInCima = model.Find(x => x.Id == (int)Ente.Enum.AZIENDA_TEST);
			if(enteInCima != null)
			{
				model.Remove(enteInCima);
				model.Insert(0, enteInCima);
			}
			
			ListaEnti.Reload(model);
		}
	}
}
