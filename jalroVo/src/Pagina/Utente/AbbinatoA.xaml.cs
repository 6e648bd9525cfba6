/*
 * Shows every row of the local Ente table in a list, loaded once when the page is built, and pops
 * the page when the toolbar button is clicked.
 */
using _jalroVo.Custom;
using _jalroVo.Lista;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Utente
{
	public partial class AbbinatoA : global::Xamarin.Forms.ContentPage
	{
		ListaEnti ListaEnti = new ListaEnti();

		public AbbinatoA()
		{
			InitializeComponent();
			ToolbarMid.Text = _jalroVo.Properties.Testo.le_mie_aziende;
			ToolbarMid.Click += ToolbarMid_Clicked;

			// The list stays bound to this one ListaEnti field, and later loads go through its
			// Reload.
			Lista.ItemsSource = ListaEnti;
			Lista.ItemTapped += Lista_ItemTapped;
			ReloadLista();
		}

		/*----------------------------------------------------------------------------------*/
		/*----- ===== | IMPOSTAZIONI TOOLBAR MID | ===== --------------------*/
		/*----------------------------------------------------------------------------------*/

		private Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
		{
			return Navigation.PopAsync();
		}

		/*----------------------------------------------------------------------------------*/
		/*------------- ========== | ELENCO ENTI | ========== --------------------------*/
		/*----------------------------------------------------------------------------------*/

		void Lista_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Nothing is selected, so there is no ItemEnte to unwrap.
			if (Lista.SelectedItem == null)
				return;

			Ente ente = (Lista.SelectedItem as ItemEnte).Model;
		}

		void ReloadLista()
		{
			// Reads the whole Ente table with no filter, and ToList materialises all rows.
			SQLite.TableQuery<Ente> listaEnti = App.DBConnect().Table<Ente>();
			List<Ente> enti = listaEnti.ToList();

			ListaEnti.Reload(enti);
		}
	}
}
