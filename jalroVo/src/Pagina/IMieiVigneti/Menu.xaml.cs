/*
 * Menu page for the user's vineyards. The constructor fills the toolbar and three buttons with
 * localized text, attaches their click handlers, and hides the list and map buttons when the Ente
 * table is empty. The toolbar handler pops this page, and each button handler pushes a new page
 * onto the navigation stack. The list handler opens its own database connection to decide whether
 * the Ente choice can be skipped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using _jalroVo.Custom;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using SQLite;
using _jalroVo.Properties;

namespace _jalroVo.Pagina.IMieiVigneti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : Xamarin.Forms.ContentPage
    {

        private bool FirstSize = true;

        public Menu()
        {
            InitializeComponent();
            ToolbarMid.Text = Testo.i_miei_vigneti;
            BtnSelezionaDaLista.Text = Testo.seleziona_da_lista;
            BtnSelezionaDaMappa.Text = Testo.seleziona_da_mappa;
            BtnAbbinaAzienda.Text = Testo.aggiungi_azienda.ToUpper();

            ToolbarMid.Click += ToolbarMid_Click;
            BtnSelezionaDaLista.Click += BtnSelezionaDaLista_Click;
            BtnSelezionaDaMappa.Click += BtnSelezionaDaMappa_Click;
            BtnAbbinaAzienda.Click += BtnAbbinaAzienda_Click;

            using (SQLiteConnection cnn = App.DBConnect())
            {
                // The count is read only once, at construction, so Ente rows added later do not
                // show the two buttons until a new Menu is built.
                if (cnn.Table<Ente>().Count() == 0)
                {
                    BtnSelezionaDaLista.IsVisible = false;
                    BtnSelezionaDaMappa.IsVisible = false;
                }
            }
        }

        private async Task BtnAbbinaAzienda_Click(object arg1, EventArgs arg2)
        {
            var nextPage = new Utente.AbbinaAdAzienda();
            await Navigation.PushAsync(nextPage);
        }

        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            // Pops this page, returning to whichever page pushed the menu.
            await Navigation.PopAsync();
        }

        private async Task BtnSelezionaDaMappa_Click(object sender, EventArgs e)
        {
            var nextPage = new Mappa();                  
            await Navigation.PushAsync(nextPage);
        }

        private async Task BtnSelezionaDaLista_Click(object sender, EventArgs e)
        {
            Ente ente = null;
            using (SQLiteConnection cnn = App.DBConnect())
            {
                // With exactly one Ente the choice is skipped: a count of 1 opens SelezionaVigna
                // for that row, while 0 or 2 and more leave ente null and open SelezionaEnte.
                if (cnn.Table<Ente>().Count() == 1)
                {
                    ente = cnn.Table<Ente>().First();
                }
            }

            if(ente != null)
            {
                var nextPage = new SelezionaVigna(ente);
                await Navigation.PushAsync(nextPage);
            }
            else
            {
                var nextPage = new SelezionaEnte();
                await Navigation.PushAsync(nextPage);
            }
            
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
    }
}
