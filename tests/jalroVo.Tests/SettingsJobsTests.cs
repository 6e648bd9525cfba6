/*
 * Drives the settings and profile screens with text commands sent to the phone; each command
 * returns what the phone prints. The tests check that output together with the app's stored user
 * and the server's data. Tests that change account data register a new user with a unique address,
 * and switches such as mail and network are turned back on in finally blocks. The last two tests
 * call the unit conversion and the e-mail and phone checks directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using _jalroVo;
using JalroVoDevice;
using Xamarin.Forms.Platform.Android;
using Xunit;
using T = _jalroVo.Properties.Testo;

namespace jalroVo.Tests
{
    // Settings menu, link lists, notifications, manual sync, profile, company link, sharing.
    [Collection("app")]
    public class SettingsJobsTests
    {
        readonly AppHost Host;
        /// <summary>
        /// xUnit supplies AppHost as the fixture of the app collection, and its Address is the base
        /// for direct server calls.
        /// </summary>
        public SettingsJobsTests(AppHost host) => Host = host;

        // Runs device command lines and returns what the phone prints for them.
        static string Do(params string[] lines) => string.Concat(lines.Select(Phone.Execute));

        // A fresh user, registered through the app's WebApi (a company name gives it its own Ente).
        static string NewUser(string nome, string azienda = null, string token = null)
        {
            // The Guid makes every address unique, so each call creates a new account; the
            // registration is awaited synchronously, so a failure ends the test here.
            var email = $"{nome.ToLowerInvariant()}-{Guid.NewGuid():N}@test.local";
            WebApi.Registrazione(new RichiestaRegistrazione { Email = email, Password = "secret1", Nome = nome, Cognome = "Prova",
                Lingua = "IT", Nazione = "FR", NomeAzienda = azienda, Token = token }).GetAwaiter().GetResult();
            return email;
        }

        static void Settings(string email = "demo@vineyard.local", string password = "secret1")
        {
            // The demo account has its own password; any other address signs in with the one
            // given, which by default is the one NewUser registers.
            AppHost.StartSignedIn(email, email.StartsWith("demo@") ? "demo123" : password);
            Phone.Tap("MenuPrincipale.BtnImpostazioni");
        }

        [Fact]
        public void SettingsMenuOpensTheDisclaimerAndTheSupportMail()
        {
            Settings();
            Assert.Contains("asked: launcher http://privacy.example/Privacy.html", Do("tap BtnDisclamer"));
            Assert.Contains("asked: email to support@vendor.example subject " + T.email_support_oggetto, Do("tap BtnContattaSupport"));
            try
            {
                // With mail off, the support button shows the NotSupportedException message in a
                // popup. The finally block turns mail back on and closes that popup even when an
                // assertion fails.
                Phone.Mail(false);
                Assert.Contains("LblMessage (Label): \"Specified method is not supported.\"", Do("tap BtnContattaSupport", "show"));
            }
            finally { Phone.Mail(true); Do("back"); }
        }

        [Fact]
        public void LinkListsOpenTheirLinksAndAnEmptyTableGivesAnEmptyList()
        {
            Settings();
            Assert.Contains("come-funziona.html", Do("tap BtnComeFunziona", "row Lista 0", "back"));
            Assert.Contains("manuale.html", Do("tap BtnDocumentiTutorial", "row Lista 0", "back", "back"));
            Assert.Contains("schede.html", Do("tap MenuPrincipale.BtnStudia", "row Lista 0"));

            // After the Link table is emptied, the test leaves the menus and reopens them so the
            // list is built again; it must come up empty and show no HUD error.
            using (var conn = App.DBConnect())
                conn.DeleteAll<Link>();
            var shown = Do("back", "tap MenuPrincipale.BtnImpostazioni", "tap BtnComeFunziona", "show");
            Assert.Contains("Lista (ListView): 0 rows", shown);
            Assert.DoesNotContain("hud error", shown);
        }

        [Fact]
        public void NotificationDetailIsMarkedReadOnTheServerAndOfflineGivesAnError()
        {
            Settings(NewUser("Notifiche"));
            Assert.Contains("[0] Benvenuto in jalroVo", Do("tap BtnNotifiche", "show"));
            Assert.Contains("LblTestata (Label): \"Benvenuto in jalroVo\"", Do("row Lista 0", "show"));
            // Opening the detail must also have set the read date on the server's copy.
            Assert.NotNull(WebApi.GetNotifiche().GetAwaiter().GetResult().Single().DataLettura);

            try
            {
                Phone.Online(false);
                // Going back twice and reopening the list while offline gives the network error,
                // and online is restored in finally.
                Assert.Contains($"hud error: \"{T.errore_di_rete}\"", Do("back", "back", "tap BtnNotifiche"));
            }
            finally { Phone.Online(true); }
        }

        [Fact]
        public void ManualSyncAsksToSignInAgainWhenTheSessionEnds()
        {
            var email = NewUser("Sync");
            Settings(email);
            Assert.Contains(T.dati_sincronizzati_correttamente, Do("tap BtnSync", "show"));

            using (var http = new HttpClient())
                http.PostAsync(Host.Address + "dev/expire?email=" + email, null).GetAwaiter().GetResult().EnsureSuccessStatusCode();
            Assert.Contains("popup Popup.Riautenticazione", Do("tap BtnSync", "show"));
            var cancelled = Do("tap BtnAnnulla", "show");
            // Cancelling the sign-in popup ends that sync with the server communication error and
            // closes the popup.
            Assert.Contains(T.Errore_ErroreComunicazioneServer, cancelled);
            Assert.DoesNotContain("Riautenticazione", cancelled);

            var again = Do("tap BtnSync", "type TxtPassword secret1", "tap BtnOk", "show");
            Assert.Contains($"LblMessaggio (Label): \"{T.dati_sincronizzati_correttamente}\"", again);
        }

        [Fact]
        public void ProfileSavesPlaceGpsUnitsAndLanguageThenSyncsAgain()
        {
            // Linked to the partner's company through its invite, so it sees a vineyard with measures.
            Settings(NewUser("Profilo", token: "PARTNER-2026"));
            Do("tap BtnProfiloUtente", "tap BtnModificaDati");
            // A country alone is not enough: saving without a region gives the not-selected error,
            // which names the region.
            Assert.Contains($"hud error: \"{T.valore_non_selezionato.FormatWith(T.regione)}\"", Do("pick DdlNazione 0", "tap BtnConferma"));

            // Pickers are chosen by position: index 1 on the unit picker becomes SistemaMetrico 2,
            // index 3 on the GPS picker becomes 50, and index 1 on the language picker becomes EN.
            var shown = Do("pick DdlRegione 1", "pick DdlProvincia 0", "pick DdlComune 0", "pick DdlSistemaMetrico 1",
                "pick DdlPrecisioneGPS 3", "type TxtTelefono 3331234567", "pick DdlLingua 1", "tap BtnConferma", "show");
            Assert.Contains("page Home", shown);
            // App.User now comes from the sync that followed the save: the server kept every value.
            Assert.Equal(("EN", 2, 50, "052037", "3331234567"),
                (App.User.Lingua, App.User.SistemaMetrico, App.User.PrecisioneGPS, App.User.Comune, App.User.Cellulare));
            Assert.Equal("en", T.Culture.Name);

            // Opens the first vineyard's data, whose distance labels should now be in inches,
            // since the user is on unit system 2.
            Do("tap MenuPrincipale.BtnIMIeiVigneti", "tap BtnSelezionaDaLista", "row Lista 0", "row Lista 0");
            string texts = null;
            // The view tree is read inside HeadlessPlatform.Run, and the label texts are joined
            // with | so one Contains check covers them all.
            HeadlessPlatform.Run(() => texts = string.Join("|", Descendants(Phone.Find("ViewDati")).OfType<Xamarin.Forms.Label>().Select(l => l.Text)));
            Assert.Contains(T.tra_fila + " (in):", texts);
        }

        static IEnumerable<Xamarin.Forms.Element> Descendants(Xamarin.Forms.Element e) =>
            new[] { e }.Concat(((Xamarin.Forms.IElementController)e).LogicalChildren.SelectMany(Descendants));

        [Fact]
        public void CompanyLinkIsSentAndListedAfterTheSync()
        {
            Settings(NewUser("Abbina"));
            Do("tap BtnProfiloUtente", "tap BtnAbbinaUtenteAdAzienda", "type TxtEmail a@b");
            // The address a@b has no dot after its @, so it is refused before anything is sent.
            Assert.Contains($"hud error: \"{T.errore_email_non_valida}\"", Do("tap BtnConferma"));

            // A random company name, so the listing checked below can only come from this run.
            var azienda = "Cantina " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var sent = Do("type TxtEmail info@nuova.local", $"type TxtRagioneSociale {azienda}", "tap BtnConferma", "answer " + T.SI, "show");
            Assert.Contains(T.messaggio_dopo_abbinamento, sent);

            var listed = Do("back", "back", "back", "tap BtnSync", "back", "tap BtnProfiloUtente", "tap BtnSonoAbbinatoA", "show");
            Assert.Contains("[0] " + azienda, listed);
        }

        [Fact]
        public void SurveysAreSharedListedOnBothSidesAndDeleted()
        {
            // The sharer is registered with a company, which gives it an Ente to pick when
            // sharing; the other user has none.
            var sharer = NewUser("Anna", "Vigne Anna");
            var other = NewUser("Bruno");
            Settings(sharer);
            Do("tap BtnProfiloUtente", "tap BtnCondividiRilieviCon");
            // Confirming with the address still empty gives a message popup, and back closes it
            // before the form is filled.
            Assert.Contains("popup Popup.Message", Do("tap BtnConferma", "show"));
            Assert.Contains($"hud success: \"{T.email_inviata}\"",
                Do("back", "type TxtEmail " + other, "pick DdlEnte 0", "tap BtnConferma", "answer " + T.SI));

            Settings(other);
            Assert.Contains("[0] Anna Prova (Vigne Anna)", Do("tap BtnProfiloUtente", "tap BtnSonoCondivisoCon", "show"));

            Settings(sharer);
            Assert.Contains("[0] Bruno Prova (Vigne Anna)", Do("tap BtnProfiloUtente", "tap BtnCondividoCon", "show"));
            // Deleting the share removes it from the list at once, and after a sync the list is
            // still empty, so the deletion reached the server.
            Assert.Contains("0 rows", Do("rowtap Lista 0", "answer " + T.OK, "show"));
            Assert.Contains("0 rows", Do("back", "back", "tap BtnSync", "back", "tap BtnProfiloUtente", "tap BtnCondividoCon", "show"));
        }
    
        // The rules under them: unit conversion per the user's unit system, and the e-mail and phone checks.
        [Fact]
        public void ConvertKeepsMetricValuesAndScalesImperialOnes()
        {
            AppHost.StartSignedIn(); // the unit table comes with the sync
            // App.User is shared app state, so the signed-in user is saved and restored in
            // finally.
            var user = App.User;
            try
            {
                // With no unit system, or with system 1, values pass through unchanged in both
                // directions.
                foreach (var metric in new int?[] { null, 1 })
                {
                    App.User = new User { SistemaMetrico = metric };
                    Assert.Equal(12.345m, Utils.Convert((decimal?)12.345m, UnitaDiMisuraBase.CENTIMETRI));
                    Assert.Equal(12.345m, Utils.ConvertBack((decimal?)12.345m, UnitaDiMisuraBase.CENTIMETRI));
                }
                App.User = new User { SistemaMetrico = 2 };
                Assert.Equal(25.4m, Utils.Convert((decimal?)10m, UnitaDiMisuraBase.CENTIMETRI));   // in -> cm
                Assert.Equal(10m, Utils.ConvertBack((decimal?)25.4m, UnitaDiMisuraBase.CENTIMETRI));
                Assert.Equal(85, Utils.Convert((int?)3, UnitaDiMisuraBase.GRAMMI));                // 85.05 g, truncated
                Assert.Equal(3, Utils.ConvertBack((int?)100, UnitaDiMisuraBase.GRAMMI));           // 3.53 oz, truncated
                Assert.Null(Utils.Convert((decimal?)null, UnitaDiMisuraBase.METRI));
            }
            finally { App.User = user; }
        }

        [Fact]
        public void EmailNeedsOneAtAndADotAfterItPhoneOnlyDigitsAndPlus()
        {
            Assert.True("a@b.it".IsEmailValid());
            Assert.False("a@b".IsEmailValid());
            Assert.False("a.b@c".IsEmailValid());
            Assert.False("a@b@c.it".IsEmailValid());
            Assert.True("+393331234567".IsPhoneValid());
            // An empty phone number passes, but spaces and dashes do not.
            Assert.True("".IsPhoneValid());
            Assert.False("333 1234567".IsPhoneValid());
            Assert.False("333-1234".IsPhoneValid());
            // A null string makes either check throw instead of returning false.
            Assert.ThrowsAny<Exception>(() => ((string)null).IsEmailValid());
            Assert.ThrowsAny<Exception>(() => ((string)null).IsPhoneValid());
        }
    }
}
