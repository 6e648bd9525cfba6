/*
 * Shows a list of study links in a page with pull-to-refresh. The list is filled on the page's
 * first appearance and again on each refresh, both through RicaricaLista. Tapping an entry opens
 * the selected item's URL with the system launcher.
 */
using _jalroVo.Lista;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace _jalroVo.Pagina.Impostazioni
{
    public partial class Studia : ContentPage
    {
        private ListaLinks ListaLinks = new ListaLinks();
        /// <summary>
        /// Makes OnAppearing load the list only the first time the page appears; later reloads come
        /// from pull-to-refresh.
        /// </summary>
        private bool FirstAppearing = true;

        public Studia() {
            InitializeComponent();
            ToolbarMid.Text = Properties.Testo.studia;
            // The list is bound once to the ListaLinks field, which RicaricaLista then refills
            // through Reload.
            Lista.ItemsSource = ListaLinks;

            Lista.ItemTapped += Lista_ItemTapped;
            Lista.Refreshing += Lista_Refreshing;
        }

        private async void Lista_Refreshing(object sender, EventArgs e) {
            await RicaricaLista(false);
            // Clearing IsRefreshing stops the pull-to-refresh indicator. It runs even when loading
            // failed, because RicaricaLista catches its own exceptions.
            Lista.IsRefreshing = false;
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            if (FirstAppearing) {//Se è la prima volta carico prima per velocizzare l'esperienza
                RicaricaLista();
                FirstAppearing = false;
            }
        }

        private void Lista_ItemTapped(object sender, ItemTappedEventArgs e) {
            // A tap with nothing selected does nothing; otherwise the URL comes from the selected
            // item's Model.
            if (Lista.SelectedItem == null) { return; }
            Launcher.OpenAsync((Lista.SelectedItem as ItemLink).Model.Url);
        }

        private async Task RicaricaLista(bool show_loading = true) {
            try {
                List<Link> links = Common.GetLinksStudia();
                ListaLinks.Reload(links);
            } catch (Exception ex) {
                CrossHud.Current.ShowError(ex.Message);
            }
        }
    }
}
