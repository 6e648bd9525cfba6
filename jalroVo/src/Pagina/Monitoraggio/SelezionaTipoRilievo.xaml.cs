/*
 * Lists the survey types of one category from the database, with an "all" entry on top, and
 * reports each tap through one of two events. The constructor loads the rows before binding the
 * list; a tap on the entry with Id -1 raises the category event, and any other tap raises the type
 * event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Monitoraggio
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelezionaTipoRilievo : ContentPage
	{
		CategoriaRilievo CategoriaRilievo;
		_jalroVo.Lista.ListaTipiRilievo ListaTipiRilievo = new _jalroVo.Lista.ListaTipiRilievo();

		public SelezionaTipoRilievo(CategoriaRilievo categoriaRilievo)
		{
			InitializeComponent ();

			this.CategoriaRilievo = categoriaRilievo;
			ToolbarMid.Text = this.CategoriaRilievo.Descrizione;
			ToolbarMid.ImageSource = this.CategoriaRilievo.Icona;

			ReloadLista();

			Lista.ItemsSource = ListaTipiRilievo;
			Lista.ItemTapped += Lista_ItemTapped;
		}

		async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var tipoRilievo = (e.Item as _jalroVo.Lista.ItemTipoRilievo).Model;
			// Id -1 marks the "all" row built in ReloadLista, so the caller gets the whole
			// category instead.
			if(tipoRilievo.Id == -1)
			{
				CategoriaRilievoSelezionata?.Invoke(this, CategoriaRilievo);
			}
			else
			{
				TipoRilievoSelezionato?.Invoke(this, tipoRilievo);
			}
		}


		void ReloadLista()
		{
			using (var conn = App.DBConnect())
			{
				var tipiRilievo = conn.Table<TipoRilievo>().Where(x => x.IdCategoriaRilievo == CategoriaRilievo.Id).OrderBy(x => x.Ordinamento).ToList();



				TipoRilievo TipoTutti = new TipoRilievo();
				TipoTutti.Id = -1;
				TipoTutti.Descrizione = Properties.Testo._tutti_;

				// Index 0 keeps "all" first, ahead of the rows ordered by Ordinamento.
				tipiRilievo.Insert(0, TipoTutti);

				ListaTipiRilievo.Reload(tipiRilievo);
			}
		}

		public event EventHandler<TipoRilievo> TipoRilievoSelezionato;
		public event EventHandler<CategoriaRilievo> CategoriaRilievoSelezionata;
	}
}
