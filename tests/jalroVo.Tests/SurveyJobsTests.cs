/*
 * Walks survey work on a headless device: choosing the place, switching it from the top bar,
 * category and type, the phenology template, photos, note and upload, and the offline upload
 * queue, then calls page and Common rules directly. Do runs command lines and fails on any output
 * line starting with "?"; Survey runs a whole survey from Home; Register creates a user and a
 * vineyard through WebApi. Sent reads the surveys the server holds for a vineyard and Kept the
 * ones still stored on the phone, so each upload is checked on both sides. Dispose runs after
 * every test, discarding the survey in progress, resetting the survey tutorial flag and deleting
 * every local survey row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using _jalroVo;
using _jalroVo.Pagina.Rilievo;
using _jalroVo.Properties;
using JalroVoDevice;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static jalroVo.Tests.SurveyDataPageTests;
using R = _jalroVo.Rilievo;

namespace jalroVo.Tests
{
    // Surveys on the phone (place, top bar, category and type, phenology template, photos, note and upload,
    // upload queue), then the rules under them.
    [Collection("app")]
    public class SurveyJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes each test's instance after the test, so the queue and tutorial state
        /// never carry over.
        /// </summary>
        public void Dispose()
        {
            Discard();
            Preferences.Set("nascondi_tutorial_rileva", false);
            var conn = App.DBConnect();
            // Every stored survey is removed through its own Delete with the same connection, so
            // no test starts with a queued upload.
            conn.Table<R>().ToList().ForEach(r => r.Delete(conn));
        }

        // Device command lines, each carried out.
        static void Do(params string[] lines) => Array.ForEach(lines, l => Assert.DoesNotMatch(@"(?m)^\?", Phone.Execute(l)));

        /// <summary>
        /// Keeps the whole row text, including any trailing marker, for each indented "[n] " line.
        /// </summary>
        static List<string> Rows() => Regex.Matches(Phone.Show(), @"(?m)^\s+\[\d+\] (.*?)$").Select(m => m.Groups[1].Value).ToList();

        static string Text(string name) => ((Label)Phone.Get(name)).Text;

        static bool Shown(string name) => ((View)Phone.Get(name)).IsVisible;

        // The oldest dialog's message, accepted.
        static string Accept()
        {
            // Takes the oldest pending dialog and answers with its accept button, or with its
            // cancel button when it has no accept button, as a single-button alert does.
            var dialog = HeadlessPlatform.PendingDialogs.First();
            Phone.Answer(dialog.Accept ?? dialog.Cancel);
            return dialog.Message;
        }

        static string Picture()
        {
            // A unique temp file per call holds a 64×48 single-colour JPEG encoded at quality 90.
            var path = Path.Combine(Path.GetTempPath(), $"jalroVo-{Guid.NewGuid():N}.jpg");
            var bitmap = new SKBitmap(64, 48);
            bitmap.Erase(SKColors.OliveDrab);
            File.WriteAllBytes(path, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            return path;
        }

        // A fresh user, signed in; its company's Ente gets a Vigna and a Vigneto through WebApi, synced at the next start.
        static int Register(string azienda)
        {
            // A fresh GUID in the address keeps each registration from clashing with earlier ones.
            var email = $"rilievi-{Guid.NewGuid():N}@test.local";
            WebApi.Registrazione(new RichiestaRegistrazione { Email = email, Password = "secret1", Nome = "Rita", Cognome = "Rilievi",
                Lingua = "IT", Nazione = "FR", NomeAzienda = azienda }).Wait();
            App.Luogo = new Luogo();
            AppHost.StartSignedIn(email, "secret1");
            // A null company registers a user with no company and returns 0, since there is
            // nothing to create.
            if (azienda == null)
                return 0;
            var conn = App.DBConnect();
            // The vigna goes under the first Ente stored locally and the vigneto gets the first
            // local Vitigno.
            var vigna = WebApi.SalvaVigna(new Vigna { Nome = "Vigna Rita", IdEnte = conn.Table<Ente>().First().Id }).Result;
            var vigneto = WebApi.SalvaVigneto(new Vigneto { Nome = "Vigneto Rita", IdVigna = vigna.Id, IdVitigno = conn.Table<Vitigno>().First().Id }).Result;
            // Relaunching makes the app sync the new vigna and vigneto, so they can be picked; the
            // returned id is what Sent queries.
            Phone.Launch();
            return vigneto.Id;
        }

        /// <summary>
        /// Picks the first organ and first adversity, types the counts and percentages, then
        /// advances.
        /// </summary>
        static void Fill() => Do("pick DDlOrganoRilevato 0", "pick DDlAvversitaCarenza 0", "type TxtNrOrganiControllati 100",
            "type TxtDiffusionePerc 20", "type TxtIntensitaPerc 5", "tap BtnAvanti");

        // Home → place → Peronospora → Documenti (a photo) → Note: a note, FINE (the device waits for the fix's second).
        static void Survey(string note, bool photo = false)
        {
            Phone.Tap("BtnRilievo");
            // The number of place levels varies, so the first row is tapped until the category
            // page appears.
            while (!(HeadlessPlatform.TopPage is SelezionaCategoria))
                Phone.Row("Lista", 0);
            ClosePopup();
            // Category row 2 and its type row 0 give Peronospora, the order shown in
            // CategoryTypeTutorial.
            Do("row Lista 2", "row Lista 0");
            Fill();
            if (photo)
                Do("photo " + Picture(), "tap BtnPhoto");
            Phone.Tap("BtnAvanti");
            ClosePopup();
            Do("type TxtNote " + note, "tap BtnFine");
        }

        /// <summary>
        /// Asks the server for this vineyard's surveys of the last day, so only surveys sent during
        /// the test are counted.
        /// </summary>
        static List<MonitoraggioRilievo> Sent(int vigneto) => WebApi.GetMonitoraggioMappaRilieviVigneto(vigneto, new FiltriMonitoraggio { Giorni = 1 }).Result.Rilievi;

        static List<R> Kept() => App.DBConnect().Table<R>().ToList();

        [Fact]
        public void PlacePickers()
        {
            Register(null);
            Phone.Tap("BtnRilievo");
            // A user with no company is told it must join one and is taken to the joining page.
            Assert.Equal(Testo.messaggio_necessario_abbinamento_azienda, Accept());
            Assert.IsType<_jalroVo.Pagina.Utente.AbbinaAdAzienda>(HeadlessPlatform.TopPage);

            App.Luogo = new Luogo();
            AppHost.StartSignedIn();
            // An extra Ente with Id 99 is inserted locally and removed in the finally block even
            // if an assertion fails.
            App.DBConnect().Insert(new Ente { Id = 99, RagioneSociale = "Abbazia Prova" });
            var open = AppHost.OpenDatabaseFiles(collectFirst: true);
            try
            {
                Phone.Tap("BtnRilievo");
                // The Ente with Id 1 is listed first, then the others follow.
                Assert.Equal(new[] { "Azienda Test", "Abbazia Prova", "Cantina Partner" }, Rows()); // Id 1 pinned first
                Do("type TxtCerca zzz");
                Assert.Empty(Rows()); // ⚠
                Do("type TxtCerca cANTINA");
                Assert.Equal("Cantina Partner", Rows().Single()); // any case
                // Clearing the search and taking the first row three times reaches Chiaretto; the
                // search that follows then filters its sub-vineyard list.
                Do("type TxtCerca ", "row Lista 0", "row Lista 0", "row Lista 0", "type TxtCerca zzz"); // Chiaretto has sub-vineyards
                // The whole-vineyard row stays even when the search matches nothing.
                Assert.Equal(new[] { Testo.tutto_il_vigneto }, Rows()); // ⚠
                Do("type TxtCerca ", "row Lista 1");
                Assert.Equal(open, AppHost.OpenDatabaseFiles()); // ⚠ no list keeps a connection open after a reload
            }
            finally
            {
                App.DBConnect().Delete<Ente>(99);
            }
            ClosePopup();
            Assert.IsType<SelezionaCategoria>(HeadlessPlatform.TopPage);
            // The second and third top-bar lines show the vigna and the vineyard with its
            // sub-vineyard in brackets.
            Assert.Equal("Vigna Nord|Vigneto Chiaretto (Filari Est)", Text("ToolbarTop.LblRiga2") + "|" + Text("ToolbarTop.LblRiga3"));
        }

        [Fact]
        public void TopBarPlace()
        {
            OpenSurvey(2, 0);
            Phone.Tap("ToolbarTop");
            // Tapping the top bar offers exactly these three changes, in this order.
            Assert.Equal(new[] { Testo.cambia_ente, Testo.cambia_vigna, Testo.cambia_vigneto }, HeadlessPlatform.PendingDialogs.First().Buttons);
            Phone.Answer(Testo.annulla); // ⚠ nothing changes
            Assert.Equal("Vigneto Chiaretto", Text("ToolbarTop.LblRiga3"));

            Do("tap ToolbarTop", "answer " + Testo.cambia_vigneto, "row Lista 1");
            Assert.Equal("Vigneto Corvina Alta", Text("ToolbarTop.LblRiga3"));
            // The survey in progress takes the new vineyard too, not only the top bar.
            Assert.Equal("Vigneto Corvina Alta", App.RilievoInCorso.Vigneto.Nome); // Dati copies the place on appearing

            // Changing the ente walks ente, vigna, vineyard and sub-vineyard again, yet ends back
            // on Dati.
            Do("tap ToolbarTop", "answer " + Testo.cambia_ente, "row Lista 0", "row Lista 0", "row Lista 0", "row Lista 1"); // … Chiaretto, Filari Est
            Assert.IsType<Dati>(HeadlessPlatform.TopPage);
            Assert.Equal("Vigneto Chiaretto (Filari Est)", Text("ToolbarTop.LblRiga3"));
            Assert.Equal("Filari Est", App.Luogo.SubVigneto.Nome);

            Do("tap ToolbarTop", "answer " + Testo.cambia_vigneto, "row Lista 0");
            Assert.Equal(Testo.tutto_il_vigneto + "|Filari Est", string.Join("|", Rows().Take(2)));
            // Row 0, the whole-vineyard row, clears the sub-vineyard from the place.
            Do("row Lista 0");
            Assert.Equal("Vigneto Chiaretto", Text("ToolbarTop.LblRiga3"));
            Assert.Null(App.Luogo.SubVigneto);
        }

        [Fact]
        public void CategoryTypeTutorial()
        {
            App.Luogo = new Luogo();
            AppHost.StartSignedIn();
            // Four first rows choose ente, vigna, vineyard and sub-vineyard; the first survey then
            // shows the tutorial.
            Do("tap BtnRilievo", "row Lista 0", "row Lista 0", "row Lista 0", "row Lista 0");
            Assert.IsType<_jalroVo.Popup.TutorialRileva>(PopupNavigation.Instance.PopupStack.Single());
            Do("check Check", "tap BtnChiudi"); // ⚠ "non mostrare più"
            Assert.Equal("FENOLOGIA|PARAMETRI PRODUTTIVI", string.Join("|", Rows().Take(2))); // by Ordinamento
            Do("row Lista 2");
            Assert.Equal("PERONOSPORA|OIDIO", string.Join("|", Rows().Take(2)));
            Do("row Lista 1");
            // Row 1, OIDIO, sets type id 11 on the survey in progress.
            Assert.Equal(11, App.RilievoInCorso.IdTipoRilievo);

            // App.Luogo is not reset before relaunching, so the place survives and the stored hide
            // flag keeps the tutorial away.
            Discard();
            Phone.Launch();
            Phone.Tap("BtnRilievo"); // the place is kept: straight to the category, without the tutorial
            Assert.IsType<SelezionaCategoria>(HeadlessPlatform.TopPage);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public void PhenologyTemplate()
        {
            OpenSurvey(0, 0); // Fasi fenologiche: organ, BBCH, stage
            // Picking stage row 4 also sets the organ, checked next.
            Do("pick DDlFaseDiSviluppo 4"); // Maturazione
            Assert.Equal("Grappolo", Value("DDlOrganoRilevato"));
            var bbch = ((_jalroVo.Custom.DropDownWithLabel)Phone.Get("DDlBBCH")).Title;
            Phone.Tap("BtnAvanti");
            // Advancing with no BBCH shows the missing-value message formatted with the dropdown's
            // title.
            Assert.Contains(Testo.valore_non_selezionato.FormatWith(bbch), Phone.Show());
            ClosePopup();
            Do("pick DDlBBCH 1");
            Assert.Equal("89 Maturazione di raccolta 1", Value("DDlBBCH") + " " + Value("TxtNrOrganiControllati"));
            // BBCH row 1 gives 89 and sets organs counted to 1; it also shows the harvest date and
            // total production fields, which row 0 hides again.
            Assert.True(Shown("PikDataDiVendemmia") && Shown("TxtProduzioneTotaleDelVigneto"));
            Do("pick DDlBBCH 0");
            Assert.False(Shown("PikDataDiVendemmia") || Shown("TxtProduzioneTotaleDelVigneto"));
            Do("pick DDlBBCH 1", "type PikDataDiVendemmia 2026-09-20", "tap BtnAvanti");
            Assert.IsType<Documenti>(HeadlessPlatform.TopPage);
            // The survey stores BBCH 89, organ id 2 and the typed harvest date.
            Assert.Equal("89 2 2026-09-20", $"{App.RilievoInCorso.IdBBCH} {App.RilievoInCorso.IdOrgano} {App.RilievoInCorso.DataDiVendemmia:yyyy-MM-dd}");
        }

        [Fact]
        public void Photos()
        {
            OpenSurvey(2, 0);
            Fill();
            // A photo command with no path stands for a cancelled camera, which adds no document.
            Do("photo", "tap BtnPhoto"); // ⚠ camera cancelled
            Assert.Empty(Rows());
            Do("photo " + Picture(), "tap BtnPhoto", "tap BtnGallery");
            var docs = App.RilievoInCorso.Documenti.ToList();
            Assert.Equal(2, Rows().Count);
            // Both the camera and gallery photos are copied under DocumentiPath.
            Assert.All(docs, d => Assert.True(File.Exists(d.Filename) && d.Filename.StartsWith(Common.DocumentiPath)));
            Phone.RowTap("Lista", 0);
            Assert.Equal(Testo.conferma_eliminazione_documento, Accept());
            Assert.Single(Rows());
            // Deleting row 0 after confirmation leaves the gallery document as the same object.
            Assert.Same(docs[1], App.RilievoInCorso.Documenti.Single());
        }

        [Fact]
        public void NoteGpsSaveUpload()
        {
            int vigneto = Register("Cantina Rita");
            // Sets the device location to latitude 0.5, longitude -30.5.
            Do("gps 0.5 -30.5 7"); // open sea: no town within 200 km for "around me"
            Survey("macchie");
            Assert.Equal(Testo.sei_sicuro, Accept());
            Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);
            // A survey with no photos is sent whole and then deleted from the phone.
            Assert.Empty(Kept()); // no photos: sent whole, then deleted here
            Assert.Contains(Sent(vigneto).Single().Statistiche.Rows, r => r.Any(c => c.Text == "macchie"));

            // With no location and no network, two dialogs come in order: missing GPS, then
            // offline.
            Xamarin.Essentials.DeviceState.Location = null; // ⚠ GPS off
            Do("online off");
            try
            {
                Survey("offline");
                Assert.Equal(Testo.rilievo_senza_GPS, Accept());
                Assert.Equal(Testo.dialog_rilievo_offline, Accept());
            }
            finally
            {
                Do("online on");
            }
            var kept = Kept().Single();
            // Latitudine is null, so interpolation prints nothing between the two spaces.
            Assert.Equal("True  offline", $"{kept.Offline} {kept.Latitudine} {kept.NoteRilievo}");
            Assert.Single(Sent(vigneto));

            // the server refuses the upload (session ended): the user is told, the survey stays queued
            new System.Net.Http.HttpClient().PostAsync(WebApi.API_ADDRESS + "dev/expire?email=" + App.User.Email, null).Result.EnsureSuccessStatusCode();
            Survey("rifiutato");
            Assert.Equal(Testo.rilievo_senza_GPS, Accept());
            Assert.Equal(Testo.dialog_errore_caricamento_rilievo, Accept());
            Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);
            // The refused survey is queued after the offline one, in save order.
            Assert.Equal("offline|rifiutato", string.Join("|", Kept().Select(r => r.NoteRilievo)));
        }

        [Fact]
        public void UploadQueue()
        {
            int vigneto = Register("Cantina Rita");
            // Offline from the start, so each survey stays on the phone; the first of three has a
            // photo.
            Do("gps 0.5 -30.5 5", "online off");
            try
            {
                foreach (var photo in new[] { true, false, false })
                {
                    Survey("coda", photo);
                    Accept();
                    Accept(); // offline: kept on the phone
                }
                Do("tap ToolbarBottom.BtnLeft", "tap MenuPrincipale.BtnUpload");
                Assert.Equal(3, Rows().Count);
                // Row 2, the third queued survey, is removed after confirmation.
                Phone.RowTap("Lista", 2);
                Assert.Equal(Testo.conferma_eliminazione_rilievo, Accept());
                // A full upload while offline sets this error as the HUD status and leaves both
                // surveys queued.
                Do("tap BtnUploadCompleto"); // ⚠ airplane mode
                Assert.Equal(Testo.errore_invio_dati, AndroidHUD.AndHUD.Shared.Status);
                Assert.Equal(2, Rows().Count);
            }
            finally
            {
                Do("online on");
            }
            // The partial upload sends both surveys without photos; the one with a photo stays on
            // the phone marked as partly loaded.
            Do("tap BtnUploadParziale"); // the one without photos goes whole and leaves; the other goes without its photo
            Assert.Single(Rows());
            Assert.True(Kept().Single().RilievoParzialmenteCaricato);
            Assert.Equal(new[] { 0, 0 }, Sent(vigneto).Select(r => r.Immagini.Count));
            Do("tap BtnUploadCompleto");
            Assert.Empty(Rows());
            Assert.Empty(Kept());
            // The full upload adds the photo to the survey already on the server, still two
            // entries, and empties the queue.
            Assert.Equal(new[] { 0, 1 }, Sent(vigneto).Select(r => r.Immagini.Count).OrderBy(n => n));
        }

        [Fact]
        public void TemplatePositionRules()
        {
            OpenSurvey(2, 0);
            var page = (Dati)HeadlessPlatform.TopPage;
            var field = (_jalroVo.Custom.NumericWithLabel)Phone.Get("TxtIntensitaPerc");
            var results = new List<string>();
            // Page methods touch views, so they run on the main looper and Settle waits for them
            // before the results are read.
            Android.OS.Looper.MainLooper.Post(() =>
            {
                var view = new Label();
                foreach (var i in new[] { 0, 1, 2, 3, 9 })
                {
                    // Each index reads one character of "0120": '1' and '2' show the view, '0' and
                    // an index past the end hide it.
                    page.TemplateVisibility("0120", i, view);
                    results.Add(view.IsVisible ? "1" : "0");
                }
                foreach (var template in new[] { "00000000002", "00000000001", "000" }) // optional, required, past the end
                    try { page.TemplateValidate(template, 10, field); results.Add("ok"); } catch (Exception e) { results.Add(e.Message); }
            });
            Phone.Settle();
            Assert.Equal(new[] { "0", "1", "1", "0", "0", "ok", Testo.inserire_un_valore.FormatWith(field.Title), "ok" }, results);
        }

        [Fact]
        public void SalvaNuovoRilievoRules()
        {
            AppHost.StartSignedIn();
            var (picture, sistema, conn) = (Picture(), App.User.SistemaMetrico, App.DBConnect());
            int documenti = conn.Table<Documento>().Count();
            try
            {
                // Metric system 2 with an empty place makes a spot survey; lengths and weights are
                // converted on save.
                App.User.SistemaMetrico = 2;
                App.Luogo = new Luogo(); // a spot survey, with a trap code
                var spot = new R { IdTipoRilievo = 19, CodTrappolaStrumento = "T-9", LungMediaGermogliPerVite = 10m, PesoMedioGrappolo = 3m };
                spot.Collezione.Add(new Collezione { ValoreConteggiato = 4 });
                // The same picture added twice still makes two documents, numbered 1 and 2.
                spot.AddDocumento(picture);
                spot.AddDocumento(picture);
                Common.SalvaNuovoRilievo(spot);
                App.User.SistemaMetrico = 1;
                // Vineyard 1 with metric system 1 makes a placed survey with no conversion; it is
                // saved twice with the same trap code.
                App.Luogo.SelezionaVigneto(1, null);
                var placed = new R { IdTipoRilievo = 19, CodTrappolaStrumento = "T-9", LungMediaGermogliPerVite = 10m };
                Common.SalvaNuovoRilievo(placed);
                Common.SalvaNuovoRilievo(new R { IdTipoRilievo = 19, CodTrappolaStrumento = "T-9" });
                // Spot values are scaled by 2.54 and 28.35: 10 becomes 25.40 and 3 becomes 85.05;
                // the vineyard id is empty.
                Assert.Equal("True  25.40 85.05 2", $"{spot.PuntoRilievoSpot} {spot.IdVigneto} {spot.LungMediaGermogliPerVite} {spot.PesoMedioGrappolo} {spot.SistemaMetrico}");
                Assert.Equal("False 1 1 10", $"{placed.PuntoRilievoSpot} {placed.IdEnte} {placed.IdVigneto} {placed.LungMediaGermogliPerVite}");
                Assert.Equal(new[] { 1, 2 }, conn.Table<Documento>().Where(d => d.IdRilievo == spot.Id).Select(d => d.IdRow));
                Assert.Equal(documenti + 2, conn.Table<Documento>().Count()); // each photo stored once
                Assert.Single(conn.Table<Collezione>().Where(c => c.IdRilievo == spot.Id));
                // Only placed saves create a trap row, and saving the same code for the same
                // vineyard twice leaves one row.
                Assert.Equal(new[] { 1 }, conn.Table<Trappola>().Where(t => t.CodiceTrappola == "T-9").Select(t => t.IdVigneto));
            }
            finally
            {
                // The user's metric system is restored and test traps are removed even if an
                // assertion fails.
                App.User.SistemaMetrico = sistema;
                conn.Table<Trappola>().Delete(t => t.CodiceTrappola == "T-9");
            }
        }

        [Fact]
        public void SfeAndYieldFormulas()
        {
            OpenSurvey(1, 5); // Superficie fogliare esposta: canopy height, width, spacing, gaps, training form
            Do("type TxtAltezzaChioma 120", "type TxtLarghezzaChioma 50", "type TxtDistanzaPianteSullaFila 80", "type TxtSpaziVuoti 0.9", "type TxtFormaAllevamento 1");
            Assert.True(Shown("TxtSFEPerVite"));
            // 120·80·2 = 19200, plus 50·80 = 4000, gives 23200; divided by 10000 that is 2.32,
            // times 0.9 gaps and training form 1 is 2.088, shown as 2.09.
            Assert.Equal("2.09", Value("TxtSFEPerVite")); // (120·80·2 + 50·80) / 10000 · 0.9 · 1

            Discard();
            OpenSurvey(1, 3); // Gemme per vite: the keypad opens by itself; buds of two vines, then fertility and bunch weight
            // The keypad enters 12 buds for one vine and 14 for the next, averaged to 13.
            Do("tap Btn1", "tap Btn2", "tap BtnNext", "tap Btn1", "tap Btn4", "tap BtnFine", "type TxtFertilitaCaratteristica 1.5", "type TxtPesoMedioGrappoli 150");
            // 13 · 1.5 bunches · 150 g; Chiaretto: 4444 vines per ha, 14088 vines
            Assert.Equal("13 19.5 2.92 12978 41137", string.Join(" ", new[] { "TxtNrGemmeVite", "TxtGrappoliStimati",
                "TxtProduzioneStimataPerCeppo", "TxtProduzioneStimataPerHa", "TxtProduzioneStimataPerVigneto" }.Select(Value)));

            // Rows 1.00 m and 2.50 m apart give 10000 / 2.5 = 4000 vines per ha.
            var r = new R { NrGemmePerVite = 12, FertilitaCaratteristica = 1.5m, PesoMedioGrappolo = 150, NrGrappoliPerVite = 10,
                Vigneto = new Vigneto { SuperficieCalcolataDaGis = 5000, SullaFila = 100, TraFila = 250 } }; // 4000 vines per ha
            // The 10 counted bunches are used rather than 12·1.5 = 18: 10·150 g = 1.5 per vine,
            // and 1.5·4000 = 6000 per ha.
            Assert.Equal("1.5 6000", $"{r.ProduzioneStimataPerCeppoCalcolata()} {r.ProduzioneStimataPerHaCalcolata()}"); // counted bunches win over the estimate
        }
    }
}
