/*
 * A keypad page for entering a sequence of decimal counts into a survey record. Digit, dot and
 * delete buttons edit the text in LblValore. The next and finish buttons parse that text and
 * append it to the survey's Collezione with a timestamp. After each addition or removal,
 * RicalcolaValori recomputes the count, mean, sample standard deviation and spread percentage. It
 * writes these back onto the survey, onto this page's labels and onto the passed-in Dati page, and
 * it lists the last five entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _jalroVo;
using _jalroVo.Custom;
using _jalroVo.Properties;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalcolatriceInsetti : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// The survey whose Collezione this page edits in place; derived totals are written back
        /// onto it as well.
        /// </summary>
        private _jalroVo.Rilievo Rilievo;
        private List<ColoredButton> PulsantiNumeri;
        /// <summary>
        /// The other page receives the summary strings on every recalculation, so it stays in step
        /// while this modal is open.
        /// </summary>
        private Dati PaginaDati;
        public CalcolatriceInsetti(Dati paginaDati, _jalroVo.Rilievo rilievo)
        {
            InitializeComponent();
            PaginaDati = paginaDati;
            Rilievo = rilievo;

            ToolbarMid.Click += ToolbarMid_Click;
            BtnCancella.Text = Testo.cancella_ultimo_rilievo;
            BtnFine.Text = Testo.fine;
            BtnNext.Text = Testo.next;

            // These placeholders are set first; the organ line and RicalcolaValori overwrite them
            // once the survey is available.
            ConteggioText = "-";
            OrganoRilevatoText = "-";
            MediaFormeMobiliText = "-";
            DiffusioneText = "-";
            DeviazioneStandardText = "-";
            UltimiRilieviList = new List<string>();

            BtnCancella.Click += BtnCancella_Click;
            BtnFine.Click += BtnFine_Click;
            BtnNext.Click += BtnNext_Click;
            BtnDot.Click += BtnDot_Click;
            BtnDel.Click += BtnDel_Click;

            // The list is in digit order, so a button's index in it equals the digit it types.
            PulsantiNumeri = new List<ColoredButton>() { Btn0, Btn1, Btn2, Btn3, Btn4, Btn5, Btn6, Btn7, Btn8, Btn9 };
            foreach (ColoredButton btn in PulsantiNumeri)
                btn.Click += PulsanteNumero_Click;

            OrganoRilevatoText = Rilievo.Organo?.Descrizione ?? "-";

            // Computing here shows the statistics for any entries the survey already holds when
            // the page opens.
            RicalcolaValori();
        }

        private async System.Threading.Tasks.Task BtnDel_Click(object arg1, EventArgs arg2)
        {
            // An empty display has nothing to delete; without this check Substring would get a
            // negative length.
            if (LblValore.Text.Length == 0)
                return;

            LblValore.Text = LblValore.Text.Substring(0, LblValore.Text.Length - 1);
        }

        private async System.Threading.Tasks.Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await Navigation.PopModalAsync();
        }

        private async System.Threading.Tasks.Task BtnDot_Click(object arg1, EventArgs arg2)
        {
            if (LblValore.Text.Contains("."))
                return;

            // A leading "0" is added so that pressing the dot first gives "0." rather than ".".
            if (LblValore.Text.Length == 0)
                LblValore.Text += "0";

            LblValore.Text += ".";
        }

        private async System.Threading.Tasks.Task BtnNext_Click(object arg1, EventArgs arg2)
        {
            decimal? valore = LblValore.Text.ToDecimal();

            // Text that cannot be parsed is ignored and left on screen, and nothing is added.
            if (!valore.HasValue)
                return;

            Collezione collezione = new Collezione();
            collezione.ValoreConteggiato = (decimal)valore;
            collezione.DataOraConteggio = DateTime.Now;
            Rilievo.Collezione.Add(collezione);

            RicalcolaValori();

            // Resetting to "0" lets the next digit replace it, since the digit handler overwrites
            // a lone "0".
            LblValore.Text = "0";
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The keypad grid takes half of the page height each time the layout size changes.
            GridNumeri.HeightRequest = height / 2;
        }

        private async System.Threading.Tasks.Task BtnCancella_Click(object sender, EventArgs e)
        {
            if (Rilievo.Collezione.Count == 0)
                return;

            // Only the newest entry is removed, and the statistics are then rebuilt from what
            // remains.
            Rilievo.Collezione.RemoveAt(Rilievo.Collezione.Count - 1);

            RicalcolaValori();
        }

        private async System.Threading.Tasks.Task PulsanteNumero_Click(object sender, EventArgs e)
        {
            var index = PulsantiNumeri.IndexOf((ColoredButton)sender);
            // A lone "0" is replaced rather than extended, so pressing 0 then 5 gives "5", not
            // "05".
            if (LblValore.Text == "0")
                LblValore.Text = index.ToString();
            else
                LblValore.Text += index.ToString();

        }

        private void ViewPosizione_PosizioneRilevata(object sender, Location e)
        {
            Rilievo.Latitudine = e.Latitude;
            Rilievo.Longitudine = e.Longitude;
        }

        private async System.Threading.Tasks.Task BtnFine_Click(object sender, EventArgs e)
        {
            // A pending value is submitted before closing; "0" is treated as no entry and is not
            // recorded.
            if (LblValore.Text != "0")
                await BtnNext_Click(sender, e);
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Each write-only setter rebuilds its label with a white caption span at size 14 and a
        /// green value span at size 18.
        /// </summary>
        string ConteggioText { set => LblConteggio.FormattedText = new FormattedString().AddSpan(Testo.conteggio + " ", Colore.Bianco, 14).AddSpan(value, Colore.Verde, 18); }
        string DiffusioneText { set => LblDiffusione.FormattedText = new FormattedString().AddSpan(Testo.diffusione_perc_duepunti + " ", Colore.Bianco, 14).AddSpan(value, Colore.Verde, 18); }
        string MediaFormeMobiliText { set => LblMediaFormeMobili.FormattedText = new FormattedString().AddSpan(Testo.media + ": ", Colore.Bianco, 14).AddSpan(value, Colore.Verde, 18); }
        string DeviazioneStandardText { set => LblDeviazioneStandard.FormattedText = new FormattedString().AddSpan(Testo.dev_st + " ", Colore.Bianco, 14).AddSpan(value, Colore.Verde, 18); }
        string OrganoRilevatoText { set => LblOrganoRilevato.FormattedText = new FormattedString().AddSpan(Testo.organo_rilevato_duepunti + "\n", Colore.Bianco, 14).AddSpan(value, Colore.Verde, 18); }
        List<string> UltimiRilieviList { set => LblUltimiRilievi.FormattedText = new FormattedString().AddSpan(Testo.ultimi_5_rilievi + "\n", Colore.Bianco, 14).AddSpan(string.Join("\n", value), Colore.Verde, 14); }
        private void RicalcolaValori()
        {
            decimal somma = 0;
            decimal scarto = 0;
            decimal devStandard = 0;
            decimal media = 0;

            foreach (var itemColl in Rilievo.Collezione)
                somma += itemColl.ValoreConteggiato;

            // With no entries the mean stays 0, which avoids division by zero.
            if (Rilievo.Collezione.Count > 0)
                media = somma / Rilievo.Collezione.Count;

            // The deviation needs at least two entries and divides by count minus one. For values
            // 2 and 4 the mean is 3, the squared deviations sum to 2, and the result is the square
            // root of 2/1, shown as 1.41.
            if (Rilievo.Collezione.Count > 1)
            {
                foreach (var itemColl in Rilievo.Collezione)
                    scarto += Utils.Pow(itemColl.ValoreConteggiato - media, 2);

                devStandard = Utils.Sqrt(scarto / (Rilievo.Collezione.Count - 1));
            }

            Rilievo.NrOrganiControllati = Rilievo.Collezione.Count;
            // This is the percentage of non-zero entries. With 4 entries of which 3 are non-zero
            // it gives 300/4 = 75. The cast makes the division decimal rather than integer.
            Rilievo.PercDiffusione = Rilievo.Collezione.Count > 0 ? (decimal)Rilievo.Collezione.Where(x => x.ValoreConteggiato != 0).Count() * 100 / Rilievo.Collezione.Count : 0;
            Rilievo.PercIntensita = media;

            string nOrgani = Rilievo.NrOrganiControllati.ToString();
            string diffusione = Rilievo.PercDiffusione.HasValue ? ((double)Rilievo.PercDiffusione.Value).ToString("0.##") : "-";
            string intensita = media.ToString("0.##");
            string devStandardString = devStandard.ToString("0.##");

            ConteggioText = nOrgani;
            DiffusioneText = diffusione;
            MediaFormeMobiliText = intensita;
            DeviazioneStandardText = devStandardString;

            PaginaDati.NumOrganiControllatiText = nOrgani;
            PaginaDati.MediaFormeMobiliText = intensita;
            PaginaDati.PercDiffusioneText = diffusione;

            List<string> ultimiRilievi = new List<string>();
            // The loop walks backwards over at most five items, newest first. With 7 entries, i
            // goes from 6 down to 2 and the labels are numbered 7 to 3.
            for (int i = Rilievo.Collezione.Count - 1; i >= 0 && i >= (Rilievo.Collezione.Count - 5); i--)
            {
                string add = (i + 1) + ": " + (Rilievo.Collezione[i].ValoreConteggiato);
                ultimiRilievi.Add(add);
            }
            UltimiRilieviList = ultimiRilievi;
        }
    }
}
