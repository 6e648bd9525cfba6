/*
 * Runs a data sync when the page is first shown and, when it succeeds, replaces the app's main
 * page with a navigation page rooted at Home. SyncData hides the retry and offline buttons and
 * shows the spinner while it works. On failure it shows them again, with a message that depends on
 * the exception type. An authorization failure also opens a re-authentication popup, and that
 * popup's success event runs SyncData again, so the sync restarts without a tap on retry.
 */
using _jalroVo.Popup;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Loading : ContentPage
	{
        bool FirstAppearing = true;
        bool FirstSizing = true;

		public Loading ()
		{
			InitializeComponent ();
            BtnRiprova.Text = Properties.Testo.riprova;
            BtnOffline.Text = Properties.Testo.continua_offline;
            BtnRiprova.Click += BtnRiprova_Click;
            BtnOffline.Click += BtnOffline_Click;
        }

        /// <summary>
        /// Skips the sync and opens Home directly, keeping whatever data is already on the device.
        /// </summary>
        async Task BtnOffline_Click(object arg1, EventArgs arg2)
        {
            App.Current.MainPage = new NavigationPage(new Pagina.Home());
        }

        async Task BtnRiprova_Click(object sender, EventArgs e)
        {
            await SyncData();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag lets the automatic sync start only on the first appearance, so returning to
            // this page does not start it again.
            if (FirstAppearing)
            {
                SyncData();
                FirstAppearing = false;
            }
        }

        async Task SyncData()
        {
            try
            {
                BtnRiprova.IsVisible = false;
                BtnOffline.IsVisible = false;
                ActLoading.IsRunning = true;
                ActLoading.IsVisible = true;

                LblMessaggio.Text = Properties.Testo.sincronizzazione_in_corso;
                // This line throws before the navigation below when the sync fails, so the page
                // stays on screen and one of the catch blocks handles the error.
                await App.SyncAnagrafiche(20);
                App.Current.MainPage = new NavigationPage(new Pagina.Home());
            }
            catch (UnauthorizedAccessException e)
            {
                BtnRiprova.IsVisible = true;
                BtnOffline.IsVisible = true;
                ActLoading.IsRunning = false;
                ActLoading.IsVisible = false;
                LblMessaggio.Text = Properties.Testo.Errore_ErroreComunicazioneServer;

                Riautenticazione riautenticazione = new Riautenticazione();
                // When authentication succeeds the handler runs SyncData again, which hides the
                // buttons and shows the spinner once more.
                riautenticazione.AutenticazioneEffettuata += Popup_autenticazione_AutenticazioneEffettuata;
                await Navigation.PushPopupAsync(riautenticazione);
            }
            catch(ConnectionException e)
            {
                BtnRiprova.IsVisible = true;
                BtnOffline.IsVisible = true;
                ActLoading.IsRunning = false;
                ActLoading.IsVisible = false;
                LblMessaggio.Text = Properties.Testo.sei_offline;
            }
            catch (Exception e)
            {
                BtnRiprova.IsVisible = true;
                BtnOffline.IsVisible = true;
                ActLoading.IsRunning = false;
                ActLoading.IsVisible = false;
                LblMessaggio.Text = Properties.Testo.errore_sincronizzazione_dati;
            }
        }

        /// <summary>
        /// This handler is async void because it is attached to an event; exceptions from SyncData
        /// are handled inside SyncData itself.
        /// </summary>
        async void Popup_autenticazione_AutenticazioneEffettuata(object sender, EventArgs e)
        {
            await SyncData();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (FirstSizing)
            {
                FirstSizing = false;
            }
        }
    }
}
