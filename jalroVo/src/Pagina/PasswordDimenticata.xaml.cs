/*
 * Runs a two-step password change in a modal page. The first button checks that the email and new
 * password are filled in and that the password has at least six characters, then sends the change
 * request. The second button sends the same email with the code the user typed in, then closes the
 * modal. After a successful request, the email field, password field and request button are
 * disabled, so the confirmation goes out with the same email the code was requested for. Either
 * web call's failure is shown through the HUD error.
 */
using System;
using System.Threading.Tasks;
using _jalroVo.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PasswordDimenticata : ContentPage
	{
		/// <summary>
		/// The email argument prefills TxtEmail, and all visible labels come from the Testo
		/// resources.
		/// </summary>
		public PasswordDimenticata(string email)
		{
			InitializeComponent();

            LblRichiestaCambioPassword.Text = Testo.richiesta_cambio_password;
            TxtEmail.Placeholder = Testo.e_mail.ToUpper();
            TxtPassword.Placeholder = Testo.nuova_password.ToUpper();
            BtnInviaRichiesta.Text = Testo.invia_richiesta;
            LblPasswordDimenticata.Text = Testo.messaggio_inserimento_codice;
            BtnConferma.Text = Testo.conferma_cambio_password;
            TxtEmail.Text = email;

            this.BtnInviaRichiesta.Click += this.BtnInviaRichiesta_Click;
            this.BtnConferma.Click += this.BtnConferma_Click;
            this.BtnChiudi.OnTap(this.BtnChiudi_Tap);
        }

        private async Task BtnInviaRichiesta_Click(object arg1, EventArgs arg2)
        {
            try
            {
                // These checks return before the HUD is shown, so nothing has to be dismissed on
                // these early exits.
                if (TxtEmail.Text.IsEmpty() || TxtPassword.Text.IsEmpty())
                {
                    await DisplayAlert("Attenzione", "Campi email e password obbligatori", Testo.OK);
                    return;
                }

                // The count is in characters: "abc12" (5) is rejected and "abc123" (6) passes.
                if (TxtPassword.Text.Length < 6)
                {
                    await DisplayAlert("Attenzione", "La password deve contenere almeno 6 caratteri", Testo.OK);
                    return;
                }

                CrossHud.Current.Show("Invio richiesta cambio password..");

                await WebApi.RichiestaCambioPassword(new CambioPassword { Email = TxtEmail.Text, Password = TxtPassword.Text });

                CrossHud.Current.Dismiss();

                await DisplayAlert("Conferma cambio password", "Per confermare il cambio password è necessario inserire il codice ricevuto via mail nella relativa casella di testo e poi premere CONFERMA CAMBIO PASSWORD", Testo.OK);

                // The fields stay locked for the rest of the page's life, so a different email
                // cannot be paired with the code.
                TxtEmail.IsEnabled = false;
                TxtPassword.IsEnabled = false;
                BtnInviaRichiesta.IsEnabled = false;
            }
            catch (Exception e)
            {
                // The request message may still be on screen when an exception lands here.
                CrossHud.Current.ShowError(e.Message, 2);
            }
        }

        private async Task BtnConferma_Click(object arg1, EventArgs arg2)
        {
            try
            {
                // The password is not checked here; this request carries the code instead.
                if (TxtEmail.Text.IsEmpty() || TxtCodice.Text.IsEmpty())
                {
                    await DisplayAlert("Attenzione", "Campi email e codice obbligatori", Testo.OK);
                    return;
                }

                CrossHud.Current.Show("Invio conferma cambio password..");

                await WebApi.ConfermaCambioPassword(new CambioPassword { Email = TxtEmail.Text, Codice = TxtCodice.Text });

                CrossHud.Current.Dismiss();

                await DisplayAlert("Cambio password confermato", "Il cambio password è avvenuto correttamente! Torna alla login ed effettua nuovamente l'accesso con le nuove credenziali", Testo.OK);
                // The modal closes only after the user dismisses the success alert.
                await Navigation.PopModalAsync();
            }
            catch (Exception e)
            {
                CrossHud.Current.ShowError(e.Message, 2);
            }
        }

        /// <summary>
        /// Closes the modal at any step, whether or not a request was already sent.
        /// </summary>
        private async Task BtnChiudi_Tap()
        {
            await Navigation.PopModalAsync();
        }
    }
}
