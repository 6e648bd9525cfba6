/*
 * The user menu page. The constructor fills the button captions with strings from Properties.Testo
 * and attaches a handler to each button's Click. Most handlers build a new page and push it onto
 * the navigation stack. The toolbar button pops back, and logout asks for confirmation before
 * calling App.Logout.
 */
using _jalroVo.Custom;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Utente
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : Xamarin.Forms.ContentPage
    {
        bool FirstSize = true;

        public Menu()
        {
            // The named controls used below are created by InitializeComponent, so it has to run
            // before any of them is touched.
            InitializeComponent();

            // Captions are assigned here from Properties.Testo rather than fixed in the markup.
            ToolbarMid.Text = Properties.Testo.menu;

            BtnModificaDati.Text = Properties.Testo.modifica_dati;
            BtnLogout.Text = Properties.Testo.logout;

            BtnCondividiRilieviCon.Text = Properties.Testo.condividi_con_altro_utente;
            BtnAbbinaUtenteAdAzienda.Text = Properties.Testo.richiesta_abbinamento_azienda;
            BtnSonoAbbinatoA.Text = Properties.Testo.le_mie_aziende;
            BtnCondividoCon.Text = Properties.Testo.la_mia_rete_di_condivisione;
            BtnSonoCondivisoCon.Text = Properties.Testo.chi_condivide_con_me;

            // These handlers return Task, so the Click events here use a delegate that returns
            // Task rather than the standard EventHandler.
            ToolbarMid.Click += ToolbarMid_Clicked;
            BtnModificaDati.Click += BtnModificaDati_Click;
            BtnLogout.Click += BtnLogout_Click;
            BtnCondividiRilieviCon.Click += BtnCondividiRilieviCon_Click;
            BtnAbbinaUtenteAdAzienda.Click += BtnAbbinaUtenteAdAzienda_Click;
            BtnSonoAbbinatoA.Click += BtnSonoAbbinatoA_Click;
            BtnCondividoCon.Click += BtnCondividoCon_Click;
            BtnSonoCondivisoCon.Click += BtnSonoCondivisoCon_Click;
        }

        async Task ToolbarMid_Clicked(object sender, EventArgs e)
        {
            // Removes this menu from the navigation stack and shows the page that pushed it.
            await Navigation.PopAsync();
        }

        private async Task BtnSonoCondivisoCon_Click(object sender, EventArgs e)
        {
            // A fresh page instance is built on every tap, so nothing from an earlier visit is
            // reused.
            SonoCondivisoCon Nuovo = new SonoCondivisoCon();

            await Navigation.PushAsync(Nuovo);
        }

        private async Task BtnCondividoCon_Click(object sender, EventArgs e)
        {
            CondividoCon Nuovo = new CondividoCon();

            await Navigation.PushAsync(Nuovo);
        }

        private async Task BtnSonoAbbinatoA_Click(object sender, EventArgs e)
        {
            AbbinatoA Nuovo = new AbbinatoA();

            await Navigation.PushAsync(Nuovo);
        }

        private async Task BtnAbbinaUtenteAdAzienda_Click(object sender, EventArgs e)
        {
            AbbinaAdAzienda Nuovo = new AbbinaAdAzienda();

            await Navigation.PushAsync(Nuovo);
        }

        private async Task BtnCondividiRilieviCon_Click(object sender, EventArgs e)
        {
            CondividiRilieviCon Nuovo = new CondividiRilieviCon();

            await Navigation.PushAsync(Nuovo);
        }

        private async Task BtnLogout_Click(object sender, EventArgs e)
        {

            // DisplayAlert returns true only when the SI button is chosen; choosing annulla skips
            // the logout.
            if (await DisplayAlert(Properties.Testo.logout, Properties.Testo.sei_sicuro, Properties.Testo.SI, Properties.Testo.annulla))
                App.Logout();

        }

        private async Task BtnModificaDati_Click(object sender, EventArgs e)
        {
            // Same pattern as the other buttons: a new Profilo page is pushed on top of the menu.
            Profilo Nuovo = new Profilo();

            await Navigation.PushAsync(Nuovo);
        }

    }
}
