/*
 * A modal estimate calculator for a survey. The four buttons each append an entry with a fixed
 * value to the shared Rilievo.Collezione, and BtnCancella removes the last entry. After each
 * change RicalcolaValori recomputes the count, the percentage of nonzero entries, the mean and the
 * sample standard deviation. It writes these back onto the Rilievo, shows them in the labels and
 * copies three of them to the Dati page. When Rilievo.CalcolatriceClassi() is true, stored values
 * are resolved through ClasseFunghi rows loaded once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalcolatriceStima : ContentPage
    {
        /// <summary>
        /// The same Rilievo the caller passed in: entries and computed totals are written onto it
        /// directly, so the caller sees them after the modal closes.
        /// </summary>
        private _jalroVo.Rilievo Rilievo;
        private List<Custom.ColoredButton> PulsantiNumeri;
        /// <summary>
        /// Receives the formatted results on every recalculation so the page underneath stays in
        /// sync.
        /// </summary>
        private Dati PaginaDati;
        /// <summary>
        /// Filled only when CalcolatriceClassi() is true; otherwise it stays null, and
        /// RicalcolaValori reads it only under that same condition.
        /// </summary>
        private List<ClasseFunghi> ClassiFunghi;

        public CalcolatriceStima(Dati paginaDati, _jalroVo.Rilievo rilievo)
        {
            InitializeComponent();

            PaginaDati = paginaDati;

            Rilievo = rilievo;

            ToolbarMid.Click += ToolbarMid_Click;

            BtnFine.Text = Properties.Testo.fine;
            BtnCancella.Text = Properties.Testo.cancella_ultimo_rilievo;

            // Placeholders shown until the first recalculation. RicalcolaValori at the end of the
            // constructor replaces all of them except the organ label.
            ConteggioText = "-";
            OrganoRilevatoText = "-";
            IntensitaText = "-";
            DiffusioneText = "-";
            DeviazioneStandardText = "-";
            UltimiRilieviList = new List<string>();

            BtnCancella.Click += BtnCancella_Click;
            BtnFine.Click += BtnFine_Click;

            PulsantiNumeri = new List<Custom.ColoredButton>() { Btn0, BtnLieve, BtnMedio, BtnElevato };
            // Loads the class table before RicalcolaValori runs below, because class mode looks up
            // every entry in this list; the using block closes the connection once the rows are
            // read.
            if (Rilievo.CalcolatriceClassi())
            {
                using (SQLiteConnection connessioneSql = App.DBConnect())
                {
                    ClassiFunghi = connessioneSql.Table<ClasseFunghi>().ToList();
                }
            }

            Btn0.FormattedText = new FormattedString()
                .AddSpan("0", Colore.GrigioScuro, 18, TextDecorations.None, FontAttributes.None);


            // Each estimate button shows its caption in the larger font, and below it on a new
            // line the Min–Max range for its level, taken from the Rilievo.
            BtnLieve.FormattedText = new FormattedString()
               .AddSpan(Properties.Testo.lieve, Colore.GrigioScuro, 18, TextDecorations.None, FontAttributes.None)
               .AddSpan("\n({0} - {1})".FormatWith(Rilievo.StimaBassaMin(), Rilievo.StimaBassaMax()), Colore.GrigioScuro, 14, TextDecorations.None, FontAttributes.None);

            BtnMedio.FormattedText = new FormattedString()
               .AddSpan(Properties.Testo.medio, Colore.GrigioScuro, 18, TextDecorations.None, FontAttributes.None)
               .AddSpan("\n({0} - {1})".FormatWith(Rilievo.StimaMediaMin(), Rilievo.StimaMediaMax()), Colore.GrigioScuro, 14, TextDecorations.None, FontAttributes.None);

            BtnElevato.FormattedText = new FormattedString()
               .AddSpan(Properties.Testo.elevato, Colore.GrigioScuro, 18, TextDecorations.None, FontAttributes.None)
               .AddSpan("\n({0} - {1})".FormatWith(Rilievo.StimaAltaMin(), Rilievo.StimaAltaMax()), Colore.GrigioScuro, 14, TextDecorations.None, FontAttributes.None);

            // All four buttons share one handler, which tells them apart by comparing the sender
            // reference.
            Btn0.Click += PulsanteNumero_Click;
            BtnLieve.Click += PulsanteNumero_Click;
            BtnMedio.Click += PulsanteNumero_Click;
            BtnElevato.Click += PulsanteNumero_Click;


            // A missing Organ or Descrizione shows "-".
            OrganoRilevatoText = Rilievo.Organo?.Descrizione ?? "-";
            // Computes the labels from any entries the Rilievo already holds when the page opens.
            RicalcolaValori();
        }

        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await Navigation.PopModalAsync();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Re-run on every size change, such as a rotation, so the button grid keeps half of
            // the current page height.
            GridNumeri.HeightRequest = height / 2;
        }

        private async Task BtnCancella_Click(object sender, EventArgs e)
        {
            // With an empty list nothing is removed and the values are not recomputed.
            if (Rilievo.Collezione.Count == 0)
                return;

            Rilievo.Collezione.RemoveAt(Rilievo.Collezione.Count - 1);
            RicalcolaValori();
        }

        private async Task PulsanteNumero_Click(object sender, EventArgs e)
        {
            // A ColoredButton other than the four known ones falls through to the final return and
            // adds nothing.
            Custom.ColoredButton b = (Custom.ColoredButton)sender;
            decimal valoreInserito;

            // Zero stores 0; each level button stores its Rilievo "Med" value, which is the value
            // the history display matches against in class mode.
            if (b == Btn0)
                valoreInserito = 0;
            else if (b == BtnLieve)
                valoreInserito = Rilievo.StimaBassaMed();
            else if (b == BtnMedio)
                valoreInserito = Rilievo.StimaMediaMed();
            else if (b == BtnElevato)
                valoreInserito = Rilievo.StimaAltaMed();
            else
                return;

            // Each entry is flagged as an estimate and stamped with the local time.
            Collezione nuovoConteggio = new Collezione();
            nuovoConteggio.ValoreConteggiato = valoreInserito;
            nuovoConteggio.DataOraConteggio = DateTime.Now;
            nuovoConteggio.Stima = true;

            Rilievo.Collezione.Add(nuovoConteggio);

            RicalcolaValori();

            // Only nonzero entries give haptic feedback.
            if (b != Btn0)
                Vibration.Vibrate(100);
        }

        /// <summary>
        /// Copies a detected location's coordinates onto the Rilievo.
        /// </summary>
        private void ViewPosizione_PosizioneRilevata(object sender, Location e)
        {
            Rilievo.Latitudine = e.Latitude;
            Rilievo.Longitudine = e.Longitude;
        }

        private async Task BtnFine_Click(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Write-only properties: each setter rebuilds its label as a white 14-point caption
        /// followed by the value in green 18-point.
        /// </summary>
        string ConteggioText
        {
            set
            {
                LblConteggio.FormattedText = new FormattedString()
                       .AddSpan(Properties.Testo.conteggio + " ", Colore.Bianco, 14, TextDecorations.None, FontAttributes.None)
                       .AddSpan(value, Colore.Verde, 18, TextDecorations.None, FontAttributes.None);
            }
        }

        string DiffusioneText
        {
            set
            {
                LblDiffusione.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.diffusione_perc_duepunti + " ", Colore.Bianco, 14, TextDecorations.None, FontAttributes.None)
                        .AddSpan(value, Colore.Verde, 18, TextDecorations.None, FontAttributes.None);
            }
        }

        string IntensitaText
        {
            set
            {
                LblIntensita.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.intensita_perc_duepunti + " ", Colore.Bianco, 14, TextDecorations.None, FontAttributes.None)
                        .AddSpan(value, Colore.Verde, 18, TextDecorations.None, FontAttributes.None);
            }
        }

        string DeviazioneStandardText
        {
            set
            {
                LblDeviazioneStandard.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.dev_st + " ", Colore.Bianco, 14, TextDecorations.None, FontAttributes.None)
                        .AddSpan(value, Colore.Verde, 18, TextDecorations.None, FontAttributes.None);
            }
        }

        string OrganoRilevatoText
        {
            set
            {
                LblOrganoRilevato.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.organo_rilevato_duepunti + "\n", Colore.Bianco, 14, TextDecorations.None, FontAttributes.None)
                        .AddSpan(value, Colore.Verde, 18, TextDecorations.None, FontAttributes.None);
            }
        }

        /// <summary>
        /// Entries are joined one per line under the caption, in the order given.
        /// </summary>
        List<string> UltimiRilieviList
        {
            set
            {
                LblUltimiRilievi.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.ultimi_5_rilievi + "\n", Colore.Bianco, 14, TextDecorations.None, FontAttributes.None)
                        .AddSpan(string.Join("\n", value), Colore.Verde, 14, TextDecorations.None, FontAttributes.None);
            }
        }

        /// <summary>
        /// Two passes over Collezione, first the sum and then the squared deviations from the mean.
        /// Example in plain mode with values 0, 10 and 20: the sum is 30 and the mean 10. The
        /// squared deviations are 100+0+100=200, and 200/(3−1)=100, so the deviation is 10. Two of
        /// the three entries are nonzero, so the diffusion is 66.67.
        /// </summary>
        private void RicalcolaValori()
        {
            decimal sommaValori = 0;
            decimal sommaPow = 0;
            decimal deviazioneStandard = 0;
            decimal Media = 0;

            if (Rilievo.CalcolatriceClassi())
            {
                foreach (var conteggio in Rilievo.Collezione)
                {
                    // In class mode the stored value, truncated to int, is used as a ClasseFunghi
                    // Id. An entry with no matching Id adds nothing to the sum but still counts in
                    // the divisor below.
                    var valClasseSel = ClassiFunghi.Find(x => x.Id == (int)conteggio.ValoreConteggiato);
                    if (valClasseSel != null)
                        sommaValori += valClasseSel.Value;
                }
            }
            else
            {
                foreach (var collezione in Rilievo.Collezione)
                {
                    sommaValori += collezione.ValoreConteggiato;
                }
            }

            // Guards the division: with no entries the mean stays 0.
            if (Rilievo.Collezione.Count > 0)
                Media = sommaValori / Rilievo.Collezione.Count;

            // The sample deviation needs at least two entries; with one or none it stays 0. The
            // divisor is n−1, not n.
            if (Rilievo.Collezione.Count > 1)
            {
                if (Rilievo.CalcolatriceClassi())
                {
                    foreach (var conteggio in Rilievo.Collezione)
                    {
                        var valClasseSel = ClassiFunghi.Find(x => x.Id == (int)conteggio.ValoreConteggiato);
                        if (valClasseSel != null)
                            sommaPow += Utils.Pow(valClasseSel.Value - Media, 2);
                    }
                }
                else
                {
                    foreach (var collezione in Rilievo.Collezione)
                    {
                        sommaPow += Utils.Pow(collezione.ValoreConteggiato - Media, 2);
                    }
                }

                deviazioneStandard = Utils.Sqrt(sommaPow / (Rilievo.Collezione.Count - 1));
            }

            Rilievo.NrOrganiControllati = Rilievo.Collezione.Count;
            // Counts nonzero raw ValoreConteggiato values, not class Values, as a percentage of
            // all entries; an empty list gives 0.
            Rilievo.PercDiffusione = Rilievo.Collezione.Count > 0 ? Convert.ToDecimal(Rilievo.Collezione.Count(x => x.ValoreConteggiato != 0)) * 100 / Rilievo.Collezione.Count : 0;
            // Intensity is the mean itself, computed from class Values in class mode.
            Rilievo.PercIntensita = Media;

            var tempConteggioText = Rilievo.NrOrganiControllati.ToString();
            // "0.##" shows at most two decimals and drops trailing zeros, so 66.666… becomes
            // "66.67" and 50 becomes "50".
            var tempDiffusioneText = Rilievo.PercDiffusione.HasValue ? ((double)Rilievo.PercDiffusione).ToString("0.##") : "-";
            var tempIntensitaText = Media.ToString("0.##");
            var tempDeviazioneStandardText = deviazioneStandard.ToString("0.##");

            ConteggioText = tempConteggioText;
            DiffusioneText = tempDiffusioneText;
            IntensitaText = tempIntensitaText;
            DeviazioneStandardText = tempDeviazioneStandardText;
            // Only the count, diffusion and intensity go to the Dati page; the standard deviation
            // is shown here only.
            PaginaDati.NumOrganiControllatiText = tempConteggioText;
            PaginaDati.PercDiffusioneText = tempDiffusioneText;
            PaginaDati.PercIntensitaText = tempIntensitaText;

            var ultimi5Rilievi = new List<string>();
            // Walks from the newest entry backwards, at most five. With seven entries, i runs 6
            // down to 2 and the labels read "7: " through "3: ", since positions are 1-based.
            for (int i = Rilievo.Collezione.Count - 1; i >= 0 && i >= Rilievo.Collezione.Count - 5; i--)
            {
                var valoreCollezione = Rilievo.Collezione[i].ValoreConteggiato;
                var iterazioneText = (i + 1).ToString() + ": ";
                // Class mode matches exact Med values, while plain mode tests the Min–Max ranges
                // in order low, medium, high. A value matching none of them shows only its
                // position prefix.
                if (Rilievo.CalcolatriceClassi())
                {
                    if (valoreCollezione == 0)
                        iterazioneText += "0";
                    else if (valoreCollezione == Rilievo.StimaBassaMed()) iterazioneText += Properties.Testo.lieve;
                    else if (valoreCollezione == Rilievo.StimaMediaMed()) iterazioneText += Properties.Testo.medio;
                    else if (valoreCollezione == Rilievo.StimaAltaMed()) iterazioneText += Properties.Testo.elevato;
                }
                else
                {
                    if (valoreCollezione == 0)
                        iterazioneText += "0";
                    else if (valoreCollezione >= Rilievo.StimaBassaMin() && valoreCollezione <= Rilievo.StimaBassaMax()) iterazioneText += Properties.Testo.lieve;
                    else if (valoreCollezione >= Rilievo.StimaMediaMin() && valoreCollezione <= Rilievo.StimaMediaMax()) iterazioneText += Properties.Testo.medio;
                    else if (valoreCollezione >= Rilievo.StimaAltaMin() && valoreCollezione <= Rilievo.StimaAltaMax()) iterazioneText += Properties.Testo.elevato;
                }

                ultimi5Rilievi.Add(iterazioneText);
            }

            // Assigning the list rebuilds the history label.
            UltimiRilieviList = ultimi5Rilievi;
        }
    }
}
