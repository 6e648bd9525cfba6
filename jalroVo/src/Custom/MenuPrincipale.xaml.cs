/*
 * Builds a grid-based main menu whose buttons get localized captions and open the app's pages
 * through the element's Navigation stack. The constructor fills the captions and wires each
 * button's Click to its handler. Most handlers push one page. The statistics entry only shows a
 * notice, and the surroundings entry depends on the current user's permission. The survey entry
 * reads the shared App.Luogo selection and resumes at the first level still unset, so where it
 * goes depends on choices made elsewhere.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using _jalroVo.Pagina.Impostazioni;
using _jalroVo.Pagina;
using _jalroVo.Pagina.IMieiVigneti;
using _jalroVo.Pagina.Intornoame;
using _jalroVo.Pagina.Monitoraggio;
using _jalroVo.Pagina.Rilievo;
using _jalroVo.Popup;

using Rg.Plugins.Popup.Extensions;

namespace _jalroVo.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPrincipale : Grid
    {
        public bool IsOpen;

        public MenuPrincipale() {
            // Captions and handlers can only be set after this call, because it creates the named
            // button fields. The upload caption alone is shown in upper case.
            InitializeComponent();

            BtnRileva.Text = Properties.Testo.rileva;
            BtnStudia.Text = Properties.Testo.studia;
            BtnUpload.Text = Properties.Testo.upload.ToUpper();
            BtnStatistiche.Text = Properties.Testo.statistiche;
            BtnIntornoAMe.Text = Properties.Testo.intorno_a_me;
            BtnIMIeiVigneti.Text = Properties.Testo.i_miei_vigneti;
            BtnMonitoraggio.Text = Properties.Testo.il_mio_monitoraggio;
            BtnImpostazioni.Text = Properties.Testo.impostazioni;

            // These handlers return a Task, so each button's Click event takes asynchronous
            // handlers rather than a plain void EventHandler.
            BtnRileva.Click += BtnRileva_Click;
            BtnStudia.Click += BtnStudia_Click;
            BtnUpload.Click += BtnUpload_Click;
            BtnStatistiche.Click += BtnStatistiche_Click;
            BtnIntornoAMe.Click += BtnIntornoAMe_Click;
            BtnMonitoraggio.Click += BtnMonitoraggio_Click;
            BtnIMIeiVigneti.Click += BtnIMIeiVigneti_Click;
            BtnImpostazioni.Click += BtnImpostazioni_Click;
        }

        private async System.Threading.Tasks.Task BtnStatistiche_Click(object arg1, EventArgs arg2) {
            // The statistics button has no page of its own; it only shows this message.
            await Utils.ShowMessage(Navigation, "Coming soon...");
        }

        private async System.Threading.Tasks.Task BtnIntornoAMe_Click(object arg1, EventArgs arg2) {
            // Users without the surroundings feature never reach the map. On iOS they get a plain
            // message; on other platforms they get a popup that leads to the payment page.
            if (!App.User.AbilitatoIntornoAMe) {
                if (Device.RuntimePlatform == Device.iOS) {
                    await Utils.ShowMessage(Navigation, Properties.Testo.non_abilitato_intornoame_ios);
                } else {
                    var popup = new Message(title: null, message: Properties.Testo.non_abilitato_intornoame_android);
                    await Navigation.PushPopupAsync(popup);
                    // The payment link opens from the popup's Disappearing event, so it only opens
                    // once the user dismisses the message.
                    popup.Disappearing += (e, i) => {
                        Xamarin.Essentials.Launcher.OpenAsync(Const.URL_PAGAMENTI);
                    };
                }

                return;
            }

            var intornoame = new Pagina.Intornoame.Mappa();
            await Navigation.PushAsync(intornoame);
        }

        private async System.Threading.Tasks.Task BtnMonitoraggio_Click(object sender, EventArgs e) {
            var page = new Pagina.Monitoraggio.Mappa();
            await Navigation.PushAsync(page);
        }

        private async System.Threading.Tasks.Task BtnImpostazioni_Click(object sender, EventArgs e) {
            var page = new Pagina.Impostazioni.Menu();
            await Navigation.PushAsync(page);
        }

        private async System.Threading.Tasks.Task BtnIMIeiVigneti_Click(object sender, EventArgs e) {
            var page = new Pagina.IMieiVigneti.Menu();
            await Navigation.PushAsync(page);
        }

        private async System.Threading.Tasks.Task BtnUpload_Click(object sender, EventArgs e) {
            var page = new Pagina.Upload();
            await Navigation.PushAsync(page);
        }

        private async System.Threading.Tasks.Task BtnStudia_Click(object sender, EventArgs e) {
            var page = new Pagina.Impostazioni.Studia();
            await Navigation.PushAsync(page);
        }

        private async System.Threading.Tasks.Task BtnRileva_Click(object sender, EventArgs e) {
            // Resumes the survey at the first unset level of App.Luogo and passes the level above
            // it to the selection page. For example, with an Ente chosen but no Vigna,
            // SelezionaVigna(Ente) opens. With Ente, Vigna and Vigneto all set, the user goes
            // straight to category selection.
            if (App.Luogo.Ente == null) {
                var page = new Pagina.Rilievo.SelezionaEnte();
                await Navigation.PushAsync(page);
            } else
                if (App.Luogo.Vigna == null) {
                    var page = new Pagina.Rilievo.SelezionaVigna(App.Luogo.Ente);
                    await Navigation.PushAsync(page);
                } else 
                    if (App.Luogo.Vigneto == null) {
                        var page = new Pagina.Rilievo.SelezionaVigneto(App.Luogo.Vigna);
                        await Navigation.PushAsync(page);
                    } else {
                        var page = new Pagina.Rilievo.SelezionaCategoria();
                        await Navigation.PushAsync(page);
                   }
        }
    }
}
