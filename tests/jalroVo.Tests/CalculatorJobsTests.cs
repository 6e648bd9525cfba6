/*
 * Drives each calculator page from the survey's Dati page on the headless phone. A tap on a field
 * or button opens the calculator, checked by the top page's type. Named keys are then tapped, the
 * statistics labels are compared as text, and FINE returns to Dati, whose fields must hold the
 * handed-back figures. The later tests build calculators directly over a Rilievo with given
 * readings through Figures, then check the arithmetic: sample deviation, diffusion of non-zero
 * readings, ties in the mode, and the Fallanze shares and vine counts. OpenSurvey, Value and
 * Discard come from SurveyDataPageTests, and Dispose calls Discard after every test.
 */
using System;
using System.Linq;
using _jalroVo;
using _jalroVo.Pagina.Rilievo;
using JalroVoDevice;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static jalroVo.Tests.SurveyDataPageTests;

namespace jalroVo.Tests
{
    // The calculators opened from the Dati page, keyed on the phone, handing their results back;
    // then the arithmetic they rest on, run by the calculator pages on given readings.
    [Collection("app")]
    public class CalculatorJobsTests : IDisposable
    {
        /// <summary>
        /// Taps each named key in the order given, one Phone.Tap per name.
        /// </summary>
        static void Keys(params string[] names) => Array.ForEach(names, Phone.Tap);

        /// <summary>
        /// Joins label texts with "|", taking FormattedText (its spans flattened by ToString) when
        /// it is set and Text otherwise; the expected strings use the same separator.
        /// </summary>
        static string Lbl(params string[] names) => string.Join("|", names.Select(n => ((Label)Phone.Get(n)).FormattedText?.ToString() ?? ((Label)Phone.Get(n)).Text));

        /// <summary>
        /// Joins field values with single spaces, so an empty value still leaves its separator.
        /// </summary>
        static string Values(params string[] names) => string.Join(" ", names.Select(Value));

        /// <summary>
        /// The order in which the statistics labels are compared; the Mal dell'esca test skips the
        /// first.
        /// </summary>
        static readonly string[] Stats = { "LblConteggio", "LblDiffusione", "LblIntensita", "LblDeviazioneStandard", "LblUltimiRilievi" };

        /// <summary>
        /// The tap must have pushed the calculator by the time Tap returns, or the type check sees
        /// the old page.
        /// </summary>
        static void Opens<T>(string name)
        {
            Phone.Tap(name);
            Assert.IsType<T>(HeadlessPlatform.TopPage);
        }

        public void Dispose() => Discard();

        [Fact]
        public void NumericaCountsAndHandsBack()
        {
            OpenSurvey(2, 0); // Peronospora, no class calculator
            Opens<CalcolatriceNumerica>("TxtNrOrganiControllati");
            Keys("Btn2", "BtnNext", "Btn4", "BtnNext", "Btn0", "BtnNext", "Btn1", "BtnDot", "BtnDot", "Btn5");
            Assert.Equal("1.5", Lbl("LblValore")); // ⚠ a second "." adds nothing
            // Three DELs clear "1.5", so the stored readings are 2, 4, 0: mean 2, sample deviation
            // sqrt((0 + 4 + 4) / 2) = 2, newest listed first.
            Keys("BtnDel", "BtnDel", "BtnDel", "BtnNext"); // ⚠ NEXT on an empty display stores nothing
            Assert.Equal("Conteggio: 3|Media valori: 2|Dev. std.: 2|Ultimi 5 rilievi:\n3: 0\n2: 4\n1: 2",
                Lbl("LblConteggio", "LblMediaValori", "LblDeviazioneStandard", "LblUltimiRilievi"));
            Opens<Dati>("BtnFine");
            // Two of the three readings are non-zero, giving 66.67 for diffusion; intensity gets
            // 2, the mean.
            Assert.Equal("3 66.67 2", Values("TxtNrOrganiControllati", "TxtDiffusionePerc", "TxtIntensitaPerc"));
        }

