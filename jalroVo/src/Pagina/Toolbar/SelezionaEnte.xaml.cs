/*
 * Shows the Ente rows from the app database in a list on a modal page. Tapping a row opens a
 * SelezionaVigna modal for that row, and when that page raises FineSelezione, this page pops a
 * modal and raises its own FineSelezione. The middle toolbar button just closes this modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Toolbar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaEnte : ContentPage
    {
        /// <summary>
        /// Raised with this page as sender once the follow-up page reports it is done.
        /// </summary>
        public EventHandler FineSelezione;
        Lista.ListaEnti ListaEnti = new _jalroVo.Lista.ListaEnti();

        public SelezionaEnte()
        {
            InitializeComponent();
            ToolbarMid.Text = Properties.Testo.seleziona_ente;

            ToolbarTop.Click += ToolbarTop_Click;
            ToolbarMid.Click += ToolbarMid_Clicked;
            Lista.ItemsSource = ListaEnti;
            Lista.ItemTapped += Lista_ItemTapped;

            ReloadLista();
            ToolbarTop.RicaricaDati(null, null, null, null);
        }

        async Task ToolbarTop_Click(object arg1, EventArgs arg2)
        {
        }

        async Task ToolbarMid_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Lista.SelectedItem == null) return;
            Ente ente = (Lista.SelectedItem as Lista.ItemEnte).Model;

            SelezionaVigna pagina = new SelezionaVigna(ente);
            await Navigation.PushModalAsync(pagina);
            // Subscribed only after the push completes, and each tap builds a new page with its
            // own subscription.
            pagina.FineSelezione += Pagina_FineSelezione;

        }

        void Pagina_FineSelezione(object sender, EventArgs e)
        {
            // The pop is not awaited, so FineSelezione fires without waiting for the modal to
            // close.
            Navigation.PopModalAsync();
            FineSelezione?.Invoke(this, EventArgs.Empty);
        }


        private void ReloadLista()
        {
            // Reads the whole table on every call.
            List<Ente> enti = App.DBConnect().Table<Ente>().ToList();
            ListaEnti.Reload(enti);
        }
    }
}
