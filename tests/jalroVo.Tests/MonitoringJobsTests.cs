/*
 * Drives the app through a headless device by text command lines and checks the monitoring map,
 * the per-vineyard survey maps and the around-me map, then the title and pin rules beneath them.
 * Run turns "@" and "%" shorthand into row and pin indices read from the current screen, executes
 * each line, and fails on any output line starting with "?" or "! ". Start resets the place and
 * monitoring filters that App keeps in static memory, along with both tutorial flags, so every
 * test begins from the same state. Every offline or refused-permission step restores the device in
 * a finally block so later steps and tests run online.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using _jalroVo;
using _jalroVo.Custom;
using JalroVoDevice;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Txt = _jalroVo.Properties.Testo;

namespace jalroVo.Tests
{
    // My monitoring map, the per-vineyard survey map, around me; the title and map rules under them.
    [Collection("app")]
    public class MonitoringJobsTests
    {
        // Runs device commands; "@text" taps the list row showing that text, "%label" the map pin with that label.
        static string Run(params string[] lines)
        {
            // Each shorthand line is resolved only when Select reaches it, so the index comes from
            // the screen the previous command left; when the text is absent, IndexOf's -1 is
            // passed on as the index.
            var output = string.Concat(lines.Select(l => Phone.Execute(
                l.StartsWith("@") ? "row Lista " + Rows().IndexOf(l.Substring(1)) :
                l.StartsWith("%") ? "pin Map " + Pins().IndexOf(l.Substring(1)) : l)));
            // The concatenated output of all lines is checked once, so any command whose output
            // has a line starting with "?" or "! " fails the whole call.
            Assert.DoesNotMatch(@"(?m)^(\?|! )", output);
            return output;
        }

        /// <summary>
        /// Keeps the text after "[n] " on indented lines and drops a trailing " (selected)", so "
        /// [2] Foglia (selected)" yields "Foglia" in screen order, which is what the "@" shorthand
        /// indexes.
        /// </summary>
        static List<string> Rows() =>
            Regex.Matches(Phone.Show(), @"(?m)^\s+\[\d+\] (.*?)( \(selected\))?$").Select(m => m.Groups[1].Value).ToList();

        static Xamarin.Forms.GoogleMaps.Map TheMap => (Xamarin.Forms.GoogleMaps.Map)Phone.Get("Map");
        /// <summary>
        /// Labels in the map's pin order, the same order "pin Map N" uses.
        /// </summary>
        static List<string> Pins() => TheMap.Pins.Select(p => p.Label).ToList();
        static string Title() => ((ToolbarMid)Phone.Get("ToolbarMid")).Text;

        // A fresh start of the app: the place and the filters it keeps in memory begin empty.
        static void Start(string email = "demo@vineyard.local", string password = "demo123")
        {
            // App holds these statically across tests in one process, so they are replaced here;
            // the year is set to the current one because titles start from it.
            App.Luogo = new Luogo();
            App.FiltriMonitoraggio = new FiltriMonitoraggio { Anno = DateTime.Now.Year };
            // Clearing both flags makes the first opening of each map show its tutorial popup,
            // which the tests expect.
            Preferences.Set("nascondi_tutorial_monitoraggio", false);
            Preferences.Set("nascondi_tutorial_intornoame", false);
            AppHost.StartSignedIn(email, password);
        }

        [Fact]
        public void MyMonitoringMapFiltersTitleAndStatistics()
        {
            Start();
            Run("tap BtnMonitoraggio");
            // Single also proves no other popup is stacked on the tutorial.
            Assert.IsType<_jalroVo.Popup.TutorialMonitoraggio>(PopupNavigation.Instance.PopupStack.Single());
            // Ticking the box before confirming is what stores the hide flag checked next.
            Run("check Check", "tap BtnConferma");
            Assert.True(Preferences.Get("nascondi_tutorial_monitoraggio", false));
            // Subset, because the map may hold other pins besides these three vineyards.
            Assert.Subset(Pins().ToHashSet(), new HashSet<string> { "Vigneto Chiaretto", "Vigneto Corvina Alta", "Vigneto Poggio" });

            Run("tap BtnFiltroData", "@Ultimi 15 gg", "tap BtnStatistiche");
            var stats = Phone.Show();
            Assert.Contains("\"Peronospora\"", stats);
            Assert.Contains("\"Fasi fenologiche (BBCH)\"", stats);
            // "back" leaves the statistics view; tapping the vineyard's pin puts its name in the
            // title.
            Run("back", "%Vigneto Chiaretto");
            Assert.Equal("Vigneto Chiaretto", Title());
            Assert.Contains("(Label): \"Ultimo rilievo\"", Phone.Show());
            Run("tap ToolbarMid");
            Assert.DoesNotContain("ViewStatisticheVigneto", Phone.Show());

            // Choosing the category row and then "- TUTTI -" keeps every type in it, so the title
            // shows the category rather than a type.
            Run("tap BtnFiltroOrgano", "@Foglia", "tap BtnFiltroVitigno", "@Corvina",
                "tap BtnFiltroTipiRilievo", "@AMPELOPATIE PRINCIPALI", "@- TUTTI -");
            // Open database files are counted before the group search so the count after it can be
            // compared.
            var open = AppHost.OpenDatabaseFiles(collectFirst: true);
            Run("tap BtnFiltroEnteGruppo", "type TxtCerca azi", "@Azienda Test");
            Assert.Equal(open, AppHost.OpenDatabaseFiles()); // ⚠ searching keeps no connection open
            // The title joins period, ente, category, organ and variety in this order, each taken
            // from the row chosen above.
            Assert.Equal("Ultimi 15 gg > Azienda Test > Ampelopatie principali > Foglia > Corvina", Title());
            Assert.DoesNotContain("Vigneto Poggio", Pins());
            // Showing sub-vineyards adds their pins, so "Filari Est" can be tapped.
            Run("check BtnMostraSubvigneti", "%Filari Est");
            Assert.Equal("Filari Est", Title());
            Assert.Contains("(Label): \"Peronospora\"", Phone.Show());
            Run("back");

            // ⚠ offline, a new period is refused and the map kept
            var pins = Pins();
            Phone.Online(false);
            try { Assert.Contains("hud error: \"" + Txt.errore_di_rete + "\"", Run("tap BtnFiltroData", "@Ultimi 3 gg")); }
            finally { Phone.Online(true); }
            Assert.Equal(pins, Pins());
        }

        [Fact]
        public void SurveyMapShowsStatisticsAndPicturesAndSavesThemToTheGallery()
        {
            Start();
            // The tutorial is hidden so no popup sits over the map when BtnMonitoraggio is tapped.
            Preferences.Set("nascondi_tutorial_monitoraggio", true);
            Run("tap BtnMonitoraggio", "tap BtnFiltroData", "@Ultimi 15 gg", "%Vigneto Chiaretto", "tap BtnVisualizzaRilieviVigneto");
            Assert.IsType<_jalroVo.Pagina.Monitoraggio.MappaVigneto>(HeadlessPlatform.TopPage);
            // Pin tags carry the survey; the first pin with at least one image is taken so the
            // image grid has something to open.
            var pin = TheMap.Pins.First(p => ((MonitoraggioRilievo)p.Tag).Immagini.Count > 0);
            // Tapped by its index, since it is chosen by tag rather than by label.
            Run("pin Map " + TheMap.Pins.IndexOf(pin));
            Assert.Contains("(Label): \"Rilevatore\"", Phone.Show());
            Run("tap ViewGrigliaImmagini");
            Assert.IsType<_jalroVo.Popup.BoxImmagine>(PopupNavigation.Instance.PopupStack.Single());

            // ⚠ the storage permission refused
            Phone.Grant(false);
            try { Assert.Contains("hud error: \"Unable to write on external storage.", Run("tap BtnDownload")); }
            finally { Phone.Grant(true); }
            // Expected download path: the Download folder under the storage root plus the last URL
            // segment of the first image, so ".../img/abc.jpg" becomes "Download/abc.jpg".
            var file = Path.Combine(Android.App.DeviceState.StorageRoot, "Download", new Uri(((MonitoraggioRilievo)pin.Tag).Immagini[0].UrlOriginal).Segments.Last());
            // Shows the refused attempt left no file behind.
            Assert.False(File.Exists(file));
            Assert.Contains("hud success", Run("tap BtnDownload"));
            Assert.True(new FileInfo(file).Length > 0);

            // a filter chosen on its own pages comes back to this map
            Run("back", "back", "tap BtnFiltroTipiRilievo", "@- TUTTI -");
            // After a filter page the app returns to the vineyard map, not the main monitoring
            // map.
            Assert.IsType<_jalroVo.Pagina.Monitoraggio.MappaVigneto>(HeadlessPlatform.TopPage);
            Run("back", "check BtnMostraSubvigneti", "%Filari Est", "tap BtnVisualizzaRilieviSubVigneto");
            Assert.IsType<_jalroVo.Pagina.Monitoraggio.MappaSubVigneto>(HeadlessPlatform.TopPage);
            Assert.NotEmpty(Pins());
            Run("tap BtnFiltroEnteGruppo", "@Azienda Test");
            // The same holds for the sub-vineyard map.
            Assert.IsType<_jalroVo.Pagina.Monitoraggio.MappaSubVigneto>(HeadlessPlatform.TopPage);
        }

        [Fact]
        public void AroundMeDrillsDownToATownAndGatesUsersWithoutTheFlag()
        {
            Start();
            Run("tap ToolbarBottom.BtnLeft", "tap MenuPrincipale.BtnIntornoAMe");
            Assert.IsType<_jalroVo.Popup.TutorialIntornoame>(PopupNavigation.Instance.PopupStack.Single());
            // Confirming without ticking the box leaves the around-me tutorial flag unset.
            Run("tap BtnConferma");
            // The map drills down one level per tapped pin: country, then regions, then provinces,
            // then towns.
            Assert.Equal(new[] { "Italia" }, Pins());
            Run("%Italia");
            Assert.Equal(new[] { "Veneto", "Toscana" }, Pins());
            Run("%Veneto", "%Verona");
            // The camera is expected exactly on the province point at zoom 9; the tuple compares
            // raw doubles.
            Assert.Equal((45.44, 10.99, 9.0), (TheMap.CameraPosition.Target.Latitude, TheMap.CameraPosition.Target.Longitude, TheMap.CameraPosition.Zoom));
            Run("%Bardolino");
            Assert.StartsWith("Bardolino > Anno ", Title());
            Assert.Contains("(Label): \"Peronospora\"", Phone.Show());
            // ⚠ offline, the town's statistics give the network error and stop loading
            Phone.Online(false);
            // The town is tapped twice while offline; the loading indicator checked next must be
            // hidden afterwards.
            try { Assert.Contains("hud error: \"" + Txt.errore_di_rete + "\"", Run("%Bardolino", "%Bardolino")); }
            finally { Phone.Online(true); }
            Assert.False(((Xamarin.Forms.VisualElement)Phone.Get("LoadingStatisticheComune")).IsVisible);
            Run("tap BtnStatistiche", "tap BtnStatistiche");
            Assert.Contains("StackStatistiche", Phone.Show());

            // BtnRegione returns to the province level, where the province button is disabled.
            Run("tap BtnRegione");
            Assert.Equal(new[] { "Verona" }, Pins());
            Assert.False(((Xamarin.Forms.VisualElement)Phone.Get("BtnProvincia")).IsEnabled);
            Run("tap BtnFiltroTipiRilievo", "@AMPELOPATIE PRINCIPALI", "@OIDIO", "check BtnSoloNonTrattato");
            // Here the period part is the year; organ and variety fall back to their "all" texts,
            // and the Oidio type shows in place of its category.
            Assert.Equal($"Anno {DateTime.Now.Year} > Oidio > Tutti gli organi > Tutti i vitigni", Title());
            Assert.Equal(new[] { "Verona" }, Pins());
            // BtnMondo returns to the top level, where the country button is disabled.
            Run("tap BtnMondo");
            Assert.Equal(new[] { "Italia" }, Pins());
            Assert.False(((Xamarin.Forms.VisualElement)Phone.Get("BtnNazione")).IsEnabled);
            // ⚠ offline, a level that fails to load shows no statistics of the level before
            Phone.Online(false);
            try { Assert.Contains("hud error: \"" + Txt.errore_di_rete + "\"", Run("%Italia", "tap BtnStatistiche")); }
            finally { Phone.Online(true); }
            // A failed load must not leave the previous level's statistics on screen.
            Assert.DoesNotContain("\"Peronospora\"", Phone.Show());

            // ⚠ a user without the flag gets the message, then the link
            Start("partner@vineyard.local", "partner123");
            Run("tap ToolbarBottom.BtnLeft", "tap MenuPrincipale.BtnIntornoAMe");
            Assert.Equal(Txt.non_abilitato_intornoame_android, ((Xamarin.Forms.Label)Phone.Get("LblMessage")).Text);
            Assert.Contains("asked: launcher https://sway.office.com/", Run("back"));
            Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);
        }

        [Fact]
        public void TitlesPutEnteBeforeGruppoAndCategoriaBeforeTipo()
        {
            Start();
            int year = DateTime.Now.Year;
            // Sets the filters first and then builds the page on the platform thread, so the title
            // read from its ToolbarMid reflects these filters at construction.
            string Titolo(Func<Xamarin.Forms.Page> page, FiltriMonitoraggio filtri)
            {
                App.FiltriMonitoraggio = filtri;
                string text = null;
                HeadlessPlatform.Run(() => text = ((ToolbarMid)page().FindByName("ToolbarMid")).Text);
                return text;
            }
            Func<Xamarin.Forms.Page> monitoraggio = () => new _jalroVo.Pagina.Monitoraggio.Mappa(), intorno = () => new _jalroVo.Pagina.Intornoame.Mappa();

            // With both ente and gruppo, only the ente name appears; with both category and type,
            // only the category appears.
            Assert.Equal($"Anno {year} > Azienda Test > Ampelopatie principali > Foglia > Corvina",
                Titolo(monitoraggio, new FiltriMonitoraggio { Anno = year, IdEnte = 1, IdGruppo = 1, IdCategoriaRilievo = 3, IdTipoRilievo = 12, IdOrgano = 1, IdVitigno = 1 }));
            // Giorni 7 replaces the year in the title; with no ente the gruppo name is shown, and
            // with no category the type is shown.
            Assert.Equal($"Ultimi 7 gg > Consorzio Demo > Peronospora > {Txt.tutti_gli_organi} > {Txt.tutti_i_vitigni}",
                Titolo(monitoraggio, new FiltriMonitoraggio { Anno = year, Giorni = 7, IdGruppo = 1, IdTipoRilievo = 12 }));
            // a period no row offers is left out
            Assert.Equal($"{Txt.tutti_gli_enti} > {Txt.tutti_i_tipi_rilievo} > {Txt.tutti_gli_organi} > {Txt.tutti_i_vitigni}",
                Titolo(monitoraggio, new FiltriMonitoraggio { Anno = year, Giorni = 2 }));
            // The around-me map's title has no ente part at all.
            Assert.Equal($"Anno {year - 1} > Ampelopatie principali > Foglia > {Txt.tutti_i_vitigni}",
                Titolo(intorno, new FiltriMonitoraggio { Anno = year - 1, IdCategoriaRilievo = 3, IdTipoRilievo = 12, IdOrgano = 1 }));
            // IdEnte is set here yet produces no title part on the around-me map.
            Assert.Equal($"Anno {year} > Peronospora > {Txt.tutti_gli_organi} > Corvina",
                Titolo(intorno, new FiltriMonitoraggio { Anno = year, IdTipoRilievo = 12, IdVitigno = 1, IdEnte = 1 }));
        }

        [Fact]
        public void MapThinsPinsPast300BelowZoom13AndReloadsOnlyAfterAMoveOrAZoomChange()
        {
            AppHost.StartSignedIn();
            _jalroVo.Custom.Map map = null;
            // vineyards 0.002° (222 m) apart along a meridian
            List<VignetoMap> Line(int n) => Enumerable.Range(0, n).Select(i => new VignetoMap
                { Id = i + 1, Nome = "V" + i, Latitudine = 45 + i * 0.002, Longitudine = 10, Pin = "pin_white", VisualizzaPin = true }).ToList();
            // Runs the optional reload, moves the camera to the given latitude and zoom, waits for
            // the device to settle, then counts the pins shown.
            int PinsAt(double latitude, double zoom, Action before = null)
            {
                HeadlessPlatform.Run(() => { before?.Invoke(); map.MoveCamera(CameraUpdateFactory.NewPositionZoom(new Position(latitude, 10), zoom)); });
                Phone.Settle();
                return map.Pins.Count;
            }
            HeadlessPlatform.Run(() => map = new _jalroVo.Custom.Map());
            // Exactly 300 vineyards are all shown even at zoom 10.
            Assert.Equal(300, PinsAt(45.3, 10, () => map.RicaricaVigneti(Line(300))));
            // zoom 10 keeps them 800 m apart: every 4th around the centre
            Assert.Equal(75, PinsAt(45.3, 10, () => map.RicaricaVigneti(Line(301))));
            // At zoom 13 no thinning is applied.
            Assert.Equal(300, PinsAt(45.3, 13));

            // The map is handed this list, which is then extended without calling RicaricaVigneti
            // again; new vineyards appear only when a camera change makes the map reload.
            var few = Line(1);
            Assert.Equal(1, PinsAt(45, 10, () => map.RicaricaVigneti(few)));
            few.AddRange(Line(3).Skip(1));
            // A 0.018° move (about 2 km) and a zoom change of 0.9 levels do not reload, so the
            // count stays 1.
            Assert.Equal(1, PinsAt(45.018, 10.9));   // 2 km, under one zoom level
            // A change of 1.5 zoom levels from the last load does reload, showing all 3.
            Assert.Equal(3, PinsAt(45.018, 11.5));   // 1.5 levels
            few.AddRange(Line(4).Skip(3));
            Assert.Equal(3, PinsAt(45.018, 13.5));   // zooming in past 13 with the near ones loaded
            // Moving 0.036° (about 4 km) reloads and picks up the fourth vineyard.
            Assert.Equal(4, PinsAt(45.054, 13.5));   // 4 km
        }
    }
}
