/*
 * Page that runs a data sync through App.SyncAnagrafiche, once automatically on first appearance
 * and again on each button click. Every run hides the button, shows the spinner and a progress
 * message, then restores the button and spinner and picks a final message by outcome. An
 * UnauthorizedAccessException opens a Riautenticazione popup, whose AutenticazioneEffettuata event
 * starts the sync again.
 */
using _jalroVo.Custom;
using _jalroVo.Popup;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Impostazioni
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Sync : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Keeps the automatic sync to the first OnAppearing, so returning to the page does not
        /// start another run.
        /// </summary>
        private bool FirstAppearing = true;
        private bool FirstSizing = true;

        public Sync()
        {
            InitializeComponent();

            ToolbarMid.Text = Properties.Testo.sync;
            BtnSync.Text = Properties.Testo.sync;

            BtnSync.Click += BtnSync_Click;
        }

        private async Task BtnSync_Click(object sender, EventArgs e)
        {
            await SyncData();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (FirstAppearing)
            {
                // The task is discarded so OnAppearing returns at once; SyncData updates the UI
                // itself as it finishes.
                _ = SyncData();
                FirstAppearing = false;
            }
        }

        private async Task SyncData()
        {
            try
            {
                // Bottone sync nascosto, barra attività visibile
                BtnSync.IsVisible = false;
                ActLoading.IsRunning = true;
                ActLoading.IsVisible = true;
                LblMessaggio.Text = Properties.Testo.sincronizzazione_in_corso;

                // Eseguo il metodo per la sincronizzazione delle anagrafiche
                await App.SyncAnagrafiche(60);

                // Riabilito bottone e nascondo la barra di attività
                BtnSync.IsVisible = true;
                ActLoading.IsRunning = false;
                ActLoading.IsVisible = false;
                LblMessaggio.Text = Properties.Testo.dati_sincronizzati_correttamente;
            }
            catch (UnauthorizedAccessException)
            {
                // Authentication failure: the UI is restored before the popup opens, so the button
                // remains usable if the popup is dismissed.
                BtnSync.IsVisible = true;
                ActLoading.IsRunning = false;
                ActLoading.IsVisible = false;
                LblMessaggio.Text = Properties.Testo.Errore_ErroreComunicazioneServer;

                Riautenticazione Popup_autenticazione = new Riautenticazione();
                // Each failure builds a new popup with its own subscription; a successful
                // re-authentication reruns SyncData, which can open another popup if it fails
                // again.
                Popup_autenticazione.AutenticazioneEffettuata += Popup_autenticazione_AutenticazioneEffettuata;
                await Navigation.PushPopupAsync(Popup_autenticazione);
            }
            catch (ConnectionException)
            {
                BtnSync.IsVisible = true;
                ActLoading.IsRunning = false;
                ActLoading.IsVisible = false;
                LblMessaggio.Text = Properties.Testo.sei_offline;
            }
            catch (Exception)
            {
                // Catch-all for every other failure; it must stay after the specific catches,
                // since C# uses the first matching catch.
                BtnSync.IsVisible = true;
                ActLoading.IsRunning = false;
                ActLoading.IsVisible = false;
                LblMessaggio.Text = Properties.Testo.errore_sincronizzazione_dati;
            }
        }

        /// <summary>
        /// async void matches the event handler signature.
        /// </summary>
        private async void Popup_autenticazione_AutenticazioneEffettuata(object sender, EventArgs e)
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
