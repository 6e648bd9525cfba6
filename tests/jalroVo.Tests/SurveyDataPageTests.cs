using System;
using System.Linq;
using _jalroVo;
using _jalroVo.Properties;
using JalroVoDevice;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace jalroVo.Tests
{
    // The survey data page, reached as the app does: Home → NUOVO RILIEVO → place → category → type.
    [Collection("app")]
    public class SurveyDataPageTests : IDisposable
    {
        // Signs in as demo and opens Dati for type row `tipo` of category row `categoria`, on vineyard row `vigneto` of Vigna Nord.
        internal static void OpenSurvey(int categoria, int tipo, int vigneto = 0)
        {
            App.Luogo = new Luogo();
            AppHost.StartSignedIn();
            if (HeadlessPlatform.PendingDialogs.Any())
                Phone.Answer(Testo.annulla);
            Phone.Tap("BtnRilievo");
            Phone.Row("Lista", 0);
            Phone.Row("Lista", 0);
            Phone.Row("Lista", vigneto);
            if (vigneto == 0)
                Phone.Row("Lista", 0);
            ClosePopup();
            Phone.Row("Lista", categoria);
            Phone.Row("Lista", tipo);
            ClosePopup();
        }

        internal static void ClosePopup()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                Phone.Back();
        }

        internal static string Value(string name)
        {
            var e = Phone.Get(name);
            return (e.GetType().GetProperty("SelectedItem") ?? e.GetType().GetProperty("Text")).GetValue(e)?.ToString();
        }

        // Drops the survey left in progress, so the next start does not offer to resume it.
        internal static void Discard()
        {
            if (App.RilievoInCorso == null)
                return;
            App.RilievoInCorso = null;
            Common.CancellaRilievoInCorso();
        }

        public void Dispose() => Discard();

        [Fact]
        public void TemplateShowsFieldsAndAvantiValidatesThenSavesAndGoesToDocumenti()
        {
            OpenSurvey(2, 0); // Peronospora: 2000120211100000200…

            Assert.IsType<_jalroVo.Pagina.Rilievo.Dati>(HeadlessPlatform.TopPage);
            foreach (var shown in new[] { "DDlOrganoRilevato", "DDlSporulazione", "TxtIntensitaPerc", "ChkCampione" })
                Assert.True(((View)Phone.Get(shown)).IsVisible, shown);
            foreach (var hidden in new[] { "DDlStatoVegetativo", "DDlEtaEpocaGenerazione", "TxtMediaFormeMobiliONidi", "TxtCodiceCampione" })
                Assert.False(((View)Phone.Get(hidden)).IsVisible, hidden);

            // ⚠ AVANTI with the required organ drop-down left empty: the message, and the page stays.
            Phone.Tap("BtnAvanti");
            Assert.Contains(Testo.valore_non_selezionato.FormatWith(Testo.organo_rilevato), Phone.Show());
            Assert.IsType<_jalroVo.Pagina.Rilievo.Dati>(HeadlessPlatform.TopPage);
            ClosePopup();

            Phone.Pick("DDlOrganoRilevato", 0);
            Phone.Pick("DDlAvversitaCarenza", 0);
            Phone.Type("TxtNrOrganiControllati", "100");
            Phone.Type("TxtDiffusionePerc", "20");
            Phone.Type("TxtIntensitaPerc", "5");
            Phone.Tap("BtnAvanti");

            Assert.IsType<_jalroVo.Pagina.Rilievo.Documenti>(HeadlessPlatform.TopPage);
            var r = App.RilievoInCorso;
            Assert.Equal("1 1 100 20 5 1", $"{r.IdOrgano} {r.IdAvversitaCarenza} {r.NrOrganiControllati} {r.PercDiffusione} {r.PercIntensita} {r.IdVigneto}");
        }
    }
}
