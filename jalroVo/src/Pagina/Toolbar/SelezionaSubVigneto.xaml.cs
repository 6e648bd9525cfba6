/*
 * Shows a modal page that lists one vineyard's sub-plots, plus a whole-vineyard entry, and records
 * the one the user taps. The constructor stores the vineyard, wires the toolbar and list handlers,
 * fills the list from the database, then loads the top toolbar. A tap passes the chosen ids to
 * App.Luogo, closes the modal, and raises FineSelezione.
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
    public partial class SelezionaSubVigneto : ContentPage
    {
        public event EventHandler FineSelezione;

        /// <summary>
        /// Bound as ItemsSource once in the constructor; ReloadLista passes it new data through
        /// Reload.
        /// </summary>
        private Lista.ListaSubVigneti ListaSubVigneti = new Lista.ListaSubVigneti();
        private Vigneto Vigneto;

        public SelezionaSubVigneto(Ente ente, Vigna vigna, Vigneto vigneto)
        {
            InitializeComponent();
            // Must be set before ReloadLista, which filters by Vigneto.Id.
            this.Vigneto = vigneto;

            ToolbarMid.Text = Properties.Testo.seleziona_subvigneto;
            ToolbarTop.Click += ToolbarTop_Click;
            ToolbarMid.Click += ToolbarMid_Clicked;
            Lista.ItemsSource = ListaSubVigneti;
            Lista.ItemTapped += Lista_ItemTapped;

            ReloadLista();
            ToolbarTop.RicaricaDati(ente, vigna, vigneto, null);
        }

        private async Task ToolbarTop_Click(object arg1, EventArgs arg2)
        {
        }

        private async Task ToolbarMid_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap with no selected item does nothing.
            if (Lista.SelectedItem == null)
                return;

            SubVigneto subVigneto = (Lista.SelectedItem as Lista.ItemSubVigneto).Model;

            // Id 0 marks the whole-vineyard entry, so it selects the vineyard with a null
            // sub-plot.
            if (subVigneto.Id != 0)
            {
                subVigneto.Vigneto = Vigneto;
                App.Luogo.SelezionaVigneto(Vigneto.Id, subVigneto.Id);
            }
            else
            {
                App.Luogo.SelezionaVigneto(Vigneto.Id, null);
            }

            // This call is not awaited, so FineSelezione is raised while the modal is still
            // closing.
            Navigation.PopModalAsync();

            FineSelezione?.Invoke(this, EventArgs.Empty);
        }

        private void ReloadLista()
        {
            // Only sub-plots of this vineyard are read, after the whole-vineyard entry (Id 0).
            List<SubVigneto> subVigneti = App.DBConnect().Table<SubVigneto>().Where(x => x.IdVigneto == Vigneto.Id).ToList();
            subVigneti.Insert(0, new SubVigneto { Id = 0, Nome = Properties.Testo.tutto_il_vigneto });
            ListaSubVigneti.Reload(subVigneti);
        }
    }
}
