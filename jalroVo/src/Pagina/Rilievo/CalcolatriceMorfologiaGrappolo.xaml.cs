/*
 * A modal page that tallies cluster-morphology observations into the Rilievo it receives. The
 * constructor loads every MorfologiaGrappolo row from the database and adds one button per row to
 * a three-column grid. Buttons are kept in the same order as the loaded list, so a button's index
 * picks its row. Each tap appends a timestamped Collezione record, and the delete button removes
 * the newest one. Both then call RicalcolaValori, which refreshes the on-screen count, mode and
 * last five entries and writes the count and mode to the Dati page.
 */
using _jalroVo.Custom;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalcolatriceMorfologiaGrappolo : Xamarin.Forms.ContentPage
    {



        _jalroVo.Rilievo Rilievo;
        /// <summary>
        /// Must stay index-aligned with PulsantiNumeri: PulsanteNumero_Click uses a button's
        /// position in that list to index this one.
        /// </summary>
        List<MorfologiaGrappolo> ListaMorfologiaGrappolo;
        readonly Dati PaginaDati;



        readonly List<ColoredButton> PulsantiNumeri = new List<ColoredButton>();







        public CalcolatriceMorfologiaGrappolo(Dati paginaDati, _jalroVo.Rilievo rilievo)
        {
            InitializeComponent();
            PaginaDati = paginaDati;
            Rilievo = rilievo;

            ToolbarMid.Click += ToolbarMid_Click;
            BtnFine.Text = Properties.Testo.fine;
            BtnCancella.Text = Properties.Testo.cancella_ultimo_rilievo;
            ConteggioText = "-";
            ModaValoriText = "-";
            UltimiRilieviList = new List<string>();


            BtnCancella.Click += BtnCancella_Click;
            BtnFine.Click += BtnFine_Click;

            using (var conn = App.DBConnect())
                ListaMorfologiaGrappolo = conn.Table<MorfologiaGrappolo>().ToList();
            foreach (var morfologiaGrappolo in ListaMorfologiaGrappolo)
            {
                var pulsante = GetPulsante(morfologiaGrappolo);
                pulsante.Click += PulsanteNumero_Click;
                // Example: the fifth button (Count 4) goes to row 4/3=1, so grid row 3, and to
                // column 4%3=1, so grid column 2, spanning columns 2 and 3.
                var riga = PulsantiNumeri.Count / 3;//troviamo la riga dal numero di morfologie già aggiunte
                var colonna = PulsantiNumeri.Count % 3;
                GridNumeri.Children.Add(pulsante, colonna * 2, riga + 2);//dobbiamo passare da column da 0, 1, 2 ad avere 0, 2, 4
                Grid.SetColumnSpan(pulsante, 2);
                PulsantiNumeri.Add(pulsante);
            }
            // Run once here so records already in Rilievo.Collezione show before any tap.
            RicalcolaValori();

        }
        private async Task ToolbarMid_Click(object arg1, EventArgs arg2) => await Navigation.PopModalAsync();

        ColoredButton GetPulsante(MorfologiaGrappolo morfologiaGrappolo) => new ColoredButton { Text = morfologiaGrappolo.Descrizione };



        protected override void OnSizeAllocated(double width, double height)
        {//appena è stata caricata e dimensionata
            base.OnSizeAllocated(width, height);
            GridNumeri.HeightRequest = height / 2;//piazziamo la griglia con metà altezza
        }




        /// <summary>
        /// Write-only properties: each setter rebuilds its label with a white caption followed by
        /// the value in green at size 18.
        /// </summary>
        string ConteggioText { set { LblConteggio.FormattedText = new FormattedString().AddSpan(Properties.Testo.conteggio + " ", Colore.Bianco).AddSpan(value, Colore.Verde, 18d); } }
        string ModaValoriText { set { LblModaValori.FormattedText = new FormattedString().AddSpan(Properties.Testo.moda_valori + " ", Colore.Bianco).AddSpan(value, Colore.Verde, 18d); } }
        List<string> UltimiRilieviList { set { LblUltimiRilievi.FormattedText = new FormattedString().AddSpan(Properties.Testo.ultimi_5_rilievi + "\n", Colore.Bianco).AddSpan(String.Join("\n", value), Colore.Verde); } }



        void RicalcolaValori()
        {
            // Groups records by value and sorts the groups by size, largest first;
            // OrderByDescending is stable, so a tie goes to the value seen first. Example: values
            // 3,5,3 give groups 3(2) and 5(1), so primaModa is 3.
            var mode = Rilievo.Collezione
                .GroupBy(x => x.ValoreConteggiato)
                .OrderByDescending(x => x.Count())
                .Select(x => x.Key)
                .Take(2)
                .ToList();
            //mode contiene la moda insieme al valore successivo (2 valori in totale)
            var primaModa = (int)mode.FirstOrDefault();
            Rilievo.NrOrganiControllati = Rilievo.Collezione.Count;
            ConteggioText = Rilievo.NrOrganiControllati.ToString();
            // If no row has the mode's Id, Find returns null and the label gets a null value.
            ModaValoriText = ListaMorfologiaGrappolo.Find(x => x.Id == primaModa)?.Descrizione;
            PaginaDati.NumOrganiControllatiText = Rilievo.NrOrganiControllati.ToString();
            // A mode of 0 is passed on as null rather than as a value.
            PaginaDati.MorfologiaGrappoloValue = primaModa == 0 ? (int?)null : primaModa;
            var ultimi5RilieviList = new List<string>();
            // Walks back from the newest record and stops after five or at index 0; labels are
            // 1-based. Example: with 7 records, i runs 6 down to 2, labelled "7:" to "3:".
            for (int i = Rilievo.Collezione.Count - 1; i >= 0 && i >= Rilievo.Collezione.Count - 5; i--)//poi mettiamo le ultime 5 misurazioni
            {
                var risultato = ListaMorfologiaGrappolo.Find(x => x.Id == Rilievo.Collezione[i].ValoreConteggiato);
                var aggiungoRecord = (i + 1) + ": " + risultato?.Descrizione;
                ultimi5RilieviList.Add(aggiungoRecord);
            }
            UltimiRilieviList = ultimi5RilieviList;
        }


        async Task BtnCancella_Click(object sender, EventArgs e)
        {
            // Without this guard, RemoveAt(-1) would throw on an empty collection.
            if (Rilievo.Collezione.Count == 0) return;
            Rilievo.Collezione.RemoveAt(Rilievo.Collezione.Count - 1);
            RicalcolaValori();
        }
        async Task PulsanteNumero_Click(object sender, EventArgs e)
        {


            // Assumes sender is one of the buttons built in the constructor; IndexOf gives its row
            // in ListaMorfologiaGrappolo.
            var index = PulsantiNumeri.IndexOf((ColoredButton)sender);
            var selezionato = ListaMorfologiaGrappolo[index];
            var record = new Collezione();
            record.ValoreConteggiato = selezionato.Id;
            record.DataOraConteggio = DateTime.Now;
            Rilievo.Collezione.Add(record);
            RicalcolaValori();
            // Only the first button skips the vibration.
            if (index != 0) Xamarin.Essentials.Vibration.Vibrate(100);//se non e' il valore azzerato allora vibro
        }
        void ViewPosizione_PosizioneRilevata(object sender, Xamarin.Essentials.Location e)
        {
            // Stores the reported position on the Rilievo itself.
            Rilievo.Latitudine = e.Latitude;
            Rilievo.Longitudine = e.Longitude;
        }

        async Task BtnFine_Click(object sender, EventArgs e)
        {
            // Closes the page; records already added stay in Rilievo.Collezione, which was changed
            // in place.
            await Navigation.PopModalAsync();
        }
    }
}