        [Fact]
        public void InsettiKeypadTextRulesAndHandBack()
        {
            OpenSurvey(6, 0); // Cicaline: organi, diffusione, media forme mobili shown
            Opens<CalcolatriceInsetti>("BtnValutazioneAnalitica");
            Keys("Btn0", "Btn3"); // the "0" placeholder is replaced
            Assert.Equal("3", Lbl("LblValore"));
            Keys("BtnNext", "BtnDel", "BtnDot");
            Assert.Equal("0.", Lbl("LblValore")); // "." on an empty display
            // The stored readings are 3, 0 (from "0.") and 5, so the mean is 8 / 3 = 2.67 and the
            // diffusion is 2 / 3 = 66.67.
            Keys("BtnNext", "Btn5", "BtnNext", "Btn0", "BtnFine"); // FINE does not store a bare "0"
            Assert.IsType<Dati>(HeadlessPlatform.TopPage);
            Assert.Equal("3 66.67 2.67", Values("TxtNrOrganiControllati", "TxtDiffusionePerc", "TxtMediaFormeMobiliONidi"));
        }

        [Fact]
        public void ClassiUsesClassMidpointsAndHandsBack()
        {
            OpenSurvey(2, 0);
            Phone.Pick("DDlOrganoRilevato", 0);
            Phone.Pick("DDlAvversitaCarenza", 0); // Plasmopara viticola: class calculator
            Opens<CalcolatriceClassi>("TxtNrOrganiControllati");
            Keys("Btn3", "Btn0", "Btn8", "Btn3");
            // Class midpoints 7.5, 95, 0, 7.5: intensity 110 / 4 = 27.5, diffusion 3 / 4 = 75,
            // sample deviation sqrt(6112.5 / 3) = 45.14.
            Assert.Equal("Conteggio: 4|Diffusione %: 75|Intensità %: 27.5|Dev. std.: 45.14|Ultimi 5 rilievi:\n4: 3 (5-10%)\n3: 8 (90-100%)\n2: 0 (0-0%)\n1: 3 (5-10%)",
                Lbl(Stats));
            Keys("BtnCancella", "BtnFine");
            // CANCELLA drops the last reading, leaving 3, 8, 0: intensity (7.5 + 95 + 0) / 3 =
            // 34.17.
            Assert.Equal("3 66.67 34.17", Values("TxtNrOrganiControllati", "TxtDiffusionePerc", "TxtIntensitaPerc"));
        }

        [Fact]
        public void MalDellEscaStoresTableValuesAndHandsBack()
        {
            OpenSurvey(2, 3);
            Opens<CalcolatriceMalDellEsca>("TxtNrOrganiControllati");
            var griglia = (Grid)Phone.Get("GridNumeri"); // ⚠ the full-width Sana button has its row to itself
            var sana = griglia.Children.Single(v => (v as _jalroVo.Custom.ColoredButton)?.Text == "Sana");
            Assert.Single(griglia.Children, v => Grid.GetRow(v) == Grid.GetRow(sana));
            Keys("BtnCancella"); // ⚠ nothing to take back: nothing happens
            Assert.Equal("Conteggio: 0", Lbl("LblConteggio"));
            Keys("Sana", "25%", "Morta", "25%");
            // Taking Sana as 0, 25% as 25 and Morta as 100 gives an intensity of 150 / 4 = 37.5
            // and a sample deviation of sqrt(5625 / 3) = 43.3.
            Assert.Equal("Diffusione %: 75|Intensità %: 37.5|Dev. std.: 43.3|Ultimi 5 rilievi:\n4: 25%\n3: Morta\n2: 25%\n1: Sana",
                Lbl(Stats.Skip(1).ToArray()));
            Keys("BtnFine");
            // Only the count and the diffusion come back here; no intensity field is compared.
            Assert.Equal("4 75", Values("TxtNrOrganiControllati", "TxtDiffusionePerc"));
        }

        [Fact]
        public void StimaStoresBandMidpointsAndHandsBack()
        {
            OpenSurvey(2, 1); // Oidio: bands 0-5, 5-30, 30-100
            Opens<CalcolatriceStima>("TxtNrOrganiControllati");
            Keys("BtnLieve", "Btn0", "BtnElevato", "BtnMedio");
            // Midpoints 2.5, 0, 65, 17.5: intensity 85 / 4 = 21.25, sample deviation sqrt(2731.25
            // / 3) = 30.17.
            Assert.Equal("Conteggio: 4|Diffusione %: 75|Intensità %: 21.25|Dev. std.: 30.17|Ultimi 5 rilievi:\n4: Medio\n3: Elevato\n2: 0\n1: Lieve",
                Lbl(Stats));
            Keys("BtnFine");
            Assert.Equal("4 75 21.25", Values("TxtNrOrganiControllati", "TxtDiffusionePerc", "TxtIntensitaPerc"));

            // Both surveys run in one test, so the first is discarded before the second opens.
            Discard();
            OpenSurvey(8, 0); // Valutazione globale: VALUTAZIONE SINTETICA, the type's own bands
            Opens<CalcolatriceStima>("BtnValutazioneSintetica");
            Keys("BtnLieve", "BtnMedio", "BtnElevato");
            Assert.Equal("Intensità %: 28.33", Lbl("LblIntensita")); // (2.5 + 17.5 + 65) / 3
        }

