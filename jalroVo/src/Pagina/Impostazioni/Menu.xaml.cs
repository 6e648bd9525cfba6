/*
 * Settings menu page: the constructor fills the button labels from the Properties.Testo text
 * resources and attaches one click handler per button. Most handlers push a new sub-page onto this
 * page's navigation stack. The disclaimer button opens a web page outside the app, the support
 * button opens a prefilled email, and the toolbar button pops this page to go back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Impostazioni
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : ContentPage
    {

        public Menu()
        {
            // Must run before the next lines, because the named controls are created from the XAML
            // here and would be null until then.
            InitializeComponent();
            
            // The disclaimer button gets no text here, so it keeps whatever label the XAML gives
            // it.
            ToolbarMid.Text = Properties.Testo.impostazioni;
            BtnProfiloUtente.Text = Properties.Testo.profilo_utente;
            BtnNotifiche.Text = Properties.Testo.notifiche_push;
            BtnSync.Text = Properties.Testo.sync;
            BtnDocumentiTutorial.Text = Properties.Testo.documenti_tutorial;
            BtnComeFunziona.Text = Properties.Testo.come_funziona;
            BtnContattaSupport.Text = Properties.Testo.contatta_support;

            // The handlers return Task, so these controls' Click events take Task-returning
            // delegates. Subscribing in the constructor attaches each handler once per page
            // instance.
            ToolbarMid.Click += ToolbarMid_Click;
            BtnProfiloUtente.Click += BtnProfiloUtente_Click;
            BtnNotifiche.Click += BtnNotifiche_Click;
            BtnSync.Click += BtnSync_Click;
            BtnDocumentiTutorial.Click += BtnDocumentiTutorial_Click;
            BtnComeFunziona.Click += BtnComeFunziona_Click;
            BtnContattaSupport.Click += BtnContattaSupport_Click;
            BtnDisclamer.Click += BtnDisclamer_Click;
          
        }

        private async Task BtnDisclamer_Click(object arg1, EventArgs arg2)
        {
            // Hands the link to the platform, which opens it outside the app.
            await Launcher.OpenAsync("http://privacy.example/Privacy.html");

        }

        private async Task BtnContattaSupport_Click(object arg1, EventArgs arg2)
        {
            // Email.ComposeAsync can throw, for example when the device has no mail client. The
            // catch shows the exception message to the user instead of letting it escape the
            // handler.
            try
            {
                await Xamarin.Essentials.Email.ComposeAsync
                    (new EmailMessage
                    {
                        Subject = Properties.Testo.email_support_oggetto,
                        Body = "",
                        To = new List<string> { "support@vendor.example" }
                        
                    });
            }
            catch (Exception ex)
            {
                await Utils.ShowMessage(Navigation, ex.Message);
            }
        }

        private async Task BtnComeFunziona_Click(object arg1, EventArgs arg2)
        {
            // A new page is built on every tap, so each visit starts fresh, and going back returns
            // to this menu.
            var pagina = new ComeFunziona();

            await Navigation.PushAsync(pagina);
        }

        private async Task BtnDocumentiTutorial_Click(object arg1, EventArgs arg2)
        {
            var pagina = new DocumentiTutorial();

            await Navigation.PushAsync(pagina);
        }

        private Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            // Returns to the page that pushed this menu.
            return Navigation.PopAsync();
        }

        bool FirstSize = true;
        async Task BtnSync_Click(object sender, EventArgs e)
        {
            var pagina = new Sync();
            await Navigation.PushAsync(pagina);

        }

        async Task BtnNotifiche_Click(object sender, EventArgs e)
        {
            var pagina = new Notifiche();
            await Navigation.PushAsync(pagina);
        }

        async Task BtnProfiloUtente_Click(object sender, EventArgs e)
        {
            // This is the Menu class in the Utente namespace, not this settings page.
            var pagina = new Utente.Menu();
            await Navigation.PushAsync(pagina);
        }

    }
}
