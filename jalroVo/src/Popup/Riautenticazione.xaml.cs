/*
 * Popup that asks the user to sign in again: it fills in the stored email, sends email and
 * password to WebApi.Login, stores the returned token on App.User, closes itself and only then
 * raises AutenticazioneEffettuata. The cancel button and a tap on the top view both close it
 * without raising the event.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Riautenticazione : Custom.PopupPage
    {
        /// <summary>
        /// Raised only after a successful login, once the popup has been popped, with the OK button
        /// as sender.
        /// </summary>
        public event EventHandler<EventArgs> AutenticazioneEffettuata;
        public Riautenticazione ()
		{
			InitializeComponent();
            BtnOk.Text = Properties.Testo.OK;
            BtnAnnulla.Text = Properties.Testo.annulla;
            LblMessage.Text = Properties.Testo.errore_messaggio_autenticazione;
            TxtEmail.Placeholder = Properties.Testo.e_mail;
            TxtPassword.Placeholder = Properties.Testo.password;

            TxtEmail.Text = App.User.Email;

            // EVENTI DEI BOTTONI
            BtnOk.Clicked += BtnOk_Clicked;
            BtnAnnulla.Clicked += BtnAnnulla_Clicked;
            ViewTop.OnTap(ViewTop_Tap);
        }

        async void BtnAnnulla_Clicked(object sender, EventArgs e)
        {
            await PopPopupAsync();
        }

        async void BtnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // chiamo il servizio
                LblMessage.Text = Properties.Testo.login_in_corso;
                CrossHud.Current.Show(Properties.Testo.login_in_corso);
                var resp = await WebApi.Login(TxtEmail.Text, TxtPassword.Text);

                // salvo il token
                App.User.AccessToken = resp.access_token;
                App.User.TokenType = resp.token_type;
                // Both token fields are set before Save, so Save sees the new token.
                App.User.Save();
                CrossHud.Current.Dismiss();
                await PopPopupAsync();
                AutenticazioneEffettuata?.Invoke(sender, EventArgs.Empty);

            }
            catch (Exception ex)
            {
                // On failure the popup stays open and shows the exception text in LblMessage so
                // the user can try again; the event is not raised.
                CrossHud.Current.ShowError();
                LblMessage.Text = ex.Message;
            }
        }

        private async Task ViewTop_Tap()
        {
            await PopPopupAsync();
        }
    }
}
