/*
 * Lists the sub-vineyards of one vineyard in a searchable list, and a tap opens either an editor
 * for a new one or the data page of the tapped one. The constructor wires the toolbar, search box
 * and list events. OnAppearing and every search keystroke rebuild the list from the database
 * through RicaricaLista, which appends a placeholder row with Id 0 that the tap handler treats as
 * the new entry.
 */
using System;
using System.Threading.Tasks;
using _jalroVo.Lista;
using _jalroVo.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IMieiVigneti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaSubVigneto : ContentPage
    {
        ListaSubVigneti ListaSubVigneti = new ListaSubVigneti();
        Vigneto Vigneto;
        Vigna Vigna;
        Ente Ente;

        public SelezionaSubVigneto(Ente ente, Vigna vigna, Vigneto vigneto)
        {
            InitializeComponent();

            ToolbarMid.Text = Testo.seleziona_subvigneto;

            Vigneto = vigneto;
            Vigna = vigna;
            Ente = ente;

            ToolbarMid.Click += ToolbarMid_Clicked;
            TxtCerca.TextChanged += TxtCerca_TextChanged;
            Lista.ItemsSource = ListaSubVigneti;
            Lista.ItemTapped += Lista_ItemTapped;

            ToolbarTop.RicaricaDati(Ente, Vigna, Vigneto, null);
        }

        void TxtCerca_TextChanged(object sender, TextChangedEventArgs e)
        {
            RicaricaLista(false);
        }

        async Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
        {
            await Navigation.PopAsync();
        }

        async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Lista.SelectedItem == null)
                return;

            var sv = (Lista.SelectedItem as ItemSubVigneto).Model;
            // Id 0 marks the placeholder row added in RicaricaLista, so it opens the editor with
            // no sub-vineyard, only the parent vineyard id.
            if (sv.Id == 0)
            { 
                ModificaSubVigneto p = new ModificaSubVigneto(null, Vigneto.Id);
                await Navigation.PushAsync(p);
            }
            else
            {
                App.Luogo.SelezionaVigneto(Vigneto.Id, sv.Id);

                DatiSubVigneto p = new DatiSubVigneto(sv.Id);
                await Navigation.PushAsync(p);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading on each appearance shows changes made on the pushed pages after returning.
            RicaricaLista(true);
        }
        void RicaricaLista(bool first)
        {
            using var conn = App.DBConnect();
            var query = conn.Table<SubVigneto>().Where(x => x.IdVigneto == Vigneto.Id).OrderBy(x => x.Nome);
            if (TxtCerca.Text.IsNotEmpty())
            {
                string search = TxtCerca.Text.ToLower();
                // Both sides are lowered, so the search ignores case.
                query = query.Where(x => x.Nome.ToLower().Contains(search));
            }
            var data = query.ToList();
            // The count is taken before the placeholder is added: 9 rows hide the search box on
            // first load, 10 keep it.
            if (first && TxtCerca.Text.IsEmpty() && data.Count < 10)
                TxtCerca.HeightRequest = 0;
            // Added after filtering, so the new-entry row stays last whatever the search text.
            data.Add(new SubVigneto { Id = 0, Nome = "- {0} -".FormatWith(Testo.nuovo_subvigneto.ToUpper()) });
            ListaSubVigneti.Reload(data);
        }
    }
}
