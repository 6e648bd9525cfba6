/*
 * Shows the notification list fetched from WebApi.GetNotifiche and opens a detail page for a
 * tapped item. RicaricaLista loads data into ListaNotifiche; the first appearance runs it with a
 * loading HUD, and pull-to-refresh runs it without one.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using _jalroVo.Lista;

namespace _jalroVo.Pagina.Impostazioni
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notifiche : ContentPage
    {
        /// <summary>
        /// Bound once as ItemsSource in the constructor; RicaricaLista refills it through Reload
        /// rather than assigning a new source.
        /// </summary>
        ListaNotifiche ListaNotifiche = new ListaNotifiche();
        /// <summary>
        /// Limits the automatic load to the first OnAppearing, so coming back from the detail page
        /// does not fetch again.
        /// </summary>
        bool FirstAppearing = true;

        public Notifiche()
        {
            InitializeComponent();

            ToolbarMid.Text = Properties.Testo.notifiche_push;

            Lista.ItemsSource = ListaNotifiche;
            Lista.ItemTapped += Lista_ItemTapped;
            Lista.Refreshing += Lista_Refreshing;
        }

        private async void Lista_Refreshing(object sender, EventArgs e)
        {
            await RicaricaLista(false);
            // Reached after the reload finishes or its exception is caught, so the refresh spinner
            // stops either way.
            Lista.IsRefreshing = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (FirstAppearing)
            {
                // Not awaited, so OnAppearing returns while the fetch runs.
                RicaricaLista(true);
                FirstAppearing = false;
            }
        }

        private void Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Lista.SelectedItem == null)
                return;

            DettaglioNotifica DettaglioNotifica = new DettaglioNotifica((Lista.SelectedItem as ItemNotifica).Model);

            Navigation.PushAsync(DettaglioNotifica);
        }

        private async Task RicaricaLista(bool show_loading = true)
        {
            try
            {
                //Mostro l'HUD di caricamento
                if (show_loading)
                    CrossHud.Current.Show(Properties.Testo.loading_);

                List<Notifica> notifiche = await WebApi.GetNotifiche();
                ListaNotifiche.Reload(notifiche);

                //Nascondo l'HUD di caricamento
                if (show_loading)
                    CrossHud.Current.Dismiss();
            }
            catch (Exception e)
            {
                CrossHud.Current.ShowError(e.Message, 2);
            }
        }
    }
}
