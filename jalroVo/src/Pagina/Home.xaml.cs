/*
 * The app's home page: it fills its labels with localized text, preselects the only Ente when the
 * local database holds exactly one, and wires the buttons to monitoring, vineyards, survey, photo
 * capture and logout. Each time the page appears, it refreshes the user's name, last activity and
 * badge count. If a survey is still in progress, it offers to resume it; otherwise, on the first
 * appearance only, it opens the profile when the user has no Nazione. A bottom menu slides in and
 * out by translation, and the time of the last appearance lets back presses be ignored just after
 * the page shows.
 */
using _jalroVo.Pagina.IA;
using _jalroVo.Pagina.IMieiVigneti;
using _jalroVo.Pagina.Monitoraggio;
using _jalroVo.Pagina.Rilievo;
using _jalroVo.Pagina.Utente;
using _jalroVo.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        /// <summary>
        /// Set in OnAppearing and read by OnBackButtonPressed to measure how long ago the page
        /// appeared.
        /// </summary>
        DateTime DataUltimoAppearing;
        bool FirstAppearing = true;
        /// <summary>
        /// The menu's height is known only after the first layout pass, so hiding it waits for
        /// OnSizeAllocated.
        /// </summary>
        bool FirstSizing = true;

        public Home()
        {
            InitializeComponent();

            LblLastActivity.Text = Testo.last_activity;
            LblMonitoraggio.Text = Testo.il_mio_monitoraggio;
            LblMonitoraggioDesc.Text = Testo.il_mio_monitoraggio_desc;
            LblVigneti.Text = Testo.i_miei_vigneti;
            LblNuovoRilievo.Text = Testo.nuovo_rilievo;
            LblLogout.Text = Testo.logout;

            using (SQLite.SQLiteConnection DB = App.DBConnect())
            {
                // A single Ente is preselected; with none or several, App.Luogo.Ente keeps its
                // current value and the survey flow starts from a selection page.
                if (DB.Table<Ente>().Count() == 1)
                {
                    App.Luogo.Ente = DB.Table<Ente>().First();
                }
            }

            BtnFoto.Click += BtnFoto_Click;
            ToolbarBottom.BtnLeftClick += ToolbarBottom_LeftClick;
            BtnMonitoraggio.OnTap(BtnMonitoraggio_Tap);
            BtnVigneti.OnTap(BtnVigneti_Tap);
            BtnRilievo.OnTap(BtnRilievo_Tap);
            LblLogout.OnTap(LblLogout_Tap);

            LblVersione.Text = "v" + VersionTracking.CurrentVersion;
        }

        async Task LblLogout_Tap()
        {
            if (!await DisplayAlert(Testo.logout, Testo.sei_sicuro, Testo.SI, Testo.annulla)) return;

            App.Logout();
        }

        async Task BtnVigneti_Tap()
        {
            IMieiVigneti.Menu Pagina = new IMieiVigneti.Menu();
            await Navigation.PushAsync(Pagina);
        }

        async Task BtnRilievo_Tap()
        {
            // The first level of App.Luogo still unset (Ente, then Vigna, then Vigneto) decides
            // which selection page opens; when all three are set, the user goes straight to
            // category selection.
            if (App.Luogo.Ente == null)
            {
                Pagina.Rilievo.SelezionaEnte Pagina = new Pagina.Rilievo.SelezionaEnte(null);
                await Navigation.PushAsync(Pagina);
            }
            else if (App.Luogo.Vigna == null)
            {
                Pagina.Rilievo.SelezionaVigna Pagina = new Pagina.Rilievo.SelezionaVigna(App.Luogo.Ente, null);
                await Navigation.PushAsync(Pagina);
            }
            else if (App.Luogo.Vigneto == null)
            {
                Pagina.Rilievo.SelezionaVigneto Pagina = new Pagina.Rilievo.SelezionaVigneto(App.Luogo.Vigna, null);
                await Navigation.PushAsync(Pagina);
            }
            else
            {
                Pagina.Rilievo.SelezionaCategoria Pagina = new Pagina.Rilievo.SelezionaCategoria();
                await Navigation.PushAsync(Pagina);
            }
        }

        async Task BtnMonitoraggio_Tap()
        {
            Monitoraggio.Mappa Pagina = new Monitoraggio.Mappa();
            await Navigation.PushAsync(Pagina);

            // The badge is reset only after the map page has been pushed, and the count is saved
            // so it stays at zero.
            App.User.NumBadge = 0;
            App.User.Save();
            Plugin.Badge.CrossBadge.Current.ClearBadge();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            DataUltimoAppearing = DateTime.Now;
            // A null LastActivity shows "-" instead of a date.
            LblLastActivity.Text = App.User.LastActivity?.ToString("dd.MM.yyyy") ?? "-";
            CirBadge.Text       = App.User.NumBadge.ToString();
            CirBadge.IsVisible  = App.User.NumBadge > 0;
            LblNomeUtente.Text  = App.User.NomeCompleto;

            if (Common.EsisteRilievoInCorso())
            {
                Common.CaricaRilievoInCorso();
                if (await DisplayAlert("Carichi rilievo?", "Rilievo in corso", Testo.SI, Testo.annulla))
                {
                    Common.CaricaRilievoInCorso();
                    await Task.Delay(500);
                    Pagina.Rilievo.Dati Pagina = new Pagina.Rilievo.Dati(App.RilievoInCorso, App.Luogo);
                    await Navigation.PushAsync(Pagina);
                }
                else
                {
                    // Declining discards both the in-memory survey and the stored one, so the
                    // prompt does not return on the next appearance.
                    App.RilievoInCorso = null;
                    Common.CancellaRilievoInCorso();
                }
            }
            else if(App.User.Nazione.IsEmpty() && FirstAppearing)
            {
                // This runs only on the first appearance, with no survey in progress and an empty
                // Nazione.
                await Task.Delay(500);
                Pagina.Utente.Profilo Pagina = new Profilo();
                await Navigation.PushAsync(Pagina);
            }

            // The flag is cleared on every first appearance, whichever branch ran, so the profile
            // redirect happens at most once per page instance.
            if (FirstAppearing) FirstAppearing = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (FirstSizing)
            {
                // A duration of 0 moves the menu below the screen at once, using the height just
                // allocated.
                MenuPrincipale.TranslateTo(0, MenuPrincipale.Height, 0);
                FirstSizing = false;
            }
        }

        async Task ToolbarBottom_LeftClick(object sender, EventArgs e)
        {
            if (MenuPrincipale.IsOpen)
            {
                // The translation is not awaited, so IsOpen changes before the slide finishes.
                MenuPrincipale.TranslateTo(0, MenuPrincipale.Height, 250);
                MenuPrincipale.IsOpen = false;
            }
            else
            {
                MenuPrincipale.TranslateTo(0, 0, 250);
                MenuPrincipale.IsOpen = true;
            }
        }

        async Task BtnFoto_Click(object sender, EventArgs e)
        {
            CatturaFoto CatturaFoto = new CatturaFoto(null);
            await Navigation.PushAsync(CatturaFoto);
        }

        protected override bool OnBackButtonPressed()
        {
            if (MenuPrincipale.IsOpen)
            {
                // With the menu open, a back press only closes the menu and is consumed.
                ToolbarBottom_LeftClick(this, EventArgs.Empty);
                return true;
            }

            double TempoDalPrecedente = (DateTime.Now - DataUltimoAppearing).TotalSeconds;
            // A back press within 1.2 seconds of appearing is swallowed: 0.8 s is ignored, 1.5 s
            // goes to the base handler, and a negative gap also goes through.
            if (TempoDalPrecedente > 0 && TempoDalPrecedente < 1.2) return true;

            return base.OnBackButtonPressed();
        }
    }
}
