/*
 * Shows the Vigneto rows belonging to one Vigna, filtered by a search box, with an extra entry for
 * adding a new one at the end. Tapping that extra entry opens ModificaVigneto for the Vigna, while
 * tapping a real row selects it in App.Luogo and opens DatiVigneto. The list is re-read from the
 * database each time the page appears and after every search text change.
 */
using System;
using System.Threading.Tasks;
using _jalroVo.Lista;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IMieiVigneti
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelezionaVigneto : ContentPage
	{
        Vigna Vigna;
        Ente Ente;
        ListaVigneti ListaVigneti = new ListaVigneti();

        public SelezionaVigneto(Ente ente, Vigna vigna)
		{
			InitializeComponent();
            ToolbarMid.Text = Properties.Testo.seleziona_vigneto;

            Vigna = vigna;
            Ente = ente;
            ToolbarMid.Click += ToolbarMid_Clicked;
            TxtCerca.TextChanged += TxtCerca_TextChanged;

            Lista.ItemsSource = ListaVigneti;
            Lista.ItemTapped += Lista_ItemTapped;

            ToolbarTop.RicaricaDati(Ente, Vigna);
        }

        private void TxtCerca_TextChanged(object sender, TextChangedEventArgs e)
        {
            RicaricaLista(false);
        }

        private async Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
        {
            await Navigation.PopAsync();
        }

        private async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Returns early when nothing is selected, so the cast to ItemVigneto below only runs
            // on a real selection.
            if (Lista.SelectedItem == null) return;
            Vigneto item = (Lista.SelectedItem as ItemVigneto).Model;

            // Id 0 marks the entry appended by RicaricaLista, so it opens the editor instead of
            // selecting a stored row.
            if(item.Id == 0)
            {
                ModificaVigneto modifica = new ModificaVigneto(null, Vigna.Id);
                await Navigation.PushAsync(modifica);
            }
            else
            {
                App.Luogo.SelezionaVigneto(item.Id);
                DatiVigneto dati = new DatiVigneto(item.Id);
                await Navigation.PushAsync(dati);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Passing true lets this reload hide the search box when there are few rows.
            RicaricaLista(true);
        }

        private void RicaricaLista(bool first)
        {
            using var conn = App.DBConnect();
            TableQuery<Vigneto> query = conn
               .Table<Vigneto>()
               .Where(x => x.IdVigna == Vigna.Id)
               .OrderBy(x => x.Nome);

            // The filter lower-cases both sides, so matching ignores case, and is added before
            // ToList.
            if (TxtCerca.Text.IsNotEmpty())
            {
                string search = TxtCerca.Text.ToLower();
                query = query.Where(x => x.Nome.ToLower().Contains(search));
            }

            var data = query.ToList();

            // This check runs only on the reload from OnAppearing with an empty search. For
            // example, 9 rows hide the box and 10 keep it, and typing never hides it.
            if (first && TxtCerca.Text.IsEmpty() && data.Count < 10)
                TxtCerca.HeightRequest = 0;

            // Added after the query has run, so this entry always appears last whatever the
            // ordering or search filter.
            data.Add(new Vigneto { Id = 0,
               Nome = "- {0} -".FormatWith(Properties.Testo.nuovo_vigneto.ToUpper())
            });

            ListaVigneti.Reload(data);
        }
    }
}
