/*
 * Lets the user pick an Ente from the local database and continue to vineyard selection. The
 * constructor wires the search box, list and toolbar, then loads the list; each search edit
 * reloads it. Tapping an entity stores it in the shared App.Luogo and pushes SelezionaVigna with
 * the same Rilievo. On first appearance, an empty Ente table sends the user to AbbinaAdAzienda.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace _jalroVo.Pagina.Rilievo
{
    public partial class SelezionaEnte : ContentPage
    {
        _jalroVo.Rilievo Rilievo;
        _jalroVo.Lista.ListaEnti ListaEnti = new _jalroVo.Lista.ListaEnti();
        /// <summary>
        /// Makes the empty-table check in OnAppearing run only once per page instance.
        /// </summary>
        bool FirstAppearing = true;
        public SelezionaEnte(_jalroVo.Rilievo rilievo = null)
        {
            InitializeComponent();
            Rilievo = rilievo;
            ToolbarMid.Text = Properties.Testo.seleziona_ente;
            ToolbarTop.Click += ToolbarTop_Click;
            Lista.ItemsSource = ListaEnti;
            Lista.ItemTapped += Lista_ItemTapped;
            TxtCerca.TextChanged += TxtCerca_TextChanged;
            RicaricaLista(true);
        }

        void TxtCerca_TextChanged(object sender, TextChangedEventArgs e)
        {
            RicaricaLista(false);
        }

        async Task ToolbarTop_Click(object arg1, EventArgs arg2)
        {

        }

        async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Lista.SelectedItem == null)
            {
                return;
            }
            Ente ente = (Lista.SelectedItem as _jalroVo.Lista.ItemEnte).Model;
            // A new Ente clears Vigna, Vigneto, SubVigneto and Vitigno, so choices made under a
            // previous entity do not carry into the next pages.
            App.Luogo.Ente = ente;
            App.Luogo.Vigna = null;
            App.Luogo.Vigneto = null;
            App.Luogo.SubVigneto = null;
            App.Luogo.Vitigno = null;
            var pag = new SelezionaVigna(ente, Rilievo);
            await Navigation.PushAsync(pag);

        }

        /// <summary>
        /// Filters by case-insensitive substring on RagioneSociale. On the first load with an empty
        /// search and fewer than 10 results (for example 7), the search box is hidden by setting
        /// its height to 0.
        /// </summary>
        void RicaricaLista(bool first)
        {
            using var conn = App.DBConnect();
            var cerca = conn.Table<Ente>().OrderBy(x => x.RagioneSociale);
            if (TxtCerca.Text.IsNotEmpty())
            {
                string search = TxtCerca.Text.ToLower();
                cerca = cerca.Where(x => x.RagioneSociale.ToLower().Contains(search));
            }
            var list = cerca.ToList();
            if(first && TxtCerca.Text.IsEmpty() && list.Count < 10)
            {
                TxtCerca.HeightRequest = 0;
            }
            // The test company, if present, goes first regardless of alphabetical order.
            var aziendaTest = list.Find(x => x.Id == (int)Ente.Enum.AZIENDA_TEST);
            if(aziendaTest != null)
            {
                list.Remove(aziendaTest);
                list.Insert(0, aziendaTest);
            }
            ListaEnti.Reload(list);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (FirstAppearing)
            {
                VerificaPresenzaEnti();
                FirstAppearing = false;
            }
            // Refreshed on every appearance, including returns from pushed pages.
            ToolbarTop.RicaricaDati();
        }

        async void VerificaPresenzaEnti()
        {
            using var conn = App.DBConnect();
            if(conn.Table<Ente>().Count() == 0)
            {
                await DisplayAlert(Properties.Testo.attenzione, Properties.Testo.messaggio_necessario_abbinamento_azienda, Properties.Testo.OK);
                var pag = new Utente.AbbinaAdAzienda();
                await Navigation.PushAsync(pag);
            }
        }
        
    }
}
