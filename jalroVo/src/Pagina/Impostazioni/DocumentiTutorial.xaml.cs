/*
 * A page that lists links, loads them on its first appearance and on pull-to-refresh, and opens
 * the tapped link's URL through the system launcher. Both loads go through RicaricaLista, which
 * refills the shared ListaLinks bound as the item source, and any load error is shown as a HUD
 * message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using _jalroVo.Lista;

namespace _jalroVo.Pagina.Impostazioni
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
    public partial class DocumentiTutorial: ContentPage
    {
        public DocumentiTutorial()
        {
            InitializeComponent();

            ToolbarMid.Text = Properties.Testo.documenti_tutorial;

            // The same instance stays bound, and later loads refill it in place.
            Lista.ItemsSource = ListaLinks;
            Lista.ItemTapped += Lista_ItemTapped;
            Lista.Refreshing += Lista_Refreshing;
        }

        ListaLinks ListaLinks = new ListaLinks();


        async void Lista_Refreshing(object sender, EventArgs e)
        {
            await RicaricaLista(false);
            // The spinner clears even after a failed load, because RicaricaLista catches its own
            // exceptions.
            Lista.IsRefreshing = false;
        }


        bool FirstAppearing = true;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This skips reloading when the page reappears, for example after returning from
            // another page.
            if (FirstAppearing)
            {
                RicaricaLista();
                FirstAppearing = false;
            }
        }

        void Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap with no current selection opens nothing.
            if (Lista.SelectedItem == null)
                return;

            _ = Launcher.OpenAsync((Lista.SelectedItem as ItemLink).Model.Url);
        }


        async Task RicaricaLista(Boolean show_loading = true)
        {
            try
            {
                List<Link> links = Common.GetLinks();
                ListaLinks.Reload(links);
            }
            catch (Exception ex) {CrossHud.Current.ShowError(ex.Message); }
        }
    }
}
