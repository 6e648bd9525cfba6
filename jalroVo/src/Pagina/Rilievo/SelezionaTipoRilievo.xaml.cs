/*
 * Lists the TipoRilievo rows of one CategoriaRilievo from the database, sorted by Ordinamento,
 * with the category's text and icon in the top bar. Tapping an entry builds a new Rilievo and
 * pushes a Dati page for it. The list is filled once in the constructor, while OnAppearing only
 * refreshes the toolbar.
 */
using _jalroVo.Lista;
using _jalroVo.Pagina.IA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaTipoRilievo : ContentPage
    {

        private CategoriaRilievo CategoriaRilievo;
        ListaTipiRilievo ListaTipiRilievo = new ListaTipiRilievo();

        public SelezionaTipoRilievo(CategoriaRilievo categoriaRilievo)
        {
            InitializeComponent();

            this.CategoriaRilievo = categoriaRilievo;

            // DATI BARRA SUPERIORE
            ToolbarMid.Text = this.CategoriaRilievo.Descrizione;
            ToolbarMid.ImageSource = this.CategoriaRilievo.Icona;

            // CARICO DATI LISTA
            Lista.ItemsSource = ListaTipiRilievo;
            Lista.ItemTapped += Lista_ItemTapped;
            ReloadLista();
        }

        private async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            TipoRilievo model = (e.Item as ItemTipoRilievo).Model;
            // The new Rilievo carries both the type's id and the type itself, and its start time
            // is the moment of the tap.
            _jalroVo.Rilievo rilievo = new _jalroVo.Rilievo() {
                IdTipoRilievo = model.Id,
                TipoRilievo = model,
                InizioRilievo = DateTime.Now
            };
            var pagina = new Dati(rilievo, App.Luogo);
            await Navigation.PushAsync(pagina);
        }

        private async Task BtnFoto_Click(object sender, EventArgs e)
        {
            var pagina = new CatturaFoto(null);
            await Navigation.PushAsync(pagina);
        }

        private void ReloadLista()
        {
            // Only types whose IdCategoriaRilievo matches this page's category are read.
            List<TipoRilievo> tipiRilievo = App.DBConnect().Table<TipoRilievo>().Where(x => x.IdCategoriaRilievo == CategoriaRilievo.Id).OrderBy(x => x.Ordinamento).ToList();
            ListaTipiRilievo.Reload(tipiRilievo);
        }



        protected override void OnAppearing()
        {
            // This runs each time the page reappears, such as on return from Dati, but the list is
            // not reloaded here.
            base.OnAppearing();

            // RICARICO I DATI NELLA TOOLBAR
            ToolbarTop.RicaricaDati();

        }



    }
}
