/*
 * Drives the vineyard screens end to end through a headless phone, from the company list down to a
 * single sub-vineyard, the map and the geometry editor, then checks the rules beneath them
 * directly. Each UI test first signs in through AppHost, then sends text commands with Run, which
 * turns "@text" into a tap on the matching list row and fails on any error line in the output.
 * Rows and Grid read back what the screen shows. App.Luogo, App.User and the local database are
 * shared static state, so several tests restore what they change or restart the app before reading
 * saved rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using _jalroVo;
using _jalroVo.Pagina.IMieiVigneti;
using JalroVoDevice;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Txt = _jalroVo.Properties.Testo;

namespace jalroVo.Tests
{
    // My vineyards (lists, Vigna, Vigneto, SubVigneto, geometry, map) and the rules under them.
    [Collection("app")]
    public class VineyardJobsTests
    {
        // Runs device commands; "@text" taps the list row showing that text.
        static string Run(params string[] lines)
        {
            // A text not among the rows gives IndexOf -1, so the command becomes "row Lista -1";
            // the commands run in order and their outputs are joined.
            var output = string.Concat(lines.Select(l => Phone.Execute(l.StartsWith("@") ? "row Lista " + Rows().IndexOf(l.Substring(1)) : l)));
            // Any output line starting with "?" or "! " fails the calling test at once, so every
            // step is checked without its own assertion.
            Assert.DoesNotMatch(@"(?m)^(\?|! )", output);
            return output;
        }

        /// <summary>
        /// Reads rows shaped like "  [3] Vigna Nord (selected)" from the screen dump and keeps only
        /// "Vigna Nord", so row texts can be compared whether selected or not.
        /// </summary>
        static List<string> Rows() =>
            Regex.Matches(Phone.Show(), @"(?m)^\s+\[\d+\] (.*?)( \(selected\))?$").Select(m => m.Groups[1].Value).ToList();

        // The data grid of DatiVigneto / DatiSubVigneto, as "label value" lines.
        static string Grid() => string.Concat(((Grid)((ContentView)Phone.Get("ViewDati")).Content).Children
            .Select(c => ((Label)((ContentView)c).Content).Text).Select((t, i) => i % 2 == 0 ? "\n" + t : " " + t + "|"));

        /// <summary>
        /// Restarts signed in as the default user and walks Vigneti, list, "Azienda Test", "Vigna
        /// Nord", leaving the vineyard list on top.
        /// </summary>
        static void OpenVignaNord()
        {
            AppHost.StartSignedIn();
            Run("tap BtnVigneti", "tap BtnSelezionaDaLista", "@Azienda Test", "@Vigna Nord");
        }

        /// <summary>
        /// Fills the required fields with a planting year and the first option of both drop-downs,
        /// then runs the extra commands, which usually save and open the new row.
        /// </summary>
        static void NewVigneto(string name, params string[] more)
        {
            Run("@- NUOVO VIGNETO -", "type TxtNome " + name, "type TxtAnnoImpianto 2015", "pick DdlConduzione 0", "pick DdlVitigno 0");
            Run(more);
        }

        /// <summary>
        /// Eight hex digits of a new Guid give every call a fresh account, so tests never collide
        /// on an e-mail; a null company registers a user with no Ente.
        /// </summary>
        static string Register(string company)
        {
            var email = "vj" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@vineyard.local";
            WebApi.Registrazione(new RichiestaRegistrazione { Email = email, Password = "secret1", Nome = "Vera", Cognome = "Vigna", Lingua = "IT", Nazione = "FR", NomeAzienda = company }).Wait();
            AppHost.StartSignedIn(email, "secret1");
            return email;
        }

        /// <summary>
        /// Walks Ente, Vigna, Vigneto and SubVigneto in turn; the last row of each list is the
        /// "new" entry, and ids 1, 1, 1 and 1 are the seeded records.
        /// </summary>
        [Fact]
        public void ListsLeadFromEnteToSubVigneto_WithoutEntiOnlyAggiungiAzienda()
        {
            AppHost.StartSignedIn();
            // Snapshot of open database files taken before the lists load, compared after the
            // walk.
            var open = AppHost.OpenDatabaseFiles(collectFirst: true);
            // Typing "azi" and then clearing the search must bring the full list back with
            // "Azienda Test" first.
            Run("tap BtnVigneti", "tap BtnSelezionaDaLista", "type TxtCerca azi", "type TxtCerca ");
            Assert.Equal("Azienda Test", Rows()[0]);
            Run("@Azienda Test");
            Assert.Equal("- NUOVA VIGNA -", Rows().Last());
            Run("@Vigna Nord");
            Assert.Equal("- NUOVO VIGNETO -", Rows().Last());
            Run("@Vigneto Chiaretto");
            Assert.IsType<DatiVigneto>(HeadlessPlatform.TopPage);
            Assert.Equal((1, 1, 1), (App.Luogo.Ente.Id, App.Luogo.Vigna.Id, App.Luogo.Vigneto.Id));
            Run("tap BtnSubVigneti");
            Assert.Equal("- NUOVO SUBVIGNETO -", Rows().Last());
            Run("@Filari Est");
            Assert.IsType<DatiSubVigneto>(HeadlessPlatform.TopPage);
            Assert.Equal(1, App.Luogo.SubVigneto.Id);
            Assert.Equal(open, AppHost.OpenDatabaseFiles()); // ⚠ no list keeps a connection open after a reload

            // A new user without a company can only link one, so both ways of choosing a vineyard
            // are hidden.
            Register(null);
            Run("tap BtnVigneti");
            var shown = Phone.Show();
            Assert.Contains("BtnAbbinaAzienda", shown);
            Assert.DoesNotContain("BtnSelezionaDaLista", shown);
            Assert.DoesNotContain("BtnSelezionaDaMappa", shown);
        }

        [Fact]
        public void VignaIsCreatedAndRenamedThroughThePrompt_CancelChangesNothing()
        {
            // Registering with a company gives exactly one Ente, which skips the company list.
            var email = Register("Cantina J17");
            Run("tap BtnVigneti", "tap BtnSelezionaDaLista"); // one Ente: straight to its Vigne
            Assert.IsType<SelezionaVigna>(HeadlessPlatform.TopPage);
            // Cancelling the name prompt leaves only the "new" row.
            Run("@- NUOVA VIGNA -", "answer Annulla");
            Assert.Equal(new[] { "- NUOVA VIGNA -" }, Rows());
            Run("@- NUOVA VIGNA -", "answer Vigna J17", "@Vigna J17");
            NewVigneto("Vigneto J17", "tap BtnSalva", "answer OK", "@Vigneto J17");
            // The first rename is cancelled and the second is applied, so the grid shows the later
            // name.
            Run("tap BtnModificaVigna", "answer Annulla", "tap BtnModificaVigna", "answer Vigna J17 bis");
            Assert.Contains("Vigna J17 bis|", Grid());

            // Restarting before the query proves the rename reached the database, not just the
            // screen.
            AppHost.StartSignedIn(email, "secret1");
            using (var db = App.DBConnect())
                Assert.True(db.Table<Vigna>().Single(x => x.Nome == "Vigna J17 bis").Id > 0);
        }

        [Fact]
        public void VignetoIsCheckedCreatedShownAndEdited()
        {
            OpenVignaNord();
            // The seeded vineyard has coordinates, so directions open the map app with its
            // latitude, longitude and name.
            Run("@Vigneto Chiaretto", "tap BtnApriIndicazioniVigneto", "back");
            Assert.Contains("map 45.5505,10.7205 Driving Vigneto Chiaretto", Xamarin.Essentials.DeviceState.Asked);

            // An orientation of 200 is rejected with the 0 to 180 range message before any
            // duplicate-name check.
            NewVigneto("Vigneto Chiaretto", "type TxtOrientamento 200", "tap BtnSalva");
            Assert.Contains("tra 0 e 180", Phone.Show());
            Run("back", "type TxtOrientamento 90", "tap BtnSalva", "answer OK");
            Assert.Contains(Txt.errore_vigneto_stesso_nome, Phone.Show());
            // 250 by 100 spacing on 5000 m² gives 5000 / (2.5 × 1.0) = 2000 plants.
            Run("back", "type TxtNome Vigneto Zeta J18", "type TxtTraFila 250", "type TxtSullaFila 100",
                "type TxtSuperficieDichiarata 5000", "tap BtnSalva", "answer OK", "@Vigneto Zeta J18");
            var grid = Grid();
            Assert.Contains(Txt.numero_piante_calcolate + ": 2000|", grid);
            Assert.Contains("Vigna Nord|", grid);
            Assert.DoesNotContain("BtnApriIndicazioniVigneto", Phone.Show()); // no GPS, no directions

            // The load start date is typed as ISO yyyy-MM-dd and must read back as 15 March 2020.
            Run("tap BtnModificaVigneto", "type TxtFilari 12", "type TxtDataInizioCarico 2020-03-15", "tap BtnSalva");
            Assert.Contains(Txt.filari_n + ": 12|", Grid());
            AppHost.StartSignedIn();
            using (var db = App.DBConnect())
            {
                var saved = db.Table<Vigneto>().Single(x => x.Nome == "Vigneto Zeta J18");
                Assert.Equal((12, new DateTime(2020, 3, 15)), (saved.Filari, saved.DataInizioCarico));
            }

            // imperial units: the fields and the grid show in, ft²; saving unchanged keeps the stored values
            OpenVignaNord();
            Run("@Vigneto Zeta J18");
            // Switching to imperial units; restored to 1 in finally so later tests see metric
            // values.
            App.User.SistemaMetrico = 2;
            try
            {
                Run("tap BtnModificaVigneto");
                // 250 cm between rows shows as 250 / 2.54 = 98.43 in.
                Assert.Contains("\"Tra le file (in)\" = \"98.43\"", Phone.Show());
                Run("tap BtnSalva");
                // 5000 m² shows as about 53820 ft² (5000 × 10.7639).
                Assert.Contains(Txt.superficie_dichiarata + " (ft²): 53820|", Grid());
            }
            finally { App.User.SistemaMetrico = 1; }
            using (var db = App.DBConnect())
            {
                var saved = db.Table<Vigneto>().Single(x => x.Nome == "Vigneto Zeta J18");
                // The spacings go through an inch round trip, so they are compared after rounding;
                // the declared area must come back exactly.
                Assert.Equal((250m, 100m, 5000m), (Math.Round(saved.TraFila.Value), Math.Round(saved.SullaFila.Value), saved.SuperficieDichiarata));
            }

            // uprooted: gone from the list it returns to
            Run("tap BtnModificaVigneto", "check ChkEstirpo", "answer Sì", "tap BtnSalva");
            Assert.IsType<SelezionaVigneto>(HeadlessPlatform.TopPage);
            Assert.DoesNotContain("Vigneto Zeta J18", Rows());
        }

        [Fact]
        public void SubVignetoCopiesItsVignetoRejectsADuplicateAndIsEdited()
        {
            OpenVignaNord();
            Run("@Vigneto Chiaretto", "tap BtnSubVigneti", "@- NUOVO SUBVIGNETO -");
            // A new SubVigneto starts with its parent's variety already picked.
            Assert.Contains("DdlVitigno (DropDownWithLabel): \"Vitigno\" = \"Corvina\"", Phone.Show());
            // "Filari Est" already exists under this Vigneto, so the save is refused.
            Run("type TxtNome Filari Est", "tap BtnSalva", "answer OK");
            Assert.Contains(Txt.errore_vigneto_stesso_nome, Phone.Show());
            Run("back", "type TxtNome Filari Zeta J19", "tap BtnSalva", "answer OK", "@Filari Zeta J19");
            // The header names the parent with the sub-vineyard in brackets.
            Assert.Contains("Vigneto Chiaretto (Filari Zeta J19)", Phone.Show());
            Run("tap BtnApriIndicazioniSubVigneto", "tap BtnModificaSubVigneto", "type TxtPendenza 7", "tap BtnSalva");
            Assert.Contains("map 45.5505,10.7205 Driving Filari Zeta J19", Xamarin.Essentials.DeviceState.Asked); // the parent's place
            Assert.Contains(Txt.pendenza_perc + ": 7|", Grid());
            // the clones follow the variety; the rootstock clone is kept and shown again
            Run("tap BtnModificaSubVigneto", "pick DdlVitigno 2", "tap DdlClone");
            Assert.Equal(new[] { "Nebbiolo CVT 71" }, Rows());
            Run("row Lista 0", "pick DdlPortainnestoClone 1", "tap BtnSalva", "tap BtnModificaSubVigneto");
            Assert.Contains("\"Clone portainnesto\" = \"Garganega VCR 9\"", Phone.Show());
            AppHost.StartSignedIn();
            using (var db = App.DBConnect())
            {
                var saved = db.Table<SubVigneto>().Single(x => x.Nome == "Filari Zeta J19");
                // The saved row stores clone codes, not the labels shown on screen.
                Assert.Equal((7, "CVT71", "VCR9"), (saved.Pendenza, saved.IdClone, saved.IdPortainnestoClone));
            }
        }

        [Fact]
        public void PolygonIsDrawnWithSnapSavedOnlyFromThreePinsAndCleared()
        {
            OpenVignaNord();
            // The vineyard is saved with a GPS fix taken from the position picker, so it has a
            // place for the map to open on.
            NewVigneto("Vigneto Zeta J20", "gps 45.5490 10.7190 5", "tap PosizioneGPS.BtnRilevaPosizione", "tap BtnSalva", "@Vigneto Zeta J20");
            Run("tap BtnModificaGeometria", "camera Map 45.54971 10.71971 18"); // 1.3 m from Chiaretto's corner
            Assert.Contains("Forma_O", Phone.Show());
            Run("tap BtnAggiungiPin", "camera Map 45.5490 10.7197 18", "tap BtnAggiungiPin");
            // With fewer than three pins the save button is disabled, so tapping it throws.
            Assert.Throws<PhoneException>(() => Phone.Tap("BtnSalvaGeometria")); // two pins: disabled
            // The third pin is added, removed and added again to check removal, then pin 2 is
            // dragged to a new spot.
            Run("camera Map 45.5490 10.7180 18", "tap BtnAggiungiPin", "tap BtnRimuoviPin", "tap BtnAggiungiPin", "drag Map 2 45.5492 10.7185");
            var map = (Xamarin.Forms.GoogleMaps.Map)Phone.Get("Map");
            var pins = map.Pins.Select(p => p.Position).ToList();
            Assert.Equal(new Position(45.5497, 10.7197), pins[0]); // snapped onto the corner
            // The drawn polygon follows the pins exactly, after the snap and the drag.
            Assert.Equal(pins, map.Polygons.Last().Positions.ToList());
            Run("tap BtnSalvaGeometria", "answer Conferma");
            Assert.Contains($"BtnModificaGeometria (ColoredButton): \"{Txt.modifica_geometria}\"", Phone.Show());
            // The stored GIS area must match the area of the final pins to one decimal place.
            using (var db = App.DBConnect())
                Assert.Equal(GeoUtils.ComputeArea(pins), (double)db.Table<Vigneto>().Single(x => x.Nome == "Vigneto Zeta J20").SuperficieCalcolataDaGis, 1);

            // Clearing the geometry leaves no pins, and after a restart the stored polygon is
            // null.
            Run("tap BtnModificaGeometria", "tap BtnCancellaGeometria", "answer Conferma");
            Assert.Contains(", 0 pins,", Phone.Show());
            AppHost.StartSignedIn();
            Vigneto v;
            using (var db = App.DBConnect())
                v = db.Table<Vigneto>().Single(x => x.Nome == "Vigneto Zeta J20");
            Assert.Null(v.Poligono);

            // a stored MultiPolygon opens read-only, its pins drawn once however often the map redraws
            v.Poligono = "{\"type\":\"MultiPolygon\",\"coordinates\":[[[[10.719,45.549],[10.7195,45.549],[10.7195,45.5495],[10.719,45.549]]],"
                + "[[[10.72,45.549],[10.7205,45.549],[10.7205,45.5495],[10.72,45.549]]]]}";
            WebApi.SalvaGeometriaVigneto(v).Wait();
            OpenVignaNord();
            // Zooming out makes the map redraw, which must not add pins again.
            Run("@Vigneto Zeta J20", "tap BtnModificaGeometria", "answer OK", "camera Map 45.5 10.7 14");
            var shown = Phone.Show();
            // Two rings with three distinct corners each give 6 pins.
            Assert.Contains(", 6 pins,", shown);
            Assert.DoesNotContain("(draggable)", shown);
            Assert.Contains("\"Salva\" [disabled]", shown);
        }

        [Fact]
        public void MapShowsColouredPinsWithoutLocationAndSwitchesToSubVigneti()
        {
            AppHost.StartSignedIn();
            // Location permission is denied for the map opening and granted again in finally, even
            // if the run fails.
            Phone.Grant(false);
            try { Run("tap BtnVigneti", "tap BtnSelezionaDaMappa"); }
            finally { Phone.Grant(true); }
            var map = (Xamarin.Forms.GoogleMaps.Map)Phone.Get("Map");
            // Finds a vineyard's pin data by name, or null when no vineyard pin has that name.
            VignetoMap Tag(string name) => map.Pins.Select(p => p.Tag).OfType<VignetoMap>().SingleOrDefault(v => v.Nome == name);
            Assert.Equal("pin_noicn_green_1", Tag("Vigneto Chiaretto").Pin); // surveyed 2 days ago

            // Switching to sub-vineyards replaces the vineyard pins, so Chiaretto's pin is gone.
            Run("check BtnMostraSubvigneti");
            Assert.Null(Tag("Vigneto Chiaretto"));
            var sub = map.Pins.ToList().FindIndex(p => (p.Tag as SubVignetoMap)?.Nome == "Filari Est");
            Run("pin Map " + sub);
            Assert.IsType<DatiSubVigneto>(HeadlessPlatform.TopPage);
            Assert.Equal((1, 1), (App.Luogo.Vigneto.Id, App.Luogo.SubVigneto.Id));
            // Pins can also be found by label; tapping this one selects vineyard id 2.
            Run("back", "pin Map " + map.Pins.ToList().FindIndex(p => p.Label == "Vigneto Corvina Alta"));
            Assert.Equal(2, App.Luogo.Vigneto.Id);
        }

        // ---- rules ----

        [Fact]
        public void PlantsAndDensityComeFromTheFirstAreaAndTheSpacings()
        {
            // All three areas are set, and 2000 plants means the declared 5000 m² is used, over
            // the GIS and DB values: 5000 / (2.5 × 1.0).
            var v = new Vigneto { SullaFila = 100, TraFila = 250, SuperficieCalcolataDaDB = 1000, SuperficieCalcolataDaGis = 2000, SuperficieDichiarata = 5000 };
            Assert.Equal(2000, v.NumeroPianteCalcolate());
            // Density needs no area: 10000 m² / (2.5 m × 1.0 m) = 4000 plants per hectare.
            Assert.Equal(4000m, v.DensitaPerEttaro());
            // A measured area wins over the declared one: 2501 / 2.5 = 1000.4, cut to 1000.
            v.SuperficieMisurata = 2501;
            Assert.Equal(1000, v.NumeroPianteCalcolate()); // truncated
            // Counted plants take precedence over the calculated count.
            v.NumeroPianteContate = 7;
            Assert.Equal(7, v.NumeroPiante());
            // A zero spacing yields null rather than a division by zero.
            v.TraFila = 0;
            Assert.Null(v.NumeroPianteCalcolate());
            Assert.Null(v.DensitaPerEttaro());
            // With spacings but no area at all there is no count.
            Assert.Null(new Vigneto { SullaFila = 100, TraFila = 250 }.NumeroPianteCalcolate());
        }

        [Fact]
        public void PinColourFollowsTheDaysSinceTheLastSurvey()
        {
            // Builds pin data surveyed the given number of days ago, or never surveyed when days
            // is null.
            string Pin(double? days) => new VignetoMap { DataUltimoRilievo = days == null ? null : DateTime.Now.AddDays(-days.Value) }.GetPin();
            Assert.Equal("pin_black", Pin(null));
            // Each age falls in a later green band: 2.9, 3.5, 13, 27 and 59 days map to shades 1
            // to 5.
            Assert.Equal(new[] { "pin_noicn_green_1", "pin_noicn_green_2", "pin_noicn_green_3", "pin_noicn_green_4", "pin_noicn_green_5" },
                new double[] { 2.9, 3.5, 13, 27, 59 }.Select(d => Pin(d)));
            // A survey from last year gives white whatever the day.
            Assert.Equal("pin_white", new VignetoMap { DataUltimoRilievo = new DateTime(DateTime.Now.Year - 1, 1, 1) }.GetPin());
            // Past 60 days the colour depends on the calendar year: yellow while the survey is
            // still in this year, white once it falls in last year, as early in January.
            Assert.Equal(DateTime.Now.AddDays(-61).Year == DateTime.Now.Year ? "pin_yellow" : "pin_white", Pin(61));
        }

        [Fact]
        public void AreaIsSphericalInSquareMetresInEitherWinding()
        {
            // A square 0.001° on a side, starting at the equator.
            var ring = new List<Position> { new Position(0, 0), new Position(0, 0.001), new Position(0.001, 0.001), new Position(0.001, 0) };
            var rad = Math.PI / 180 * 0.001;
            // Band area is R² × Δλ × sin(Δφ), with R the mean Earth radius 6371009 m and both
            // angles in radians.
            var area = 6371009d * 6371009d * rad * Math.Sin(rad); // the spherical band between the equator and 0.001°
            Assert.Equal(area, GeoUtils.ComputeArea(ring), 2);
            // Reversing the ring must give the same positive area, so the winding does not change
            // the sign.
            ring.Reverse();
            Assert.Equal(area, GeoUtils.ComputeArea(ring), 2);
            // Two points enclose nothing and give 0.
            Assert.Equal(0, GeoUtils.ComputeArea(ring.Take(2).ToList()));
        }

        [Fact]
        public void SelezionaVignetoFillsThePlaceAndAnUnknownOneKeepsTheOld()
        {
            AppHost.StartSignedIn();
            // Choosing vineyard 1 with sub-vineyard 1 also loads the company, the Vigna and the
            // variety.
            App.Luogo.SelezionaVigneto(1, 1);
            Assert.Equal(("Azienda Test", "Vigna Nord", "Vigneto Chiaretto", "Filari Est", 1),
                (App.Luogo.Ente.RagioneSociale, App.Luogo.Vigna.Nome, App.Luogo.Vigneto.Nome, App.Luogo.SubVigneto.Nome, App.Luogo.Vitigno.Id));
            // Choosing a vineyard without a sub-vineyard clears the one chosen before.
            App.Luogo.SelezionaVigneto(2);
            Assert.Null(App.Luogo.SubVigneto);
            // An unknown id throws, and the selection made before is kept.
            Assert.ThrowsAny<Exception>(() => App.Luogo.SelezionaVigneto(99999));
            Assert.Equal(2, App.Luogo.Vigneto.Id);
        }
    }
}
