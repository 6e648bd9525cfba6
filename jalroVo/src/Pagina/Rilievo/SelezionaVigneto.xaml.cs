/*
 * Lists the vineyards of one given Vigna from the database, filtered by a search box, and on tap
 * stores the chosen vineyard in the shared App.Luogo before pushing the next page. The list is
 * rebuilt when the page is built and on every text change. The optional rilievo decides whether a
 * vineyard without sub-plots leads to category selection or to the Dati page.
 */
using System;
using System.Threading.Tasks;
using _jalroVo.Lista;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaVigneto : ContentPage
    {
        Vigna Vigna;
        _jalroVo.Rilievo Rilievo;
        /// <summary>
        /// The list view stays bound to this one object; RicaricaLista hands each new result to its
        /// Reload instead of replacing the ItemsSource.
        /// </summary>
        ListaVigneti ListaVigneti = new ListaVigneti();

        public SelezionaVigneto(Vigna vigna, _jalroVo.Rilievo rilievo = null)
        {
            InitializeComponent();

            Rilievo = rilievo;
            ToolbarMid.Text = Properties.Testo.seleziona_vigneto;
            this.Vigna = vigna;

            ToolbarTop.Click += ToolbarTop_Click;
            TxtCerca.TextChanged += TxtCerca_TextChanged;
            Lista.ItemsSource = ListaVigneti;
            Lista.ItemTapped += Lista_ItemTapped;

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
            if (Lista.SelectedItem == null) return;

            var model = (Lista.SelectedItem as ItemVigneto).Model;
            // The tapped vineyard gets this page's Vigna attached before it is stored globally.
            model.Vigna = Vigna;

            App.Luogo.Vigneto = model;
            // Clearing these stops App.Luogo from keeping a sub-plot or grape variety picked under
            // a previous vineyard.
            App.Luogo.SubVigneto = null;
            App.Luogo.Vitigno = null;

            // Vineyards without sub-plots go straight to choosing a survey category, or to the data
            // of the survey this page was handed.
            if(model.NumeroSubVigneti() > 0)
            {
                var subPage = new SelezionaSubVigneto(model, Rilievo);
                await Navigation.PushAsync(subPage);
            }
            else
            {
                var page = Rilievo == null ? (Page)new SelezionaCategoria() : new Dati(Rilievo, App.Luogo);
                await Navigation.PushAsync(page);
            }
        }

        void RicaricaLista(bool first)
        {
            using var conn = App.DBConnect();
            var query = conn.Table<Vigneto>().Where(x => x.IdVigna == Vigna.Id).OrderBy(x => x.Nome);

            // Filtro cerca
            if (TxtCerca.Text.IsNotEmpty())
            {
                var search = TxtCerca.Text.ToLower();
                // Both sides are lowercased, so the match ignores case: "Nord" matches "campo
                // nord".
                query = query.Where(x => x.Nome.ToLower().Contains(search));
            }

            var lista = query.ToList();

            //se è il primo caricamento e non si sta cercando niente e ci sono meno di 10 risultati, nasconde la barra cerca
            if (first && TxtCerca.Text.IsEmpty() && lista.Count < 10) TxtCerca.HeightRequest = 0;

            ListaVigneti.Reload(lista);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including the return from a page pushed here.
            ToolbarTop.RicaricaDati();
        }
   }
}
