/*
 * Lists the Vigna records of one Ente, filtered by the search box, and lets the user pick one to
 * continue to SelezionaVigneto. RicaricaLista queries the database when the page is built and on
 * each search-text change, feeding ListaVigne, which is bound as the list's items source. A tap
 * stores the chosen Vigna in the shared App.Luogo and passes the optional Rilievo on to the next
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaVigna : ContentPage
    {
        Lista.ListaVigne ListaVigne = new Lista.ListaVigne();
        Ente Ente { get; set; }
        _jalroVo.Rilievo Rilievo { get; set; }

        public SelezionaVigna(Ente ente, _jalroVo.Rilievo rilievo = null)
        {
            InitializeComponent();

            Rilievo = rilievo;
            ToolbarMid.Text = Properties.Testo.seleziona_vigna;
            Ente = ente;

            ToolbarTop.Click += ToolbarTop_Click;
            TxtCerca.TextChanged += TxtCerca_TextChanged;
            Lista.ItemsSource = ListaVigne;
            Lista.ItemTapped += Lista_ItemTapped;

            RicaricaLista(true);
        }

        private void TxtCerca_TextChanged(object sender, TextChangedEventArgs e)
        {
            RicaricaLista();
        }

        private async Task ToolbarTop_Click(object arg1, EventArgs arg2)
        {

        }

        private async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Lista.SelectedItem == null)
                return;

            Vigna vigna = (Lista.SelectedItem as Lista.ItemVigna).Model;
            vigna.Ente = Ente;

            App.Luogo.Vigna = vigna;
            // Clearing the deeper selections keeps an earlier Vigneto, SubVigneto or Vitigno from
            // staying paired with the newly chosen Vigna.
            App.Luogo.Vigneto = null;
            App.Luogo.SubVigneto = null;
            App.Luogo.Vitigno = null;

            SelezionaVigneto pagina = new SelezionaVigneto(vigna, Rilievo);
            await Navigation.PushAsync(pagina);
        }

        void RicaricaLista(bool first = false)
        {
            using var conn = App.DBConnect();
            var query = conn.Table<Vigna>().Where(x => x.IdEnte == Ente.Id).OrderBy(x => x.Nome);

            if (TxtCerca.Text.IsNotEmpty())
            {
                string search = TxtCerca.Text.ToLower();
                // Both sides are lowercased, so the match ignores case: searching "Est" finds a
                // Nome of "vigna est".
                query = query.Where(x => x.Nome.ToLower().Contains(search));
            }
            List<Vigna> lista = query.ToList();

            // This applies only on the first load with no search text. With 7 results the search
            // box is collapsed to zero height, while 10 or more keeps it visible.
            if (first && TxtCerca.Text.IsEmpty() && lista.Count < 10)
                TxtCerca.HeightRequest = 0;

            ListaVigne.Reload(lista);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ToolbarTop.RicaricaDati();
        }

    }
}
