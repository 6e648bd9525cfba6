/*
 * Runs a modal tally page: each tap on one of three category buttons appends an entry to the
 * Rilievo's Collezione, and the undo button drops the last one. After every change RicalcolaValori
 * recomputes the missing percentage, the entry count, the per-category totals and the list of the
 * last five entries. It shows these on this page and copies them as text into the Dati object it
 * was given. Changes go straight into Rilievo.Collezione and the Dati fields, with no save step
 * here. Both the toolbar middle button and Fine close the modal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using _jalroVo.Custom;

using zxing = ZXing;
using System.Timers;


using JsonNet = Newtonsoft.Json.JsonConvert;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace _jalroVo.Pagina.Rilievo
{
    public partial class CalcolatriceFallanze : Xamarin.Forms.ContentPage
    {
        private _jalroVo.Rilievo Rilievo;
        private List<ColoredButton> PulsantiNumeri;
        private Dati PaginaDati;

        public CalcolatriceFallanze(Dati paginaDati, _jalroVo.Rilievo rilievo)
        {
            InitializeComponent();

            PaginaDati = paginaDati;

            this.Rilievo = rilievo;

            ToolbarMid.Click += ToolbarMid_Click;

            BtnCancella.Text = Properties.Testo.cancella_ultimo_rilievo;
            BtnFine.Text = Properties.Testo.fine;
            BtnAssente.Text = Properties.Testo.assente;
            BtnPresenteInProduzione.Text = Properties.Testo.presente_in_produzione;
            BtnPresenteInAllevamento.Text = Properties.Testo.presente_in_allevamento;

            // Placeholder values, replaced right away by the RicalcolaValori call at the end of
            // the constructor.
            ConteggioText = "-";
            PercFallanzeText = "-";
            UltimiRilieviList = new List<string>();

            BtnCancella.Click += BtnCancella_Click;
            BtnFine.Click += BtnFine_Click;

            // A button's position in this list becomes the stored ValoreConteggiato: Assente is 0,
            // PresenteInProduzione is 1 and PresenteInAllevamento is 2. Reordering the list
            // changes the codes saved for new entries.
            PulsantiNumeri = new List<ColoredButton>
            {
                BtnAssente,
                BtnPresenteInProduzione,
                BtnPresenteInAllevamento
            };

            foreach (ColoredButton btn in PulsantiNumeri)
            {
                btn.Click += PulsanteNumero_Click;
            }

            RicalcolaValori();
        }

        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await Navigation.PopModalAsync();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Gives the button grid half the page height on every resize.
            GridNumeri.HeightRequest = height / 2;
        }

        private async Task BtnCancella_Click(object sender, EventArgs e)
        {
            // With no entries, undo does nothing, and RemoveAt(-1) is never reached.
            if (this.Rilievo.Collezione.Count == 0)
            {
                return;
            }

            this.Rilievo.Collezione.RemoveAt(this.Rilievo.Collezione.Count - 1);

            RicalcolaValori();
        }

        private async Task PulsanteNumero_Click(object sender, EventArgs e)
        {
            // For example, tapping BtnPresenteInAllevamento gives index 2, which is stored as the
            // entry's value.
            int i = PulsantiNumeri.IndexOf((ColoredButton)sender);

            Collezione collezione = new Collezione();
            collezione.ValoreConteggiato = i;
            collezione.DataOraConteggio = DateTime.Now;

            this.Rilievo.Collezione.Add(collezione);

            RicalcolaValori();

            // Vibrates for values 0 and 2, but not for 1.
            if (i != 1)
            {
                Vibration.Vibrate(100);
            }
        }

        private void ViewPosizione_PosizioneRilevata(object sender, Location e)
        {
            this.Rilievo.Latitudine = e.Latitude;
            this.Rilievo.Longitudine = e.Longitude;
        }

        private async Task BtnFine_Click(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Write-only property: setting it rebuilds the label with a white caption at size 14 and
        /// the value in green at size 18.
        /// </summary>
        private string ConteggioText
        {
            set
            {
                LblConteggio.FormattedText = new FormattedString().AddSpan(Properties.Testo.conteggio + " ", Colore.Bianco, 14)
                                                                    .AddSpan(value, Colore.Verde, 18);
            }
        }

        private string PercFallanzeText
        {
            set
            {
                LblPercFallanze.FormattedText = new FormattedString().AddSpan(Properties.Testo.fallanze_perc + ": ", Colore.Bianco, 14)
                                                                     .AddSpan(value, Colore.Verde, 18);
            }
        }

        private List<string> UltimiRilieviList
        {
            set
            {
                // Each entry goes on its own line under the caption.
                LblUltimiRilievi.FormattedText = new FormattedString().AddSpan(Properties.Testo.ultimi_5_rilievi + "\n", Colore.Bianco, 14)
                                                                      .AddSpan(String.Join("\n", value), Colore.Verde, 14);

            }
        }

        private void RicalcolaValori()
        {
            var perc = Rilievo.PercCollezioneAssente();
            // The "0.##" format keeps at most two decimals, so 33.333 becomes "33.33" and 50
            // becomes "50".
            var percTesto = perc.ToString("0.##");
            PercFallanzeText = percTesto;

            // Keeps NrOrganiControllati equal to the number of recorded entries.
            Rilievo.NrOrganiControllati = Rilievo.Collezione.Count;
            ConteggioText = Rilievo.NrOrganiControllati.ToString();

            PaginaDati.PercFallanzeText = percTesto;
            PaginaDati.NumOrganiControllatiText = Rilievo.NrOrganiControllati.ToString();

            // When a count method returns null, the Dati field is set to null, not to text.
            PaginaDati.NumVitiMancantiText = Rilievo.NumeroVitiMancanti()?.ToString();
            PaginaDati.NumVitiInProduzioneText = Rilievo.NumeroVitiInProduzione()?.ToString();
            PaginaDati.NumVitiInAllevamentoText = Rilievo.NumeroVitiInAllevamento()?.ToString();

            List<string> list = new List<string>();
            // Walks backwards from the newest entry, taking at most five. With 7 entries it visits
            // indices 6 down to 2, labelled "7:" to "3:", newest first.
            for (int i = Rilievo.Collezione.Count - 1; i >= 0 && i >= Rilievo.Collezione.Count - 5; i-- )
            {
                string s = (i + 1) + ": " + Common.GetTestoFallanzeDaValore(Rilievo.Collezione[i].ValoreConteggiato);
                list.Add(s);
            }

            UltimiRilieviList = list;
        }
    }
}