        [Fact]
        public void BbchModeFirstSeenWinsAndSetsTheStage()
        {
            OpenSurvey(0, 0);
            Phone.Pick("DDlFaseDiSviluppo", 2); // Fioritura
            Opens<CalcolatriceBBCH>("BtnValutazioneAnalitica");
            Keys("61 Inizio fioritura", "65 Piena fioritura", "65 Piena fioritura", "61 Inizio fioritura");
            // 61 and 65 are each seen twice; the tie goes to 61, the first seen.
            Assert.Equal("Conteggio: 4|Moda valori: 61 Inizio fioritura", Lbl("LblConteggio", "LblModaValori"));
            Keys("BtnFine");
            Assert.Equal("61 Inizio fioritura", Value("DDlBBCH"));
        }

        [Fact]
        public void MorfologiaModeSetsTheShape()
        {
            OpenSurvey(1, 0); // Morfologia del grappolo
            Opens<CalcolatriceMorfologiaGrappolo>("TxtNrOrganiControllati");
            Keys("Medio", "Compatto", "Compatto", "Spargolo");
            // Compatto, seen twice, is the mode; the list shows the newest reading first.
            Assert.Equal("Conteggio: 4|Moda valori: Compatto|Ultimi 5 rilievi:\n4: Spargolo\n3: Compatto\n2: Compatto\n1: Medio",
                Lbl("LblConteggio", "LblModaValori", "LblUltimiRilievi"));
            Keys("BtnFine");
            Assert.Equal("4 Compatto", Values("TxtNrOrganiControllati", "DDlMorfologiaGrappolo"));
        }

        [Fact]
        public void FallanzeSharesAndVineCountsOnlyWithAPlantCount()
        {
            // For the second vineyard the three vine counts are empty, so Values leaves only their
            // separators, the two spaces after "4 25 ".
            foreach (var (vigneto, counts) in new[] { (0, "3522 7044 3522"), (1, "  ") }) // ⚠ Corvina Alta: no spacing
            {
                OpenSurvey(1, 1, vigneto); // Fallanze: the calculator opens by itself
                Assert.IsType<CalcolatriceFallanze>(HeadlessPlatform.TopPage);
                Keys("BtnAssente", "BtnPresenteInProduzione", "BtnPresenteInAllevamento", "BtnPresenteInProduzione");
                // One Assente among four readings gives 25%.
                Assert.Equal("Conteggio: 4|Fallanze %: 25|Ultimi 5 rilievi:\n4: Presente in produzione\n3: Presente in allevamento\n2: Presente in produzione\n1: Assente",
                    Lbl("LblConteggio", "LblPercFallanze", "LblUltimiRilievi"));
                Keys("BtnFine");
                // For the first vineyard 3522, 7044 and 3522 are one quarter, two quarters and one
                // quarter of the same plant count, matching 1, 2 and 1 of the four readings.
                Assert.Equal("4 25 " + counts, Values("TxtNrOrganiControllati", "TxtPercFallanze", "TxtNumVitiMancanti", "TxtNumVitiInProduzione", "TxtNumVitiInAllevamento"));
                Discard();
            }
        }

        // The rules: a calculator made on the main looper over a survey holding these readings; its labels' texts.
        static string Figures(Func<Dati, _jalroVo.Rilievo, Page> calculator, int tipo, decimal[] readings, params string[] labels)
        {
            // IdTipoRilievo and TipoRilievo.Id are both set to the same tipo.
            var rilievo = new _jalroVo.Rilievo { IdTipoRilievo = tipo, TipoRilievo = new TipoRilievo { Id = tipo } };
            rilievo.Collezione.AddRange(readings.Select(v => new Collezione { ValoreConteggiato = v }));
            string text = null;
            // The page is built and read inside the posted action, so text stays null until that
            // action runs; it is read only after Phone.Settle.
            Android.OS.Looper.MainLooper.Post(() =>
            {
                var page = calculator((Dati)HeadlessPlatform.TopPage, rilievo);
                // Uses FormattedText alone, with no fallback to Text as in Lbl.
                text = string.Join("|", labels.Select(l => page.FindByName<Label>(l).FormattedText.ToString()));
            });
            Phone.Settle();
            return text;
        }

