/*
 * Shows a searchable list of entities and groups read from the local SQLite database, and raises
 * EnteGruppoSelezionato with the tapped entry. The constructor binds the list to one shared
 * ListaEntiGruppi and fills it, and each change in the search box refills it. Rows are read once
 * into Enti and Gruppi, then filtered in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _jalroVo.Lista;
using Xamarin.Forms;

namespace _jalroVo.Pagina.Monitoraggio
{
	public partial class SelezionaEnte : ContentPage
	{
        /// <summary>
        /// Loaded once by ReloadLista and afterwards only filtered, so database changes made later
        /// do not show up on this page.
        /// </summary>
        List<Ente> Enti;
        List<Gruppo> Gruppi;
        ListaEntiGruppi ListaEnti = new ListaEntiGruppi();

        public SelezionaEnte ()
		{
			InitializeComponent ();


            ToolbarMid.Text = Properties.Testo.seleziona_ente;
            TxtCerca.Placeholder = Properties.Testo.cerca_;



            Lista.ItemsSource = ListaEnti;
            Lista.ItemTapped += Lista_ItemTapped;


            ReloadLista();



            TxtCerca.TextChanged += TxtCerca_TextChanged;
        }

        void TxtCerca_TextChanged(object sender, TextChangedEventArgs e)
        {
            ReloadLista();
        }

        public event EventHandler<ItemEnteGruppo> EnteGruppoSelezionato;
        async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Lista.SelectedItem == null)
                return;

            // A selected item of any other type is passed on to subscribers as null.
            ItemEnteGruppo enteGruppo = Lista.SelectedItem as ItemEnteGruppo;


            EnteGruppoSelezionato?.Invoke(this, enteGruppo);
        }


        void ReloadLista()
        {
            using SQLite.SQLiteConnection conn = App.DBConnect();
            if (Enti == null)
            {
                Enti = conn.Table<Ente>().OrderBy(x => x.RagioneSociale).ToList();
                // Moved to the front after the sort so that it stays first in the list.
                Ente enteInCima = Enti.Find(x => x.Id == (int)Ente.Enum.AZIENDA_TEST);
                if (enteInCima != null)
                {
                    Enti.Remove(enteInCima);
                    Enti.Insert(0, enteInCima);
                }
            }
            if (Gruppi == null)
                Gruppi = conn.Table<Gruppo>().OrderBy(x => x.Descrizione).ToList();


            if (TxtCerca.Text.IsNotEmpty())
            {
                string cerca = TxtCerca.Text.ToLower();

                // Rows with Id -1 always pass, and the rest match on a lowercase substring, e.g.
                // "ros" keeps "Rossi Spa".
                List<Ente> listaEnti = Enti.Where(x => x.Id == -1 || x.RagioneSociale.ToLower().Contains(cerca)).ToList();
                List<Gruppo> listaGruppi = Gruppi.Where(x => x.Id == -1 || x.Descrizione.ToLower().Contains(cerca)).ToList();

                ListaEnti.Reload(listaEnti, listaGruppi);
            }
            else
                ListaEnti.Reload(Enti, Gruppi);
        }
    }
}
