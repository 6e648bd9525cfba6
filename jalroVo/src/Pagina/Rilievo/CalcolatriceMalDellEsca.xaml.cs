/*
 * Runs a tally screen for a survey record. It loads every MalDellEsca row from the SQLite database
 * and lays out one button per row; each tap appends a Collezione carrying that row's Valore to the
 * record's Collezione list. After every change, RicalcolaValori recomputes the count, the share of
 * non-zero readings, the mean and the sample standard deviation. It writes them onto the record,
 * into this page's labels and into the Dati page's text properties, and lists the latest five
 * readings. The cancel button drops the newest reading, and the finish and toolbar buttons close
 * the modal page.
 */
using _jalroVo.Custom;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalcolatriceMalDellEsca : Xamarin.Forms.ContentPage
    {
        private _jalroVo.Rilievo Rilievo;
        private List<MalDellEsca> ListaMalDellEsca;
        /// <summary>
        /// Filled in the same loop and order as ListaMalDellEsca, so a button's index here is the
        /// index of its entry there; PulsanteNumero_Click depends on that match.
        /// </summary>
        private List<ColoredButton> PulsantiNumeri;
        /// <summary>
        /// Receives the same count, diffusion and intensity strings as this page's labels on every
        /// recalculation.
        /// </summary>
        private Dati PaginaDati;


        public CalcolatriceMalDellEsca(Dati paginaDati, _jalroVo.Rilievo rilievo)
        {
            InitializeComponent();

            this.PaginaDati = paginaDati;
            this.Rilievo = rilievo;

            ToolbarMid.Click += ToolbarMid_Click;

            BtnCancella.Text = Properties.Testo.cancella_ultimo_rilievo;
            BtnFine.Text = Properties.Testo.fine;


            // Placeholders shown until RicalcolaValori runs at the end of the constructor and
            // overwrites the statistics labels.
            ConteggioText = "-";
            OrganoRilevatoText = "-";
            IntensitaText = "-";
            DiffusioneText = "-";
            DeviazioneStandardText = "-";

            UltimiRilieviList = new List<string>();

            BtnCancella.Click += BtnCancella_Click;
            BtnFine.Click += BtnFine_Click;


            // The connection is disposed right after the table is read into memory; later lookups
            // use ListaMalDellEsca only.
            using (SQLiteConnection connection = App.DBConnect())
            {

                this.ListaMalDellEsca = connection.Table<MalDellEsca>().ToList();
            }


            PulsantiNumeri = new List<ColoredButton>();
            int posizione = 0;
            foreach (MalDellEsca mde in this.ListaMalDellEsca)
            {
                ColoredButton btn = GetPulsante(mde);
                btn.Click += PulsanteNumero_Click;

                // Buttons fill three per row, each spanning two of the six grid columns, starting
                // at grid row 2. Rows are counted from the slots already taken.
                if (mde.Valore == 0 && posizione % 3 != 0)
                    posizione += 3 - posizione % 3;
                // For values 1, 2, 3, 4, 0 the first four take slots 0 to 3, so value 4 sits in
                // column 0 of grid row 3; the 0 entry at slot 4 is pushed to slot 6, lands on grid
                // row 4 and advances the count to 9.
                int righe = posizione / 3;
                int colonne = posizione % 3;
                this.GridNumeri.Children.Add(btn, colonne * 2, righe + 2);
                // The button with value 0 spans all six columns and takes a whole row.
                Grid.SetColumnSpan(btn, mde.Valore==0? 6: 2);
                posizione += mde.Valore == 0 ? 3 : 1;
                this.PulsantiNumeri.Add(btn);
            }

            // Shows "-" when the record has no organ.
            this.OrganoRilevatoText = rilievo.Organo?.Descrizione ?? "-";

            RicalcolaValori();
        }

        private ColoredButton GetPulsante(MalDellEsca malDellEsca)
        {
            ColoredButton pulsante = new ColoredButton()
            {
                Text = malDellEsca.Descrizione,
            };

            return pulsante;
        }

        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await Navigation.PopModalAsync();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Keeps the button grid at half the page height whenever the page is resized.
            this.GridNumeri.HeightRequest = height / 2;
        }

        private async Task BtnCancella_Click(object sender, EventArgs e)
        {
            // With no readings, cancelling does nothing and no recalculation runs.
            if (Rilievo.Collezione.Count == 0)
                return;

            Rilievo.Collezione.RemoveAt(Rilievo.Collezione.Count-1);

            RicalcolaValori();
        }

        private async Task PulsanteNumero_Click(object sender, EventArgs e)
        {
            // Finds which entry was tapped by the button's position, relying on the matching order
            // of the two lists.
            int indice = this.PulsantiNumeri.IndexOf((ColoredButton)sender);
            MalDellEsca malDellEsca = this.ListaMalDellEsca[indice];

            Collezione collezione = new Collezione();
            collezione.ValoreConteggiato = malDellEsca.Valore;
            collezione.DataOraConteggio = DateTime.Now;
            Rilievo.Collezione.Add(collezione);

            RicalcolaValori();

            // A zero reading is recorded without feedback; any other value also vibrates for 100
            // ms.
            if (malDellEsca.Valore != 0)
                Vibration.Vibrate(100);
        }


        void ViewPosizione_PosizioneRilevata(object sender, Location e)
        {
            // Copies the reported coordinates onto the record; nothing else on this page reads
            // them.
            this.Rilievo.Latitudine = e.Latitude;
            this.Rilievo.Longitudine = e.Longitude;
        }

        #region EventHandler

        async Task BtnFine_Click(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }


        private string ConteggioText
        {
            set
            {
                // Each label pairs a white 14-point caption with its value in green at 18 points.
                this.LblConteggio.FormattedText = new FormattedString().AddSpan(Properties.Testo.conteggio + " ", Colore.Bianco, 14).AddSpan(value, Colore.Verde, 18);
            }
        }

        private string DiffusioneText
        {
            set
            {
                this.LblDiffusione.FormattedText = new FormattedString().AddSpan(Properties.Testo.diffusione_perc_duepunti + " ", Colore.Bianco, 14).AddSpan(value, Colore.Verde, 18);
            }
        }

        private string IntensitaText
        {
            set
            {
                this.LblIntensita.FormattedText = new FormattedString().AddSpan(Properties.Testo.intensita_perc_duepunti + " ", Colore.Bianco, 14).AddSpan(value, Colore.Verde, 18);
            }
        }

        private string DeviazioneStandardText
        {
            set
            {
                this.LblDeviazioneStandard.FormattedText = new FormattedString().AddSpan(Properties.Testo.dev_st + " ", Colore.Bianco, 14).AddSpan(value, Colore.Verde, 18);
            }
        }

        private string OrganoRilevatoText
        {
            set
            {
                this.LblOrganoRilevato.FormattedText = new FormattedString().AddSpan(Properties.Testo.organo_rilevato_duepunti + "\n", Colore.Bianco, 14).AddSpan(value, Colore.Verde, 18);
            }
        }

        private List<string> UltimiRilieviList
        {
            set
            {
                // Readings are joined one per line; an empty list leaves only the caption.
                this.LblUltimiRilievi.FormattedText = new FormattedString().AddSpan(Properties.Testo.ultimi_5_rilievi + "\n", Colore.Bianco, 14).AddSpan(string.Join("\n", value), Colore.Verde, 14);
            }
        }
        #endregion


        private void RicalcolaValori()
        {
            try
            {
                decimal sommaValoriConteggiati = 0;
                decimal devStandard = 0;
                decimal devStandardNumeratore = 0;
                decimal media = 0;

                sommaValoriConteggiati = this.Rilievo.Collezione.Sum(x => x.ValoreConteggiato);
                // The mean stays 0 with no readings, which avoids a division by zero.
                if (this.Rilievo.Collezione.Count > 0)
                    media = sommaValoriConteggiati / this.Rilievo.Collezione.Count;

                // The sample standard deviation divides by the count minus one, so it needs at
                // least two readings and stays 0 otherwise. For readings 0, 20 and 40, the mean is
                // 20 and the squared deviations are 400, 0 and 400, summing to 800; 800 / 2 = 400,
                // whose root is 20.
                if (this.Rilievo.Collezione.Count > 1)
                {
                    foreach (Collezione collezione in this.Rilievo.Collezione)
                    {
                        devStandardNumeratore = devStandardNumeratore + Utils.Pow(collezione.ValoreConteggiato - media, 2);
                    }
                    devStandard = Utils.Sqrt(devStandardNumeratore / (this.Rilievo.Collezione.Count - 1));
                }

                this.Rilievo.NrOrganiControllati = this.Rilievo.Collezione.Count;
                // Diffusion is the percentage of non-zero readings, computed in decimal: 2
                // non-zero out of 3 gives 200 / 3, printed as 66.67 below.
                this.Rilievo.PercDiffusione = this.Rilievo.Collezione.Count > 0 ? (decimal)this.Rilievo.Collezione.Where(x => x.ValoreConteggiato != 0).Count() * 100 / this.Rilievo.Collezione.Count : 0;
                // Intensity is the mean reading itself.
                this.Rilievo.PercIntensita = media;

                var nrOrganiControllatiText = this.Rilievo.NrOrganiControllati.ToString();
                // "0.##" prints at most two decimals and drops trailing zeros, so 20 prints as 20.
                var diffusioneText = this.Rilievo.PercDiffusione.HasValue ? this.Rilievo.PercDiffusione.Value.ToString("0.##") : "-";
                var intensitaText = media.ToString("0.##");
                var deviazioneStandardText = devStandard.ToString("0.##");
                this.ConteggioText = nrOrganiControllatiText;
                this.DiffusioneText = diffusioneText;
                this.IntensitaText = intensitaText;
                this.DeviazioneStandardText = deviazioneStandardText;
                // Only count, diffusion and intensity are passed back; the standard deviation
                // stays on this page.
                PaginaDati.NumOrganiControllatiText = nrOrganiControllatiText;
                PaginaDati.PercDiffusioneText = diffusioneText;
                PaginaDati.PercIntensitaText = intensitaText;

                List<string> ultimiRilievi = new List<string>();
                // Walks back from the newest reading over at most five, numbering each by its
                // 1-based position in the whole collection, so with 7 readings the list shows 7
                // down to 3.
                for (int i = Rilievo.Collezione.Count - 1; i >= 0 && i >= Rilievo.Collezione.Count - 5; i--)
                {
                    // A reading is matched to an entry by its value truncated to int; with no
                    // match, the raw value is shown followed by a percent sign.
                    MalDellEsca malDellEsca = ListaMalDellEsca.Find(x => x.Valore == (int)Rilievo.Collezione[i].ValoreConteggiato);
                    string desc = (i + 1).ToString() + ": " + (malDellEsca != null ? malDellEsca.Descrizione : $"{Rilievo.Collezione[i].ValoreConteggiato}%");
                    ultimiRilievi.Add(desc);
                }
                this.UltimiRilieviList = ultimiRilievi;
            }
            catch (Exception ex)
            {
                // Any failure in the recalculation is reported in a message, and the returned task
                // is not awaited.
                _ = Utils.ShowMessage(Navigation, ex.Message);
            }

        }
    }
}
