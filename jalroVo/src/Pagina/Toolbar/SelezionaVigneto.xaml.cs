/*
 * Modal page that lists the Vigneto rows of one Vigna, read from the local database, and lets the
 * user pick one. Tapping a vineyard with sub-vineyards opens a nested SelezionaSubVigneto page;
 * otherwise its Id goes to App.Luogo.SelezionaVigneto at once. In both paths this page closes
 * itself and then raises FineSelezione.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _jalroVo.Custom;
using _jalroVo.Lista;
using _jalroVo.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Toolbar
{
    public partial class SelezionaVigneto : Xamarin.Forms.ContentPage
    {
        private Vigna Vigna;
        private Ente Ente;
        public event EventHandler FineSelezione;

        private ListaVigneti ListaVigneti = new ListaVigneti();

        public SelezionaVigneto(Ente ente, Vigna vigna)
        {
            InitializeComponent();
            Vigna = vigna;
            Ente = ente;

            ToolbarMid.Text = Testo.seleziona_vigneto;

            ToolbarTop.Click += ToolbarTop_Click;
            ToolbarMid.Click += ToolbarMid_Clicked;

            Lista.ItemsSource = ListaVigneti;
            Lista.ItemTapped += Lista_ItemTapped;

            ReloadLista();
            
            ToolbarTop.RicaricaDati(ente, vigna, null, null);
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
            var vigneto = (Lista.SelectedItem as ItemVigneto).Model;

            // A vineyard with, say, 2 sub-vineyards opens the nested page; one with 0 is selected
            // directly, with null for the sub-vineyard.
            if(vigneto.NumeroSubVigneti() > 0)
            {
                SelezionaSubVigneto pagina = new SelezionaSubVigneto(Ente, Vigna, vigneto);
                await Navigation.PushModalAsync(pagina);
                // The handler is attached only once the push has completed.
                pagina.FineSelezione += Pagina_FineSelezione;
            }else
            {
                App.Luogo.SelezionaVigneto(vigneto.Id, null);
                Navigation.PopModalAsync();
                FineSelezione?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs when the nested page finishes, and passes its completion on to this page's
        /// subscribers.
        /// </summary>
        private void Pagina_FineSelezione(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
            FineSelezione?.Invoke(this, EventArgs.Empty);
        }

        private void ReloadLista()
        {
            // Keeps only the vineyards whose IdVigna matches the Vigna given to the constructor.
            List<Vigneto> vigneti = App.DBConnect().Table<Vigneto>().Where(x => x.IdVigna == Vigna.Id).ToList();
            ListaVigneti.Reload(vigneti);
        }
    }
}
