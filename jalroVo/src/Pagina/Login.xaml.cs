/*
 * Handles the login screen. A successful login is followed by a data sync, after which Home
 * becomes the main page and the device's push subscription moves to a topic for this user.
 * Register and forgot-password open modal pages prefilled with the typed email. Errors from login,
 * sync or fetching registration data appear as a HUD error message and leave the user on this
 * page.
 */
using Plugin.FirebasePushNotification;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Login : ContentPage
	{
		public Login ()
		{
			InitializeComponent ();
            TxtEmail.Placeholder = Properties.Testo.e_mail.ToUpper();
            TxtPassword.Placeholder = Properties.Testo.password.ToUpper();
            BtnLogin.Text = Properties.Testo.login;
            BtnRegister.Text = Properties.Testo.registrati;
            LblPasswordDimenticata.Text = Properties.Testo.password_dimenticata;
            BtnLogin.Click += BtnLogin_Click;
            BtnRegister.Click += BtnRegister_Click;
            LblPasswordDimenticata.OnTap(LblPasswordDimenticata_Tap);

        }

        async Task BtnRegister_Click(object arg1, EventArgs arg2)
        {
            try
            {
                CrossHud.Current.Show();
                // The current UI culture's two-letter code is sent in upper case, for example "it"
                // becomes "IT".
                DatiRegistrazione datiRegistrazione = await WebApi.GetDatiRegistrazione(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper());
                CrossHud.Current.Dismiss();
                Registrazione sottoscrizione = new Registrazione(TxtEmail.Text, datiRegistrazione);
                await Navigation.PushModalAsync(sottoscrizione);
            }
            catch(Exception ex)
            {
                // ShowError also takes the place of the loading HUD, which is still showing if the
                // fetch failed before Dismiss.
                CrossHud.Current.ShowError(ex.Message);
            }
        }

        async Task LblPasswordDimenticata_Tap()
        {
            PasswordDimenticata pwdDimenticata = new PasswordDimenticata(TxtEmail.Text);
            await Navigation.PushModalAsync(pwdDimenticata);
        }

        async Task BtnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                CrossHud.Current.Show(Properties.Testo.login_in_corso);
                await App.Login(TxtEmail.Text, TxtPassword.Text);
                // The same HUD stays visible; only its text changes between the login and sync
                // steps.
                CrossHud.Current.Show(Properties.Testo.sincronizzazione_anagrafiche_in_corso);
                await App.SyncAnagrafiche(60);
                CrossHud.Current.Dismiss();
                App.Current.MainPage = new NavigationPage(new Pagina.Home());

                try
                {
                    // Update iscrizione notifiche
                    CrossFirebasePushNotification.Current.UnsubscribeAll();
                    CrossFirebasePushNotification.Current.Subscribe(Utils.EscapeTopic("user-" + App.User.Email));
                }
                catch(Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message);
            }
            
        }
    }
}
