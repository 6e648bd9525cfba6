/*
 * Shows the sub-vineyards of one vineyard, read from the local database and filtered by the search
 * box, with a "whole vineyard" entry on top. A tap stores the choice in App.Luogo, clears the
 * grape variety, and pushes the category picker or, when a survey was given, that survey's data
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _jalroVo.Lista;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaSubVigneto : ContentPage
    {

        Vigneto Vigneto;
        _jalroVo.Rilievo Rilievo;
        /// <summary>
        /// Bound once as ItemsSource; each search refills it through Reload instead of replacing
        /// the source.
        /// </summary>
        ListaSubVigneti ListaSubVigneti = new ListaSubVigneti();

        /// <summary>
        /// The survey may be null; when given, the pick leads to its data instead of the category.
        /// </summary>
        public SelezionaSubVigneto(Vigneto vigneto , _jalroVo.Rilievo rilievo = null)
        {
            InitializeComponent();

            Rilievo                     = rilievo;

            ToolbarMid.Text             = Properties.Testo.seleziona_subvigneto;
            Vigneto                     = vigneto;

            ToolbarTop.Click            += ToolbarTop_Click;
            TxtCerca.TextChanged        += TxtCerca_TextChanged;

            Lista.ItemsSource           = ListaSubVigneti;
            Lista.ItemTapped            += Lista_ItemTapped;

            RicaricaLista(true);
        }

        private void TxtCerca_TextChanged(object sender, TextChangedEventArgs e)
        {
            RicaricaLista(false);
        }
         
        async Task ToolbarTop_Click(object arg1, EventArgs arg2)
        {
        }
         
        async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Lista.SelectedItem == null)
                return;
            
            SubVigneto subvigneto = (Lista.SelectedItem as ItemSubVigneto).Model;
            // Id 0 marks the whole-vineyard entry added in RicaricaLista, so picking it clears the
            // sub-vineyard.
            if (subvigneto.Id != 0)
            {
                subvigneto.Vigneto = Vigneto;
                App.Luogo.SubVigneto = subvigneto;
            }
            else
            {
                App.Luogo.SubVigneto = null;
            }
            // Cleared on every pick, so no variety from an earlier choice carries over.
            App.Luogo.Vitigno = null;

            Page pagina = Rilievo == null ? (Page)new SelezionaCategoria() : new Dati(Rilievo, App.Luogo);
            await Navigation.PushAsync(pagina);
        }

        void RicaricaLista(bool first )
        {
            using var conn = App.DBConnect();
            var query = conn.Table<SubVigneto>()
                                        .Where(x => x.IdVigneto == Vigneto.Id)
                                        .OrderBy(x => x.Nome)
                                        ;

            if (TxtCerca.Text.IsNotEmpty())
            {
                var search = TxtCerca.Text.ToLower();
                // Both sides are lowercased, so the match ignores case; "nord" finds "Filare
                // Nord".
                query = query.Where(x => x.Nome.ToLower().Contains(search));
            }

            List<SubVigneto> lista = query.ToList();

            // The count excludes the extra entry. On the first load with no search text, 9 rows
            // hide the box and 10 keep it.
            if (first && TxtCerca.Text.IsEmpty() && lista.Count < 10)
                TxtCerca.HeightRequest = 0;

            var Tutto = new SubVigneto
            {
                Id = 0,
                Nome = Properties.Testo.tutto_il_vigneto,
            };
            // Added after filtering and at index 0, so it is always first whatever the search.
            lista.Insert(0, Tutto);

            ListaSubVigneti.Reload(lista);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ToolbarTop.RicaricaDati();
        }
    }
}