        [Fact]
        public void SampleDeviationAndDiffusionOfNonZeroReadings()
        {
            // Makes Dati the top page, which Figures casts and hands to each calculator.
            OpenSurvey(6, 0);
            Func<Dati, _jalroVo.Rilievo, Page> insetti = (d, r) => new CalcolatriceInsetti(d, r);
            string[] labels = { "LblMediaFormeMobili", "LblDeviazioneStandard", "LblDiffusione" };
            // {2, 4}: mean 3, sample deviation sqrt(2 / 1) = 1.41, both readings non-zero.
            Assert.Equal("Media: 3|Dev. std.: 1.41|Diffusione %: 100", Figures(insetti, 6, new[] { 2m, 4m }, labels));
            // {0, 3, 0, 5}: mean 2, sample deviation sqrt(18 / 3) = 2.45, diffusion 2 / 4 = 50.
            Assert.Equal("Media: 2|Dev. std.: 2.45|Diffusione %: 50", Figures(insetti, 6, new[] { 0m, 3m, 0m, 5m }, labels));
            Assert.Equal("Media: 7|Dev. std.: 0|Diffusione %: 100", Figures(insetti, 6, new[] { 7m }, labels)); // n - 1 needs two
            // Three non-zero readings out of eight give 37.5.
            Assert.Equal("Diffusione %: 37.5", Figures((d, r) => new CalcolatriceClassi(d, r), 6, new[] { 0m, 1m, 0m, 4m, 0m, 0m, 8m, 0m }, "LblDiffusione"));
        }

        [Fact]
        public void ModeTakesTheValueSeenFirstOnATie()
        {
            OpenSurvey(1, 0);
            Func<Dati, _jalroVo.Rilievo, Page> morfologia = (d, r) => new CalcolatriceMorfologiaGrappolo(d, r);
            // 3 and 2 are each seen twice, and 3, seen first, wins; the label shows Compatto for
            // it.
            Assert.Equal("Moda valori: Compatto", Figures(morfologia, 112, new[] { 3m, 2m, 1m, 2m, 3m }, "LblModaValori"));
            Assert.Equal("Moda valori: Medio", Figures(morfologia, 112, new[] { 1m, 2m, 3m, 2m }, "LblModaValori"));
            // Building the calculator has already handed its mode back to Dati's picker; the last
            // call left Medio.
            Assert.Equal("Medio", Value("DDlMorfologiaGrappolo"));
            // With no readings the mode label carries nothing after its caption.
            Assert.Equal("Moda valori: ", Figures(morfologia, 112, new decimal[0], "LblModaValori"));
            Assert.Null(Value("DDlMorfologiaGrappolo")); // an empty tally hands back no shape
        }

        [Fact]
        public void FallanzeSharesAndVineCountsWithAndWithoutAPlantCount()
        {
            var r = new _jalroVo.Rilievo { Vigneto = new Vigneto { SuperficieCalcolataDaGis = 5000, TraFila = 250, SullaFila = 90 } }; // 2222 vines
            r.Collezione.AddRange(new[] { 0m, 1m, 1m, 2m, 0m, 1m, 1m, 1m }.Select(v => new Collezione { ValoreConteggiato = v }));
            // Of the eight readings, two 0s give 25, five 1s give 62.5 and one 2 gives 12.5.
            Assert.Equal(new[] { 25m, 62.5m, 12.5m }, new[] { r.PercCollezioneAssente(), r.PercCollezioneInProduzione(), r.PercCollezioneInAllevamento() });
            // The counts are truncated rather than rounded: 2222 × 0.625 = 1388.75 gives 1388, and
            // the three sum to 2220, not 2222.
            Assert.Equal(new int?[] { 555, 1388, 277 }, new[] { r.NumeroVitiMancanti(), r.NumeroVitiInProduzione(), r.NumeroVitiInAllevamento() });
            r.Vigneto.TraFila = null;
            // Without TraFila, all three counts are null.
            Assert.Null(r.NumeroVitiMancanti() ?? r.NumeroVitiInProduzione() ?? r.NumeroVitiInAllevamento());
            // An empty collection gives 0 rather than failing on a division by zero.
            Assert.Equal(0m, new _jalroVo.Rilievo().PercCollezioneAssente()); // nothing counted
        }
    }
}
