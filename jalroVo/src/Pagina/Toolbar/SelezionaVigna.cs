/*
 * Lists one Ente's vigne from the local database in a modal page and passes a tapped Vigna, with
 * its Ente set, to a SelezionaVigneto modal page. When that page raises FineSelezione, this page
 * pops the top modal page and raises its own FineSelezione, so the caller learns that the two-step
 * choice ended. The middle toolbar button closes the page without raising the event.
 */
using _jalroVo.Custom;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace _jalroVo.Pagina.Toolbar
{
    public partial class SelezionaVigna : Xamarin.Forms.ContentPage
    {
        public event EventHandler FineSelezione;
        _jalroVo.Lista.ListaVigne ListaVigne = new _jalroVo.Lista.ListaVigne();
        Ente Ente;

        public SelezionaVigna(Ente ente)
        {
            InitializeComponent();
            this.Ente = ente;
            ToolbarMid.Text = _jalroVo.Properties.Testo.seleziona_vigna;
            ToolbarTop.Click += ToolbarTop_Click;
            ToolbarMid.Click += ToolbarMid_Clicked;
            Lista.ItemsSource = ListaVigne;
            Lista.ItemTapped += Lista_ItemTapped;
            ReloadLista();
            ToolbarTop.RicaricaDati(ente, null, null, null);

        }

        async Task ToolbarTop_Click(object sender, EventArgs e)
        {

        }

        async Task ToolbarMid_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Lista.SelectedItem == null)
                return;

            Vigna vigna = (Lista.SelectedItem as _jalroVo.Lista.ItemVigna).Model;
            vigna.Ente = this.Ente;
            var pagina = new SelezionaVigneto(this.Ente, vigna);
            await Navigation.PushModalAsync(pagina);
            // The handler is attached only after the push has completed.
            pagina.FineSelezione += Pagina_FineSelezione;
        }

        void Pagina_FineSelezione(object sender, EventArgs e)
        {
            // The pop is not awaited, so the event fires while it is still running.
            Navigation.PopModalAsync();
            FineSelezione?.Invoke(this, EventArgs.Empty);
        }

        void ReloadLista()
        {
            // Only rows whose IdEnte equals this Ente's Id are kept.
            var vigne = App.DBConnect().Table<Vigna>().Where(x => x.IdEnte == this.Ente.Id).ToList();
            ListaVigne.Reload(vigne);
        }
    }
}
