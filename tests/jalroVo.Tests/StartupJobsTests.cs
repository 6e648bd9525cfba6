/*
 * Drives the app headlessly through start-up, sign-in, registration, password reset, the Home menu
 * and logout, and checks pages, labels, dialogs and the local database. Each test first puts the
 * app into a signed-in or signed-out state through AppHost. It then acts through Phone (launch,
 * tap, type, pick, back) and reads results from HeadlessPlatform's top page, its pending dialogs
 * and the popup stack. The tests share the xUnit collection "app", so they never run in parallel
 * with each other. Tests that change global state (the online flag, the API address) restore it in
 * finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using _jalroVo;
using _jalroVo.Properties;
using JalroVoDevice;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace jalroVo.Tests
{
    // Start-up, sign-in, registration, forgotten password, Home and logout.
    [Collection("app")]
    public class StartupJobsTests
    {
        /// <summary>
        /// Used only for its Address, to fetch the development mail outbox in the password-reset
        /// test.
        /// </summary>
        readonly AppHost Host;

        public StartupJobsTests(AppHost host) { Host = host; }

        static string Alert()
        {
            // First throws when no dialog is pending, so the helper may only be called right after
            // an action that raises one.
            var dialog = HeadlessPlatform.PendingDialogs.First();
            // Answers Cancel when the dialog has one, otherwise Accept, so a dialog with only one
            // button is dismissed too.
            Phone.Answer(dialog.Cancel ?? dialog.Accept);
            return dialog.Message;
        }

        /// <summary>
        /// The cast throws if the named element is not a Label.
        /// </summary>
        static string Text(string name) => ((Label)Phone.Get(name)).Text;

        static void SetToken(string token)
        {
            using (var conn = App.DBConnect())
            {
                // Throws on an empty User table, so a signed-in start must come first.
                var user = conn.Table<User>().First();
                user.AccessToken = token;
                conn.Update(user);
            }
        }

        [Fact]
        public void StartupSyncsOrOffersOfflineAndReauthenticates()
        {
            AppHost.StartSignedIn();
            try
            {
                // While offline, start-up stays on Loading, and Riprova only shows the offline
                // message again. Only BtnOffline moves on to Home, without syncing.
                Phone.Online(false);
                Phone.Launch();
                Assert.IsType<_jalroVo.Pagina.Loading>(HeadlessPlatform.TopPage);
                Assert.Equal(Testo.sei_offline, Text("LblMessaggio"));
                Phone.Tap("BtnRiprova");
                Assert.Equal(Testo.sei_offline, Text("LblMessaggio"));
                Phone.Tap("BtnOffline");
                Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave later tests in the
                // collection offline.
                Phone.Online(true);
            }

            // A token the server does not accept makes the start-up sync fail with the generic
            // communication error and opens the re-authentication popup, prefilled with the stored
            // email.
            SetToken("stale");
            Phone.Launch();
            Assert.Equal(Testo.Errore_ErroreComunicazioneServer, ((Label)HeadlessPlatform.TopPage.FindByName("LblMessaggio")).Text);
            Assert.IsType<_jalroVo.Popup.Riautenticazione>(PopupNavigation.Instance.PopupStack.Single());
            Assert.Equal("demo@vineyard.local", ((Entry)Phone.Get("TxtEmail")).Text);
            Phone.Type("TxtPassword", "demo123");
            Phone.Tap("BtnOk");
            // A correct password closes the popup and lets start-up continue to Home.
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);

            Phone.Launch();
            // A further launch with the renewed token reaches Home showing the user's name.
            Assert.Contains("LblNomeUtente (Label): \"Mario Rossi\"", Phone.Show());
        }

        [Fact]
        public void LoginRefusesAWrongPasswordThenReachesHomeWithTheUsersName()
        {
            // With a wrong password start-up stays on Login, and the HUD status carries the error
            // text.
            AppHost.StartSignedIn(password: "sbagliata");
            Assert.IsType<_jalroVo.Pagina.Login>(HeadlessPlatform.TopPage);
            Assert.Equal(Testo.utente_password_errati, AndroidHUD.AndHUD.Shared.Status);

            Phone.Type("TxtPassword", "demo123");
            Phone.Tap("BtnLogin");
            Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);
            Assert.Contains("LblNomeUtente (Label): \"Mario Rossi\"", Phone.Show());
        }

        [Fact]
        public void RegistrationChecksInOrderThenLogsTheNewUserIn()
        {
            var email = "reg" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@vigna.it";
            AppHost.StartSignedOut();
            Phone.Tap("BtnRegister");
            Assert.IsType<_jalroVo.Pagina.Registrazione>(HeadlessPlatform.TopPage);

            // Each BtnConferma press raises only the first failing check: missing email or
            // password, bad email, bad password, missing name, bad phone, then unaccepted terms.
            // Each step fixes just the field that the last alert named.
            Phone.Tap("BtnConferma");
            Assert.Equal(Testo.errore_email_password_mancanti, Alert());
            // "reg@vigna" has no dot after the @, so it fails the same way as "a@vigna" below,
            // while "abc" is still too short.
            Phone.Type("TxtEmail", "reg@vigna");
            Phone.Type("TxtPassword", "abc");
            Phone.Tap("BtnConferma");
            Assert.Equal(Testo.errore_email_non_valida, Alert());
            Phone.Type("TxtEmail", email);
            Phone.Tap("BtnConferma");
            Assert.Equal(Testo.errore_password_non_valida, Alert());
            Phone.Type("TxtPassword", "abcdef");
            Phone.Tap("BtnConferma");
            Assert.Equal(Testo.inserire_un_valore.FormatWith(Testo.nome), Alert());
            Phone.Type("TxtNome", "Luca");
            Phone.Type("TxtCognome", "Bianchi");
            // The hyphen makes this number invalid; "+39333" later passes.
            Phone.Type("TxtCellulare", "333-12");
            Phone.Pick("DdlLingua", 0);
            // Region row 1, then province and town row 0, gives Siena and Montalcino. The town is
            // stored as code 052037.
            Phone.Pick("DdlRegione", 1);
            Phone.Pick("DdlProvincia", 0);
            Phone.Pick("DdlComune", 0);
            var screen = Phone.Show();
            Assert.Contains("\"Provincia\" = \"Siena\"", screen);
            Assert.Contains("\"Comune\" = \"Montalcino\"", screen);
            Phone.Tap("BtnConferma");
            Assert.Equal(Testo.errore_numero_telefono_non_valido, Alert());
            Phone.Type("TxtCellulare", "+39333");
            Phone.Tap("BtnConferma");
            Assert.Equal(Testo.errore_accettare_termini_e_condizioni, Alert());

            Phone.Check("ChkAccetta");
            Phone.Tap("BtnConferma");
            Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);
            Assert.Equal("Luca Bianchi", Text("LblNomeUtente"));
            Assert.Equal(email, App.User.Email);
            Assert.Equal("052037", App.User.Comune);
        }

        [Fact]
        public async Task ForgottenPasswordIsChangedWithTheMailedCode()
        {
            var email = "pwd" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@vigna.it";
            // The account is created through the API, so the UI test starts from an existing user.
            await WebApi.Registrazione(new RichiestaRegistrazione { Email = email, Password = "vecchia1", Nome = "Anna", Cognome = "Verdi", Lingua = "IT", Nazione = "FR" });
            AppHost.StartSignedOut();
            Phone.Type("TxtEmail", email);
            // The email typed on Login is carried over to the reset page.
            Phone.Tap("LblPasswordDimenticata");
            Assert.IsType<_jalroVo.Pagina.PasswordDimenticata>(HeadlessPlatform.TopPage);
            Assert.Equal(email, ((Entry)Phone.Get("TxtEmail")).Text);

            // "nuova" has five characters and is refused; "nuova1" is accepted.
            Phone.Type("TxtPassword", "nuova");
            Phone.Tap("BtnInviaRichiesta");
            Assert.Equal("La password deve contenere almeno 6 caratteri", Alert());
            Phone.Type("TxtPassword", "nuova1");
            Phone.Tap("BtnInviaRichiesta");
            Assert.StartsWith("Per confermare", Alert());
            // Once the request is sent, the new password is locked until the code is confirmed.
            Assert.False(((Entry)Phone.Get("TxtPassword")).IsEnabled);

            string outbox;
            using (var http = new HttpClient())
                outbox = await http.GetStringAsync(Host.Address + "dev/outbox");
            // The outbox is a JSON array; the last mail to this address holds the current code.
            var mail = JArray.Parse(outbox).Last(m => (string)m["To"] == email);
            // The first run of six digits in the mail text is taken as the code.
            Phone.Type("TxtCodice", Regex.Match((string)mail["Text"], @"\d{6}").Value);
            Phone.Tap("BtnConferma");
            Assert.StartsWith("Il cambio password è avvenuto", Alert());
            Assert.IsType<_jalroVo.Pagina.Login>(HeadlessPlatform.TopPage);

            Phone.Type("TxtPassword", "nuova1");
            Phone.Tap("BtnLogin");
            Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);
        }

        [Fact]
        public void HomeMenuResumePromptAndLogout()
        {
            AppHost.StartSignedIn();
            // The left toolbar button opens the menu; a TranslationY of 0 means it has fully slid
            // in.
            Phone.Tap("ToolbarBottom.BtnLeft");
            var menu = (_jalroVo.Custom.MenuPrincipale)Phone.Get("MenuPrincipale");
            Assert.True(menu.IsOpen);
            Assert.Equal(0, menu.TranslationY);
            Phone.Tap("MenuPrincipale.BtnStatistiche");
            Assert.Equal("Coming soon...", ((Label)Phone.Get("LblMessage")).Text);
            // After two Back presses the Coming soon screen is gone, the menu is closed and Home
            // is on top.
            Phone.Back();
            Phone.Back();
            Assert.False(menu.IsOpen);
            Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);

            // A survey left in progress makes the next launch ask "Carichi rilievo?".
            HeadlessPlatform.Run(() => App.RilievoInCorso = new _jalroVo.Rilievo { InizioRilievo = DateTime.Now });
            Phone.Launch();
            Assert.Equal("Carichi rilievo?", HeadlessPlatform.PendingDialogs.Single().Title);
            // Declining deletes the saved survey file and clears it in memory, so the following
            // launch asks nothing.
            Phone.Answer(Testo.annulla);
            Assert.False(File.Exists(Common.RilievoInCorsoFilePath));
            Assert.Null(App.RilievoInCorso);
            Phone.Launch();
            Assert.Empty(HeadlessPlatform.PendingDialogs);

            Phone.Tap("LblLogout");
            Assert.Equal(Testo.sei_sicuro, HeadlessPlatform.PendingDialogs.Single().Message);
            // Confirming logout returns to Login and empties the local User table.
            Phone.Answer(Testo.SI);
            Assert.IsType<_jalroVo.Pagina.Login>(HeadlessPlatform.TopPage);
            using (var conn = App.DBConnect())
                Assert.Equal(0, conn.Table<User>().Count());
        }

        [Fact]
        public void RegistrationFieldRules()
        {
            // The email check wants a dot after the @ and exactly one @. The password check needs
            // at least six characters. The phone check takes a leading + with digits but not
            // spaces.
            Assert.True("a.b@vigna.it".IsEmailValid());
            Assert.False("a@vigna".IsEmailValid());
            Assert.False("a.b@vigna@it".IsEmailValid());
            Assert.False("abcde".IsPasswordValid());
            Assert.True("abcdef".IsPasswordValid());
            Assert.True("+39333".IsPhoneValid());
            Assert.False("333 12".IsPhoneValid());
        }

        [Fact]
        public async Task LoginMapsServerAndNetworkErrors()
        {
            // Returns the message of whatever exception Login throws; the test fails if Login
            // succeeds.
            async Task<string> Error(string email, string password) =>
                (await Assert.ThrowsAnyAsync<Exception>(() => WebApi.Login(email, password))).Message;

            Assert.Equal(Testo.utente_password_errati, await Error("demo@vineyard.local", "sbagliata"));
            var address = WebApi.API_ADDRESS;
            // Binding port 0 lets the OS choose a free port. It is released at once so that
            // HttpListener can claim it.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new System.Net.HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            try
            {
                WebApi.API_ADDRESS = $"http://127.0.0.1:{port}/";
                server.Start();
                // A 400 reply with error_description shows that text, while a body without it
                // falls back to the generic communication error.
                foreach (var (body, expected) in new[] {
                    ("{\"error\":\"utente_bloccato\",\"error_description\":\"Utente bloccato\"}", "Utente bloccato"),
                    ("{}", Testo.Errore_ErroreComunicazioneServer) })
                {
                    // The reply is armed before Login is called, so the single request is answered
                    // with status 400 and the body.
                    var reply = server.GetContextAsync().ContinueWith(t =>
                    {
                        var response = t.Result.Response;
                        response.StatusCode = 400;
                        var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                        response.Close();
                    });
                    Assert.Equal(expected, await Error("x@vigna.it", "abcdef"));
                    // Awaiting the reply ensures the response has been written before the next
                    // case starts listening again.
                    await reply;
                }
                // With nothing listening, the network failure maps to the same generic error.
                server.Stop();
                Assert.Equal(Testo.Errore_ErroreComunicazioneServer, await Error("x@vigna.it", "abcdef"));
            }
            finally
            {
                server.Close();
                // The real API address is restored for the other tests in the collection.
                WebApi.API_ADDRESS = address;
            }
        }
    }
}
