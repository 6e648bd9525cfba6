/*
 * A modal numeric keypad for entering readings into a Rilievo. Digit, dot and delete buttons edit
 * the text of LblValore. The next button parses that text, appends it with a timestamp to
 * Rilievo.Collezione and resets the entry to "0". After every addition or removal, RicalcolaValori
 * recomputes the count, mean, sample standard deviation and share of nonzero readings. It shows
 * these on the page's labels, copies them as text into the shared Dati page, and lists the five
 * newest readings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _jalroVo.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    public partial class CalcolatriceNumerica : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// The survey whose Collezione list this page appends to and trims; RicalcolaValori also
        /// writes NrOrganiControllati back into it.
        /// </summary>
        _jalroVo.Rilievo Rilievo;
        /// <summary>
        /// Each button's index in this list is the digit it types, so the list must stay ordered
        /// from Btn0 to Btn9.
        /// </summary>
        private List<ColoredButton> PulsantiNumeri;
        /// <summary>
        /// Receives the formatted summary strings on every recalculation, so it reflects the latest
        /// readings while this modal is still open.
        /// </summary>
        Dati PaginaDati;
        public CalcolatriceNumerica(Dati paginaDati, _jalroVo.Rilievo rilievo)
        {
            InitializeComponent();
            this.PaginaDati = paginaDati;
            this.Rilievo = rilievo;

            this.ToolbarMid.Click += ToolbarMid_Click;

            this.BtnFine.Text = Properties.Testo.fine;
            this.BtnNext.Text = Properties.Testo.next;

            this.BtnCancella.Text = Properties.Testo.cancella_ultimo_rilievo;

            // These placeholders are overwritten at once by the RicalcolaValori call at the end of
            // the constructor, which shows "0" for an empty collection.
            this.ConteggioText = "-";
            this.MediaValoriText = "-";
            this.DeviazioneStandardText = "-";
            this.UltimiRilieviList = new List<String>();

            this.BtnCancella.Click += BtnCancella_Click;

            this.BtnFine.Click += BtnFine_Click;
            this.BtnNext.Click += BtnNext_Click;
            this.BtnDot.Click += BtnDot_Click;
            this.BtnDel.Click += BtnDel_Click;

            this.PulsantiNumeri = new List<ColoredButton>{ 
                this.Btn0,
                this.Btn1,
                this.Btn2,
                this.Btn3,
                this.Btn4,
                this.Btn5,
                this.Btn6,
                this.Btn7,
                this.Btn8,
                this.Btn9
            };

            foreach (ColoredButton btn in this.PulsantiNumeri)
            {
                btn.Click += PulsanteNumero_Click;
            }
            // Syncs the labels and PaginaDati with any readings Collezione already holds before
            // the page opens.
            this.RicalcolaValori();
        }

        private async Task BtnDel_Click(object arg1, EventArgs arg2)
        {
            if(this.LblValore.Text.Length == 0)
            {
                return;
            }
            // Removing the last character can leave the text empty; later digits are then
            // appended, since the text is no longer "0".
            LblValore.Text = this.LblValore.Text.Substring(0,this.LblValore.Text.Length-1);

        }

        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await Navigation.PopModalAsync();
        }

        private async Task BtnDot_Click(object arg1, EventArgs arg2)
        {
            // Allows at most one decimal point per entry.
            if (this.LblValore.Text.Contains("."))
            {
                return;
            }
            // An empty entry becomes "0." rather than a bare ".".
            if (this.LblValore.Text.Length == 0)
            {
                this.LblValore.Text += "0";
            }
            this.LblValore.Text += ".";
        }

        private async Task BtnNext_Click(object arg1, EventArgs arg2)
        {
            // If the text cannot be converted, nothing is recorded and the typed entry stays on
            // screen for correction.
            decimal? value = Extentions.ToDecimal(this.LblValore.Text);
            if (value is null)
            {
                return;
            }
            Collezione coll = new Collezione();
            coll.ValoreConteggiato = (decimal)value;
            coll.DataOraConteggio = DateTime.Now;
            this.Rilievo.Collezione.Add(coll);
            this.RicalcolaValori();
            // Resetting to "0" lets the next digit replace the text instead of being appended to
            // it.
            this.LblValore.Text = "0";
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The keypad grid takes half of the page height each time the page is laid out.
            GridNumeri.HeightRequest = height / 2;
        }

        private async Task BtnCancella_Click(object sender, EventArgs e)
        {
            if (Rilievo.Collezione.Count == 0)
            {
                return;
            }
            // Removes the most recently added reading, then refreshes every statistic.
            Rilievo.Collezione.RemoveAt(Rilievo.Collezione.Count - 1);
            this.RicalcolaValori();
        }

        private async Task PulsanteNumero_Click(object sender, EventArgs e)
        {
            // The sender's position gives the digit; for example, Btn7 sits at index 7 and types
            // "7".
            int num = PulsantiNumeri.IndexOf((ColoredButton)sender);
            // A lone leading zero is replaced, so pressing 5 on "0" gives "5", not "05".
            if (LblValore.Text == "0")
            {
                LblValore.Text = num.ToString();
            }
            else
            {
                LblValore.Text += num.ToString();
            }
        }

        private void ViewPosizione_PosizioneRilevata(object sender, Xamarin.Essentials.Location e)
        {
            // Stores the reported position on the survey.
            Rilievo.Latitudine = e.Latitude;
            Rilievo.Longitudine = e.Longitude;
        }

        private async Task BtnFine_Click(object sender, EventArgs e)
        {
            // A pending entry is committed before closing. An entry still showing "0" is not
            // recorded.
            if (this.LblValore.Text != "0")
            {
                await this.BtnNext_Click(sender, e);
            }
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Write-only setter that renders a white caption followed by the value in larger green
        /// text; the setters below follow the same pattern.
        /// </summary>
        private string ConteggioText { set => this.LblConteggio.FormattedText =
                new FormattedString()
                .AddSpan(Properties.Testo.conteggio + " ", fontSize: 14, textColor: Colore.Bianco)
                .AddSpan(value, fontSize: 18, textColor: Colore.Verde); }
        private string MediaValoriText { set => this.LblMediaValori.FormattedText =
                new FormattedString()
                .AddSpan(Properties.Testo.media_valori + " ", fontSize: 14, textColor: Colore.Bianco)
                .AddSpan(value, fontSize: 18, textColor: Colore.Verde); }
        private string DeviazioneStandardText { set => this.LblDeviazioneStandard.FormattedText =
                new FormattedString()
                .AddSpan(Properties.Testo.dev_st + " ", fontSize: 14, textColor: Colore.Bianco)
                .AddSpan(value, fontSize: 18, textColor: Colore.Verde); }

        /// <summary>
        /// The values are joined one per line under the caption.
        /// </summary>
        private List<string> UltimiRilieviList { set => this.LblUltimiRilievi.FormattedText =
                new FormattedString()
                .AddSpan(Properties.Testo.ultimi_5_rilievi + "\n", fontSize: 14, textColor: Colore.Bianco)
                .AddSpan(string.Join("\n", value), fontSize: 14, textColor: Colore.Verde); }

        private void RicalcolaValori()
        {
            decimal sum = 0;
            decimal sumDevSt = 0;
            decimal devst = 0;
            decimal media = 0;
            foreach (Collezione c in this.Rilievo.Collezione)
            {
                sum += c.ValoreConteggiato;
            }
            // The mean is left at zero when there are no readings, so there is no division by
            // zero.
            if(Rilievo.Collezione.Count > 0)
            {
                media = sum / Rilievo.Collezione.Count;
            }
            // This is the sample standard deviation, dividing by n−1, so it needs at least two
            // readings. For readings 2, 4 and 6: the mean is 4, the squared deviations sum to 8,
            // and 8/2 = 4 gives a deviation of 2.
            if (Rilievo.Collezione.Count > 1)
            {
                foreach (Collezione c in this.Rilievo.Collezione)
                {
                    sumDevSt += Utils.Pow(c.ValoreConteggiato - media, 2);
                }
                devst = Utils.Sqrt(sumDevSt / (Rilievo.Collezione.Count - 1));
            }

            this.Rilievo.NrOrganiControllati = this.Rilievo.Collezione.Count;

            // Percentage of readings that are nonzero. For readings 0, 3 and 5: 2 × 100 / 3 =
            // 66.67 after formatting.
            decimal percDiffusione = this.Rilievo.Collezione.Count > 0 ? (decimal)this.Rilievo.Collezione.Where(x => x.ValoreConteggiato != 0).Count() * 100.0m / this.Rilievo.Collezione.Count : 0;

            String numOrganiControllatiText = this.Rilievo.NrOrganiControllati.ToString();
            // The "0.##" format keeps at most two decimals and drops trailing zeros.
            String percDiffusioneText = percDiffusione.ToString("0.##");
            String mediaValoriText = media.ToString("0.##");
            String devStandardText=devst.ToString("0.##");

            this.ConteggioText = numOrganiControllatiText;
            this.MediaValoriText = mediaValoriText;
            this.DeviazioneStandardText = devStandardText;

            this.PaginaDati.NumOrganiControllatiText = numOrganiControllatiText;
            this.PaginaDati.PercDiffusioneText = percDiffusioneText;
            // Both of these fields receive the mean whatever the survey type; the switch below
            // fills one type-specific field.
            this.PaginaDati.PercIntensitaText= mediaValoriText;
            this.PaginaDati.MediaFormeMobiliText = mediaValoriText;
            // For a type that no case matches, only the common fields above are updated.
            switch ((TipoRilievo.Enum)Rilievo.IdTipoRilievo)
            {
                case TipoRilievo.Enum.GEMME_VITE:
                    this.PaginaDati.NumGemmeViteText = mediaValoriText;
                    break;
                case TipoRilievo.Enum.GERMOGLI_VITE:
                    this.PaginaDati.NumGermogliViteText = mediaValoriText;
                    break;
                case TipoRilievo.Enum.GRAPPOLI_VITE:
                    this.PaginaDati.NumGrappoliViteText = mediaValoriText;
                    break;
                case TipoRilievo.Enum.STATO_IDRICO_PIANTA_MPA:
                    // This type stores the mean multiplied by 0.1; for example, a mean of 12
                    // becomes "1.2".
                    this.PaginaDati.PotenzialeIdricoPerViteText = ((media * 0.1m).ToString("0.##"));
                    break;
                case TipoRilievo.Enum.LUNGHEZZA_GERMOGLIO:
                    this.PaginaDati.LunghezzaGermogliMediaPerViteText = mediaValoriText;
                    break;

                case TipoRilievo.Enum.PESO_MEDIO_LEGNO_DI_POTATURA:
                    this.PaginaDati.PesoMedioDiPotaturaPerViteText = mediaValoriText;
                    break;

                case TipoRilievo.Enum.GRAPPOLI_ESPOSTI_AL_SOLE:
                    this.PaginaDati.PercGrappoliEspostiPerViteText = mediaValoriText;
                    break;

                case TipoRilievo.Enum.SUPERFICIE_FOGLIARIA_ESPOSTA:
                    this.PaginaDati.SFEPerViteText = mediaValoriText;
                    break;
                default:
                    break;
            }


            List<String> strings = new List<string>();
            // Walks backwards over at most the last five readings, newest first, labelled 1-based.
            // With 7 readings, i runs from 6 down to 2, giving "7: …" through "3: …".
            for (int i = this.Rilievo.Collezione.Count - 1; i >= 0 && i >= this.Rilievo.Collezione.Count - 5; i--)
            {
                string t = (i + 1).ToString() + ": " + this.Rilievo.Collezione[i].ValoreConteggiato.ToString();
                strings.Add(t);
            }
            this.UltimiRilieviList = strings;
        }
    }
}
