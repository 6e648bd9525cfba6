/*
 * Shows a settings page listing help links and opens a link's URL with the system launcher when it
 * is tapped. The list is filled the first time the page appears and again on pull-to-refresh.
 * Loading errors appear as a HUD error message instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using _jalroVo.Custom;
using _jalroVo.Lista;
using Xamarin.Essentials;

namespace _jalroVo.Pagina.Impostazioni
{
    public partial class ComeFunziona : Xamarin.Forms.ContentPage
    {
        ListaLinks ListaLinks = new ListaLinks();
        /// <summary>
        /// Cleared after the first load, so returning to the page does not reload the list.
        /// </summary>
        bool FirstAppearing = true;
        public ComeFunziona()
        {
            InitializeComponent();

            ToolbarMid.Text = Properties.Testo.come_funziona;

            Lista.ItemsSource = ListaLinks;
            Lista.ItemTapped += Lista_ItemTapped;
            Lista.Refreshing += Lista_Refreshing;
        }


        private async void Lista_Refreshing(object sender, EventArgs e)
        {
            await RicaricaLista(false);
            // Reset after the reload so the pull-to-refresh spinner stops.
            Lista.IsRefreshing = false;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (FirstAppearing)
            {
                // The task is not awaited; any loading exception is caught inside RicaricaLista.
                _ = RicaricaLista();
                FirstAppearing = false;
            }
        }

        private void Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Reads the list's current selection rather than the tapped item from the event
            // arguments.
            if (Lista.SelectedItem == null) return;
            
            Launcher.OpenAsync((Lista.SelectedItem as ItemLink).Model.Url);
        }



        async Task RicaricaLista(bool show_loading = true)
        {
            try
            {
                List<Link> links = Common.GetLinksComeFunziona();
                ListaLinks.Reload(links);
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message);             
            }
        }
    }
}
