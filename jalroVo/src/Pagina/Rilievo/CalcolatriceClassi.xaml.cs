/*
 * A counting keypad for a Rilievo: each press records one ClasseFunghi class as a new Collezione
 * entry, and a recalculation updates the survey's summary values. The constructor loads all
 * classes from SQLite and labels one keypad button per class. Presses and the undo button change
 * Rilievo.Collezione, and each change calls RicalcolaValori. That method recomputes count,
 * diffusion, intensity and standard deviation, writes them back to the Rilievo, shows them on this
 * page's labels and mirrors three of them into the Dati page.
 */
using _jalroVo.Custom;
using SQLite;
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Web;
using System.Threading.Tasks;

namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalcolatriceClassi : Xamarin.Forms.ContentPage
    {
        _jalroVo.Rilievo Rilievo;

        /// <summary>
        /// Loaded once in the constructor and used to look up each recorded class by Id.
        /// </summary>
        List<ClasseFunghi> ClassiFunghi;
        /// <summary>
        /// The position of a button in this list is the class Id it records, so Btn0..Btn8 must
        /// stay in this order.
        /// </summary>
        List<ColoredButton> PulsantiNumeri;

        Dati PaginaDati;

        public CalcolatriceClassi(Dati paginaDati, _jalroVo.Rilievo rilievo)
        {
            InitializeComponent();

            PaginaDati = paginaDati;
            Rilievo = rilievo;

            ToolbarMid.Click += ToolbarMid_Click;

            BtnCancella.Text = Properties.Testo.cancella_ultimo_rilievo;
            BtnFine.Text = Properties.Testo.fine;

            ConteggioText = "-";
            OrganoRilevatoText = "-";
            IntensitaText = "-";
            DiffusioneText = "-";
            DeviazioneStandardText = "-";
            UltimiRilieviList = new List<string>();

            BtnCancella.Click += BtnCancella_Click;
            BtnFine.Click += BtnFine_Click;

            // Nine buttons are listed here, so each ClasseFunghi row must have an Id from 0 to 8,
            // or the indexing below throws.
            PulsantiNumeri = new List<ColoredButton>
            {
                Btn0,
                Btn1,
                Btn2,
                Btn3,
                Btn4,
                Btn5,
                Btn6,
                Btn7,
                Btn8,
            };
            using (SQLiteConnection conn = App.DBConnect())
            {
                ClassiFunghi = conn.Table<ClasseFunghi>().ToList();
            }
            foreach (ClasseFunghi classe in ClassiFunghi)
            {
                ColoredButton pulsante = PulsantiNumeri[classe.Id];
                if (classe.Id == 0)
                {
                    pulsante.FormattedText = new FormattedString().AddSpan("0", Colore.GrigioScuro, 18);
                }
                else
                {
                    // A class whose MinValue equals MaxValue shows a single percentage under its
                    // number; otherwise it shows a range such as "(5-25%)".
                    if (classe.MinValue == classe.MaxValue)
                    {
                        pulsante.FormattedText = new FormattedString().AddSpan(classe.Id.ToString(), Colore.GrigioScuro, 18)
                            .AddSpan("\n(" + classe.MinValue.ToString() + "%)", Colore.GrigioScuro, 14);
                    }
                    else
                    {
                        pulsante.FormattedText = new FormattedString().AddSpan(classe.Id.ToString(), Colore.GrigioScuro, 18)
                            .AddSpan("\n(" + classe.MinValue.ToString() + "-" + classe.MaxValue.ToString() + "%)", Colore.GrigioScuro, 14);
                    }
                }
                pulsante.Click += PulsanteNumero_Click;
            }
            // Runs after the buttons are set up, so a Rilievo that already has counts shows its
            // totals as soon as the page opens.
            OrganoRilevatoText = rilievo.Organo?.Descrizione ?? "-";
            RicalcolaValori();
        }



        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await Navigation.PopModalAsync();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The keypad grid always takes half of the page height, and it is resized on every
            // layout pass.
            GridNumeri.HeightRequest = height / 2;
        }

        private async Task BtnCancella_Click(object sender, EventArgs e)
        {
            // Undo does nothing on an empty list; otherwise it drops the most recently added count
            // and refreshes the totals.
            if (Rilievo.Collezione.Count == 0)
                return;
            Rilievo.Collezione.RemoveAt(Rilievo.Collezione.Count - 1);
            RicalcolaValori();
        }

        private async Task PulsanteNumero_Click(object sender, EventArgs e)
        {
            // The class is found by the sender's position in PulsantiNumeri, not by the button's
            // text.
            int classeConteggiata = PulsantiNumeri.IndexOf((ColoredButton)sender);
            Collezione collezione = new Collezione();
            collezione.ValoreConteggiato = classeConteggiata;
            collezione.DataOraConteggio = DateTime.Now;
            Rilievo.Collezione.Add(collezione);
            RicalcolaValori();
            // Only non-zero classes vibrate, so a class-0 press gives no vibration.
            if (classeConteggiata != 0)
            {
                Vibration.Vibrate(100);
            }
        }

        private void ViewPosizione_PosizioneRilevata(object sender, Xamarin.Essentials.Location e)
        {
            Rilievo.Latitudine = e.Latitude;
            Rilievo.Longitudine = e.Longitude;
        }

        private async Task BtnFine_Click(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// These write-only properties rebuild each label with a white caption and a green value.
        /// </summary>
        string ConteggioText
        {
            set => LblConteggio.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.conteggio + " ", Colore.Bianco)
                        .AddSpan(value, Colore.Verde, 18);
        }

        string DiffusioneText
        {
            set => LblDiffusione.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.diffusione_perc_duepunti + " ", Colore.Bianco)
                        .AddSpan(value, Colore.Verde, 18);
        }

        string IntensitaText
        {
            set => LblIntensita.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.intensita_perc_duepunti + " ", Colore.Bianco)
                        .AddSpan(value, Colore.Verde, 18);
        }

        string DeviazioneStandardText
        {
            set => LblDeviazioneStandard.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.dev_st + " ", Colore.Bianco)
                        .AddSpan(value, Colore.Verde, 18);
        }
        string OrganoRilevatoText
        {
            set => LblOrganoRilevato.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.organo_rilevato_duepunti + "\n", Colore.Bianco)
                        .AddSpan(value, Colore.Verde, 18);
        }

        /// <summary>
        /// The list is joined with line breaks, so an empty list shows only the caption.
        /// </summary>
        List<string> UltimiRilieviList
        {
            set => LblUltimiRilievi.FormattedText = new FormattedString()
                        .AddSpan(Properties.Testo.ultimi_5_rilievi + "\n", Colore.Bianco)
                        .AddSpan(string.Join("\n", value), Colore.Verde, 14);

        }

        /// <summary>
        /// Recomputes every statistic from the whole Collezione on each call, and does not update
        /// totals step by step. Any exception, such as a recorded value with no matching class, is
        /// caught and shown as a message, and the labels then keep their previous text.
        /// </summary>
        void RicalcolaValori()
        {
            try
            {
                decimal somma = 0;
                decimal deviazione = 0;
                decimal deviazioneStandard = 0;
                decimal media = 0;
                foreach (Collezione conteggio in Rilievo.Collezione)
                {
                    ClasseFunghi classeFungo = ClassiFunghi.Find(x => x.Id == (int)conteggio.ValoreConteggiato);
                    if (classeFungo == null)
                    {
                        throw new Exception("Classe fungo non trovata: " + conteggio.ValoreConteggiato);
                    }
                    // Intensity sums the class Value, not the button number.
                    somma += classeFungo.Value;
                }
                if (Rilievo.Collezione.Count > 0)
                {
                    media = somma / Rilievo.Collezione.Count;
                }
                // The sample standard deviation divides by n-1, so it needs at least two counts
                // and stays 0 otherwise. For example, Values 0, 10 and 20 give a mean of 10 and
                // squared deviations of 100+0+100=200. Then 200/2=100, and the square root gives
                // 10.
                if (Rilievo.Collezione.Count > 1)
                {
                    foreach (Collezione conteggio in Rilievo.Collezione)
                    {
                        ClasseFunghi classeFungo = ClassiFunghi.Find(x => x.Id == (int)conteggio.ValoreConteggiato);
                        deviazione = deviazione + Utils.Pow((classeFungo.Value - media), 2);

                    }
                    deviazioneStandard = Utils.Sqrt(deviazione / (Rilievo.Collezione.Count - 1));
                }
                Rilievo.NrOrganiControllati = Rilievo.Collezione.Count;
                // Diffusion is the percentage of counts whose class is non-zero. For example, with
                // 3 non-zero out of 4 counts, 3*1000/10=300, and 300/4 gives 75. An empty list
                // gives 0.
                Rilievo.PercDiffusione = Rilievo.Collezione.Count > 0 ? ((((decimal)(from x in Rilievo.Collezione where x.ValoreConteggiato != 0 select x).Count() * 1000 / 10) / Rilievo.Collezione.Count)) : 0;
                Rilievo.PercIntensita = media;

                string numOrganiControllatiText = Rilievo.NrOrganiControllati.ToString();
                // Values are formatted with up to two decimals and no trailing zeros, so 75 shows
                // as "75" and 33.333 shows as "33.33".
                string percDiffusioneText = Rilievo.PercDiffusione != null ? ((double)Rilievo.PercDiffusione).ToString("0.##") : "-";
                string percIntensitaText = media.ToString("0.##");
                string devStandText = deviazioneStandard.ToString("0.##");

                ConteggioText = numOrganiControllatiText;
                DiffusioneText = percDiffusioneText;
                IntensitaText = percIntensitaText;
                DeviazioneStandardText = devStandText;

                // The caller's Dati page gets the count, diffusion and intensity text, but not the
                // standard deviation.
                PaginaDati.NumOrganiControllatiText = numOrganiControllatiText;
                PaginaDati.PercDiffusioneText = percDiffusioneText;
                PaginaDati.PercIntensitaText = percIntensitaText;

                List<string> ultimiRilieviList = new List<string>();
                // This walks backward from the newest count through at most five entries. Each
                // line carries its one-based position in the full list, so with 7 counts it shows
                // 7, 6, 5, 4 and 3.
                for (int i = Rilievo.Collezione.Count - 1; i >= 0 && i >= Rilievo.Collezione.Count - 5; i--)
                {
                    ClasseFunghi classe = ClassiFunghi.Find(x => x.Id == (int)Rilievo.Collezione[i].ValoreConteggiato);
                    // This line always shows a "min-max" range, even for classes whose button
                    // shows a single value.
                    string rilievoText = (i + 1) + ": " + Rilievo.Collezione[i].ValoreConteggiato + " (" + classe.MinValue + "-" + classe.MaxValue + "%)";
                    ultimiRilieviList.Add(rilievoText);
                }
                UltimiRilieviList = ultimiRilieviList;
            }
            catch (Exception e)
            {
                Utils.ShowMessage(Navigation, e.Message);
            }
        }
    }
}
