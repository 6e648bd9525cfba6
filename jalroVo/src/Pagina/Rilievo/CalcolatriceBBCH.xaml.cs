/*
 * A modal page for counting BBCH stages. It shows one button per stage returned by GetBBCH for the
 * survey's development phase. Each press appends a timestamped entry to the survey's collection.
 * After every add or undo, RicalcolaValori recomputes the count, the most frequent stage and the
 * last five entries. It writes these to the labels and also back into the shared Rilievo and Dati
 * objects. A press is mapped to its stage by index, so buttons must be registered in the same
 * order as ListaBBCH.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Essentials;
using static _jalroVo.Colore;
using static _jalroVo.Extentions;
using static _jalroVo.Common;
using _jalroVo.Custom;
using Location = Xamarin.Essentials.Location;

namespace _jalroVo.Pagina.Rilievo
{
    public partial class CalcolatriceBBCH : Xamarin.Forms.ContentPage
    {
        private _jalroVo.Rilievo Rilievo;
        List<BBCH> ListaBBCH;
        private Dati PaginaDati;
        /// <summary>
        /// Parallel to ListaBBCH: the button at index i stands for the stage at index i.
        /// </summary>
        List<ColoredButton> PulsantiNumeri = new List<ColoredButton>();

        public CalcolatriceBBCH(Dati paginaDati, _jalroVo.Rilievo rilievo)
        {
            InitializeComponent();
            PaginaDati = paginaDati;
            Rilievo = rilievo;
            ToolbarMid.Click += ToolbarMid_Click;

            BtnCancella.Text = Properties.Testo.cancella_ultimo_rilievo;
            BtnFine.Text = Properties.Testo.fine;

            // Placeholders shown until RicalcolaValori fills the labels at the end of the
            // constructor.
            ConteggioText = "-";
            FaseDiSviluppoText = "-";
            ModaValoriText = "-";

            UltimiRilieviList = new List<string>();

            BtnCancella.Click += BtnCancella_Click;
            BtnFine.Click += BtnFine_Click;

            ListaBBCH = GetBBCH(Rilievo.FaseDiSviluppo);

            foreach (var bbch in ListaBBCH)
            {
                var pulsante = GetPulsante(bbch);
                pulsante.Click += PulsanteNumero_Click;

                // Buttons are laid out three per row, each spanning two grid columns, starting at
                // grid row 1. For example, the fifth button (Count 4) gets riga 1 and colonna 1,
                // so it lands in grid column 2, row 2.
                var riga = (PulsantiNumeri.Count / 3);
                var colonna = (PulsantiNumeri.Count % 3);
                GridNumeri.Children.Add(pulsante, colonna * 2, riga + 1);
                Grid.SetColumnSpan(pulsante, 2);
                PulsantiNumeri.Add(pulsante);
            }

            // When the survey has no phase, or the phase has no description, the label shows "-".
            FaseDiSviluppoText = Rilievo.FaseDiSviluppo?.Descrizione ?? "-";
            RicalcolaValori();
        }

        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await Navigation.PopModalAsync();
        }

        private async Task PulsanteNumero_Click(object sender, EventArgs arg2)
        {
            // The clicked button's position is used to pick the stage at the same position in
            // ListaBBCH.
            var index = PulsantiNumeri.IndexOf((ColoredButton)sender);
            var bbch = ListaBBCH[index];
            var conteggio = new Collezione();
            conteggio.ValoreConteggiato = bbch.Id;
            conteggio.DataOraConteggio = DateTime.Now;
            Rilievo.Collezione.Add(conteggio);

            RicalcolaValori();
            // Only presses on stages after the first one in the list make the device vibrate, for
            // 100 ms.
            if (index != 0)
            {
                Vibration.Vibrate(100);
            }
        }

        private ColoredButton GetPulsante(BBCH bbch)
        {
            return new ColoredButton {
                Text = bbch.Descrizione
            };
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // On every size change the number grid is given half of the page height.
            GridNumeri.HeightRequest = height / 2;
        }

        private async Task BtnCancella_Click(object sender, EventArgs e)
        {
            // Does nothing on an empty collection; otherwise it drops the most recently appended
            // entry.
            if (Rilievo.Collezione.Count == 0) { return; }
            Rilievo.Collezione.RemoveAt(Rilievo.Collezione.Count - 1);
            RicalcolaValori();
        }

        /// <summary>
        /// Copies a detected location into the survey's coordinates.
        /// </summary>
        private void ViewPosizione_PosizioneRilevata(object sender, Location e)
        {
            Rilievo.Latitudine = e.Latitude;
            Rilievo.Longitudine = e.Longitude;
        }

        async Task BtnFine_Click(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        string ConteggioText
        { set
            {
                LblConteggio.FormattedText = new FormattedString()
                    .AddSpan(Properties.Testo.conteggio + " ", Bianco, 14)
                    .AddSpan(value, Verde, 18);
            }
        }

        string ModaValoriText
        {
            set
            {
                LblModaValori.FormattedText = new FormattedString()
                    .AddSpan(Properties.Testo.moda_valori + " ", Bianco, 14)
                    .AddSpan(value, Verde, 18);
            }
        }
        string FaseDiSviluppoText
        {
            set
            {
                LblFaseDiSviluppo.FormattedText = new FormattedString()
                    .AddSpan(Properties.Testo.fase_di_sviluppo + ":\n", Bianco, 14)
                    .AddSpan(value, Verde, 18);
            }
        }

        List<string> UltimiRilieviList
        {
            set
            {
                LblUltimiRilievi.FormattedText = new FormattedString()
                    .AddSpan(Properties.Testo.ultimi_5_rilievi + "\n", Bianco, 14)
                    .AddSpan(string.Join("\n", value), Verde, 14);
            }
        }

        private void RicalcolaValori()
        {
            // Groups entries by counted value, orders the groups by size and keeps the key of the
            // largest. OrderByDescending is stable, so on a tie the value whose group formed first
            // wins. For example, values 3,5,5,3 give the mode 3.
            var conteggiList =
                Rilievo.Collezione
                .GroupBy(x => x.ValoreConteggiato).OrderByDescending(x => x.Count()).Take(1).Select(x => x.Key).ToList();

            var moda = (int)conteggiList.FirstOrDefault();

            Rilievo.NrOrganiControllati = Rilievo.Collezione.Count;
            ConteggioText = Rilievo.NrOrganiControllati.ToString();
            // Find returns null when no stage has this Id, and the mode span then gets a null
            // value.
            ModaValoriText = ListaBBCH.Find(x => x.Id == moda)?.Descrizione;

            PaginaDati.BBCHValue = moda;
            PaginaDati.NumOrganiControllatiText = Rilievo.NrOrganiControllati.ToString();

            List<string> ultimiRilievi = new List<string>();
            // Walks backwards from the newest entry and stops after five, labelling each entry by
            // its 1-based position. With 7 entries, i runs from 6 down to 2, giving the lines "7:
            // …" through "3: …".
            for (int i = Rilievo.Collezione.Count - 1; i >= 0 && i >= Rilievo.Collezione.Count - 5; i--)
            {
                var bbch = ListaBBCH.Find(x => x.Id == Rilievo.Collezione[i].ValoreConteggiato);
                var testo = (i + 1) + ": " + bbch?.Descrizione;

                ultimiRilievi.Add(testo);
            }
            UltimiRilieviList = ultimiRilievi;
        }
    }
}
