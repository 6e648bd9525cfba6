/*
 * Shows the details of one sub-vineyard, loaded by its id, and offers four actions: start a
 * survey, edit the record, create or edit its geometry, and open driving directions. The
 * constructor only sets texts and wires handlers. The record is loaded in OnAppearing through
 * RicaricaDati, which fills the SubVigneto field that every button handler reads. Because
 * Xamarin.Forms raises OnAppearing again when a pushed page is popped, the record and the grid are
 * rebuilt after returning from the edit, geometry or survey pages. GetGridDatiVigneto turns the
 * loaded record into label/value rows, which Utils.PopolaGriglia renders into ViewDati.
 */
using _jalroVo;
using _jalroVo.Custom;
using _jalroVo.Pagina.Rilievo;
using _jalroVo.Properties;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IMieiVigneti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatiSubVigneto : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Kept so RicaricaDati can load the record again by id each time the page appears.
        /// </summary>
        int IdSubVigneto;
        /// <summary>
        /// Null until the first OnAppearing. Every handler dereferences it, so it assumes the page
        /// has been shown at least once.
        /// </summary>
        SubVigneto SubVigneto;
        /// <summary>
        /// Does not load any data. Loading waits until OnAppearing, so the texts set here that
        /// depend on the record are provisional.
        /// </summary>
        public DatiSubVigneto(int idSubVigneto)
        {
            InitializeComponent();

            // The middle toolbar element acts as a back button (see ToolbarMid_Click).
            ToolbarMid.Text = Testo.i_miei_subvigneti;

            BtnNuovoRilievo.Text = Testo.vai_al_rilievo;
            BtnModificaSubVigneto.Text = Testo.modifica_subvigneto;
            BtnApriIndicazioniSubVigneto.Text = Testo.apri_indicazioni_per_vigneto;
            // Provisional label: RicaricaDati replaces it with the "create" text when the record
            // has no polygon.
            BtnModificaGeometria.Text = Testo.modifica_geometria;

            IdSubVigneto = idSubVigneto;

            BtnNuovoRilievo.Click += BtnNuovoRilievo_Click;
            BtnModificaSubVigneto.Click += BtnModificaSubVigneto_Click;
            BtnApriIndicazioniSubVigneto.Click += BtnApriIndicazioniSubVigneto_Click;

            // Only the edit button is hidden for guest users. The survey, geometry and directions
            // buttons keep their visibility rules.
            BtnModificaSubVigneto.IsVisible = !App.User.IsGuest;

            BtnModificaGeometria.Click += BtnModificaGeometria_Click;

            ToolbarMid.Click += ToolbarMid_Click;
        }

        /// <summary>
        /// Opens the platform map app with driving directions to the parent vineyard's coordinates,
        /// labelled with the sub-vineyard's name. Any exception is swallowed, so a failure leaves
        /// the page unchanged with no message.
        /// </summary>
        private async Task BtnApriIndicazioniSubVigneto_Click(object arg1, EventArgs arg2)
        {
            try
            {
                // Casting a null nullable coordinate would throw. The catch below absorbs that,
                // although RicaricaDati shows this button only when both coordinates have values.
                Location vigneto = new Location((double)SubVigneto.Vigneto.Latitudine, (double)SubVigneto.Vigneto.Longitudine);
                MapLaunchOptions options = new MapLaunchOptions { Name = SubVigneto.Nome, NavigationMode = NavigationMode.Driving };

                await Xamarin.Essentials.Map.OpenAsync(vigneto, options);
            }
            catch (Exception)
            {

            }
        }

        private async Task BtnModificaGeometria_Click(object arg1, EventArgs arg2)
        {
            // Passes the already loaded instance, so the geometry page works on the same object
            // this page displays.
            var pagina = new GeometriaSubVigneto(SubVigneto);
            await Navigation.PushAsync(pagina);
        }

        private async Task BtnNuovoRilievo_Click(object arg1, EventArgs arg2)
        {
            // Records the current vineyard and sub-vineyard in the app-wide location state before
            // the category page opens. The survey flow reads its context from there, not from this
            // page.
            App.Luogo.SelezionaVigneto(SubVigneto.IdVigneto, SubVigneto.Id);

            var pagina = new SelezionaCategoria();
            await Navigation.PushAsync(pagina);
        }

        /// <summary>
        /// Opens the edit page for the loaded record and its parent vineyard id. Errors raised
        /// while building or pushing the page are shown briefly in an error overlay instead of
        /// propagating.
        /// </summary>
        private async Task BtnModificaSubVigneto_Click(object arg1, EventArgs arg2)
        {
            try
            {
                var pagina = new ModificaSubVigneto(SubVigneto, SubVigneto.IdVigneto);
                await Navigation.PushAsync(pagina);
            }
            catch (Exception modificaEx)
            {
                CrossHud.Current.ShowError(modificaEx.Message, 2);
            }
        }

        /// <summary>
        /// Replaces the field with a freshly loaded record, then derives the button states and
        /// rebuilds the data grid from it. It must run before any handler or GetGridDatiVigneto
        /// uses SubVigneto.
        /// </summary>
        private void RicaricaDati()
        {
            // A new instance on every call, so edits saved by pushed pages are picked up when this
            // page reappears.
            SubVigneto = SubVigneto.CaricaSubVignetoCompleto(IdSubVigneto);

            // A record without a polygon gets the "create geometry" label. The same button and
            // handler serve both cases.
            BtnModificaGeometria.Text = (SubVigneto.Poligono == null? Testo.crea_geometria : Testo.modifica_geometria);

            // Directions need both the parent vineyard's latitude and longitude. If either is
            // missing, the button is hidden.
            BtnApriIndicazioniSubVigneto.IsVisible = SubVigneto.Vigneto.Latitudine.HasValue && SubVigneto.Vigneto.Longitudine.HasValue;

            //dati vigneto
            var vistaGriglia = Utils.GetViewGriglia();
            vistaGriglia.Margin = new Thickness(0);
            vistaGriglia.BackgroundColor = Colore.GrigioScuroScuro;
            Utils.PopolaGriglia(vistaGriglia, this.GetGridDatiVigneto());
            // Replacing Content discards the previous grid, so repeated appearances do not stack
            // views.
            ViewDati.Content = vistaGriglia;
        }

        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            // Leaves this page by popping it off the navigation stack.
            await Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reloads on every appearance, not only the first.
            RicaricaDati();
        }

        /// <summary>
        /// Builds a two-column table in which each row pairs a localized label, followed by a
        /// colon, with its value. Null-conditional lookups yield a null value cell when a related
        /// item is missing. SubVigneto must already be loaded.
        /// </summary>
        public DataGrid GetGridDatiVigneto()
        {
            var grid = new DataGrid();

            grid.Rows = new List<List<DataCell>>();

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.id_subvigneto+":"),
                    new DataCell(SubVigneto.Id.ToString()),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.nome+":"),
                    new DataCell(SubVigneto.Nome),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.denominazione+":"),
                    new DataCell(SubVigneto.Denominazione?.Descrizione),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.azienda+":"),
                    new DataCell(SubVigneto.Vigneto.Vigna.Ente.RagioneSociale),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.vigna+":"),
                    new DataCell(SubVigneto.Vigneto.Vigna?.Nome),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.irrigazione+":"),
                    new DataCell(SubVigneto.Irrigazione?.Descrizione),
                });


            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.giacitura+":"),
                    new DataCell(SubVigneto.Giacitura?.Descrizione),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.forma_allevamento+":"),
                    new DataCell(SubVigneto.FormaAllevamento?.Descrizione),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.portainnesto+":"),
                    new DataCell(SubVigneto.Portainnesto?.Descrizione),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.clone+":"),
                    new DataCell(SubVigneto.Clone?.Descrizione),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.vitigno+":"),
                    new DataCell(SubVigneto.Vitigno?.Nome),
                });


            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.tipo_conduzione+":"),
                    new DataCell(SubVigneto.Conduzione?.Descrizione),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.filari_n+":"),
                    new DataCell(SubVigneto.Filari?.ToString()),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.esposizione+":"),
                    new DataCell(SubVigneto.Esposizione),
                });

            // Altitude is stored in the base unit, metres. ConvertBack turns it into the displayed
            // unit, and AddUM appends that unit to the label.
            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Utils.AddUM(Testo.quota_slm, UnitaDiMisuraBase.METRI) + ":"),
                    new DataCell((Utils.ConvertBack(SubVigneto.QuotaSLM, UnitaDiMisuraBase.METRI))?.ToString()),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.pendenza_perc+":"),
                    new DataCell(SubVigneto.Pendenza?.ToString()),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.note+":"),
                    new DataCell(SubVigneto.Note),
                });


            #region Campi di restituzione


            // Start of the rows for fields filled in by the data returned to the app, after the
            // descriptive fields above.
            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.stato_entita+":"),
                    new DataCell(SubVigneto.StatoEntita.ToString()),
                });


            // A fixed day/month/year 24-hour format, independent of the device culture, for
            // example 05/03/2024 14:07.
            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.data_aggiornamento_stato+":"),
                    new DataCell(SubVigneto.DataUltimoAggiornamento.ToString("dd/MM/yyyy HH:mm")),
                });


            // The centroid coordinates are the sub-vineyard's own, unlike the directions button,
            // which uses the parent vineyard's.
            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.latitudine_centroide+":"),
                    new DataCell(SubVigneto.Latitudine?.ToString()),
                });


            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.longitudine_centroide+":"),
                    new DataCell(SubVigneto.Longitudine?.ToString()),
                });

            // Areas are shown in the user's unit; the "0" format rounds to whole units, for
            // example 1234.6 shows as 1235. A null area gives an empty cell.
            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Utils.AddUM(Testo.superficie_calcolata_gis, UnitaDiMisuraBase.M2) + ":"),
                    new DataCell(Utils.ConvertBack(SubVigneto.SuperficieCalcolataDaGis, UnitaDiMisuraBase.M2)?.ToString("0")),
                });

            // The database-computed area follows the same unit conversion and whole-unit rounding
            // as the GIS area above.
            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Utils.AddUM(Testo.superficie_calcolata_db, UnitaDiMisuraBase.M2) + ":"),
                    new DataCell(Utils.ConvertBack(SubVigneto.SuperficieCalcolataDaDB, UnitaDiMisuraBase.M2)?.ToString("0")),
                });

            // The declared area uses the same conversion and rounding, so the area values can be
            // compared side by side.
            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Utils.AddUM(Testo.superficie_dichiarata, UnitaDiMisuraBase.M2) + ":"),
                    new DataCell(Utils.ConvertBack(SubVigneto.SuperficieDichiarata, UnitaDiMisuraBase.M2)?.ToString("0")),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Utils.AddUM(Testo.superficie_misurata, UnitaDiMisuraBase.M2) + ":"),
                    new DataCell(Utils.ConvertBack(SubVigneto.SuperficieMisurata, UnitaDiMisuraBase.M2)?.ToString("0")),
                });


            // The counted plants value is nullable, so an unknown count shows as an empty cell
            // rather than 0.
            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.numero_piante_contate+":"),
                    new DataCell(SubVigneto.NumeroPianteContate?.ToString()),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.stato_vegetativo+":"),
                    new DataCell(SubVigneto.StatoVegetativo?.Descrizione),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.selezioni_qualita+":"),
                    new DataCell(SubVigneto.SelezioniQualita),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.nome_prova+":"),
                    new DataCell(SubVigneto.NomeProva),
                });


            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.nome_tesi+":"),
                    new DataCell(SubVigneto.NomeTesi),
                });

            grid.Rows.Add(new List<DataCell>
                {
                    new DataCell(Testo.descrizione_suolo+":"),
                    new DataCell(SubVigneto.DescrizioneSuolo),
                });


            #endregion


            // Every cell, labels and values alike, is forced to a white background and black text
            // given as hex strings. This runs last so it covers all rows added above.
            foreach (var riga in grid.Rows)
            {
                foreach (var cella in riga)
                {
                    cella.BgColor = "#FFFFFF";
                    cella.TextColor = "#000000";
                }
            }

            return grid;
        }
    }
}
