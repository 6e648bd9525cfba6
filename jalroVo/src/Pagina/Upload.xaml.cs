/*
 * Lists the surveys stored in the local database and sends them to the server, either partially or
 * completely. The constructor wires the toolbar, buttons and list events, then
 * LoadRilieviDaCaricare reads every survey with its related rows and fills ListaRilievi, the
 * collection the list displays. The partial upload reloads that collection from the database after
 * each survey it sends, while the complete upload removes each row that succeeded. Both uploads
 * show a progress indicator and turn any failure into one error message. Deleting a row asks for
 * confirmation before removing it from both the database and the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _jalroVo.Lista;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Upload : ContentPage
    {
        /// <summary>
        /// The one collection bound to the list; the load, delete and upload handlers below all
        /// change it.
        /// </summary>
        readonly ListaRilievi ListaRilievi = new ListaRilievi();

        public Upload()
        {
            InitializeComponent();

            ToolbarMid.Text = Properties.Testo.upload.ToUpper();
            BtnUploadParziale.Text = Properties.Testo.upload_parziale;
            BtnUploadCompleto.Text = Properties.Testo.upload_completo;

            ToolbarMid.Click += ToolbarMid_Clicked;

            Lista.ItemsSource = ListaRilievi;
            Lista.ItemTapped += Lista_ItemTapped;
            ListaRilievi.OnDeleteItem += ListaRilievi_OnDeleteItem;
            BtnUploadParziale.Click += BtnUploadParziale_Click;
            BtnUploadCompleto.Click += BtnUploadCompleto_Click;

            LoadRilieviDaCaricare();
        }

        async void ListaRilievi_OnDeleteItem(ItemRilievo item)
        {
            // Only when the user confirms is the survey deleted from the database and then removed
            // from the list; cancelling leaves both unchanged.
            if (await DisplayAlert(Properties.Testo.conferma, Properties.Testo.conferma_eliminazione_rilievo, Properties.Testo.OK, Properties.Testo.annulla))
            {
                using (var conn = App.DBConnect())
                {
                    item.Model.Delete(conn);
                }
                ListaRilievi.Remove(item);
            }
        }

        Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
        {
            // The toolbar button returns to the previous page in the navigation stack.
            return Navigation.PopAsync();
        }

        /// <summary>
        /// Carica dal database i rilievi da inviare al server
        /// </summary>
        void LoadRilieviDaCaricare()
        {
            using (var conn = App.DBConnect())
            {
                // The lookup tables are read once into memory so the loop below searches lists,
                // while collections, documents and vineyards are still queried once per survey.
                List<_jalroVo.Rilievo> rilievi = conn.Table<_jalroVo.Rilievo>().ToList();
                List<TipoRilievo> tipiRilievo = conn.Table<TipoRilievo>().ToList();
                List<CategoriaRilievo> categoriaRilievi = conn.Table<CategoriaRilievo>().ToList();
                List<Ente> enti = conn.Table<Ente>().ToList();

                foreach (_jalroVo.Rilievo rilievo in rilievi)
                {
                    rilievo.Collezione = conn.Table<Collezione>().Where((x) => x.IdRilievo == rilievo.Id).ToList();
                    rilievo.Documenti = conn.Table<Documento>().Where((x) => x.IdRilievo == rilievo.Id).ToList();
                    // The vineyard links are optional, so the lookup runs only when an id is set.
                    if (rilievo.IdVigna != null)
                    {
                        rilievo.Vigna = conn.Find<Vigna>((x) => x.Id == rilievo.IdVigna);
                    }
                    if (rilievo.IdVigneto != null)
                    {
                        rilievo.Vigneto = conn.Find<Vigneto>((x) => x.Id == rilievo.IdVigneto);
                    }
                    // List.Find returns null when no id matches, so the type and entity can stay
                    // null; the null check guards the category lookup.
                    rilievo.TipoRilievo = tipiRilievo.Find((x) => x.Id == rilievo.IdTipoRilievo);
                    if (rilievo.TipoRilievo != null)
                    {
                        rilievo.TipoRilievo.CategoriaRilievo = categoriaRilievi.Find((x) => x.Id == rilievo.TipoRilievo.IdCategoriaRilievo);
                    }
                    rilievo.Ente = enti.Find((x) => x.Id == rilievo.IdEnte);
                }

                // Replaces the list contents with the surveys just loaded.
                ListaRilievi.Reload(rilievi);
            }
        }

        async Task BtnUploadParziale_Click(object sender, EventArgs e)
        {
            try
            {
                CrossHud.Current.Show(Properties.Testo.upload_in_corso);

                // The loop runs over a copy because the collection is reloaded or has rows removed
                // while the loop runs.
                List<ItemRilievo> copiaRiferimentoLista = ListaRilievi.ToList();

                bool errors = false;
                foreach (var riga in copiaRiferimentoLista)
                {
                    // Surveys already marked as partially uploaded are skipped.
                    if (riga.Model.RilievoParzialmenteCaricato == false)
                    {
                        bool ok = await Common.UploadRilievoParziale(riga.Model, 60);
                        if (!ok)
                        {
                            errors = true;
                        }
                        // Reload from the database after each upload so the row shows the survey's
                        // updated state while the loop is still running, and a survey sent whole
                        // (no photos) and deleted leaves the list.
                        LoadRilieviDaCaricare();
                    }
                }

                // A failed survey does not stop the loop; the others are still attempted, and one
                // exception at the end reports the failure. The catch block then shows the error
                // in place of dismissing the indicator.
                if (errors)
                {
                    throw new Exception(Properties.Testo.errore_invio_dati);
                }

                CrossHud.Current.Dismiss();
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message, 3);
            }
        }

        async Task BtnUploadCompleto_Click(object arg1, EventArgs arg2)
        {
            try
            {
                CrossHud.Current.Show(Properties.Testo.upload_in_corso);

                List<ItemRilievo> copiaRiferimentoLista = ListaRilievi.ToList();

                bool errors = false;
                foreach (var riga in copiaRiferimentoLista)
                {
                    // Unlike the partial upload, this sends every survey in the list, whatever its
                    // partial-upload flag.
                    bool ok = await Common.UploadRilievo(riga.Model);
                    if (!ok)
                    {
                        errors = true;
                    }
                    else
                    {
                        // Only successful rows are removed, so failed surveys stay listed for
                        // another attempt.
                        ListaRilievi.Remove(riga);
                    }
                }

                if (errors)
                {
                    throw new Exception(Properties.Testo.errore_invio_dati);
                }

                CrossHud.Current.Dismiss();
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message, 3);
            }
        }

        async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }
    }
}
