/*
 * Editing page for one sub-vineyard record, used both to create a new one under a parent vineyard
 * and to change an existing one. The constructor loads eight lookup lists from the local database,
 * binds them to the dropdowns, sets the localized titles and calls CaricaDati to copy the record
 * into the controls; only after that are the save, back and grape-variety handlers attached.
 * CaricaDati either shows the record passed in or builds a new one seeded from the parent
 * vineyard, and only in that second case is the GPS control shown. Saving validates the input,
 * copies the controls back into the record, rejects a duplicate name within the same parent, posts
 * the record to the web API and stores the server's copy locally before closing the page.
 */
using _jalroVo.Custom;
using _jalroVo.Lista;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IMieiVigneti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModificaSubVigneto : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Null when the page opens to create a new record; CaricaDati then replaces it with a
        /// fresh instance, so after the constructor it is never null. An existing record is the
        /// caller's own instance and is changed in place when saving.
        /// </summary>
        private SubVigneto SubVigneto = null;
        private int IdVigneto;

        /// <summary>
        /// Each list is loaded once in the constructor and bound as the ItemsSource of one
        /// dropdown; only ListaCloni is reloaded later, by FiltraListaCloni.
        /// </summary>
        private Righe<Giacitura> ListaGiaciture = new Righe<Giacitura>();
        private Righe<FormaAllevamento> ListaFormeAllevamento = new Righe<FormaAllevamento>();
        private Righe<Portainnesto> ListaPortainnesti = new Righe<Portainnesto>();
        private Righe<Clone> ListaCloni = new Righe<Clone>();
        /// <summary>
        /// Holds Clone rows like ListaCloni but is a separate list, so the grape-variety filter
        /// applied to ListaCloni leaves this dropdown showing every clone.
        /// </summary>
        private Righe<Clone> ListaPortainnestiClone = new Righe<Clone>();
        private Righe<Vitigno> ListaVitigni = new Righe<Vitigno>();
        private Righe<Conduzione> ListaConduzioni = new Righe<Conduzione>();
        private Righe<StatoVegetativo> ListaStatiVegetativi = new Righe<StatoVegetativo>();

        public ModificaSubVigneto(SubVigneto subvigneto, int idVigneto)
        {
            InitializeComponent();

            this.SubVigneto = subvigneto;
            this.IdVigneto = idVigneto;
            this.ToolbarMid.Text = Properties.Testo.i_miei_subvigneti;

            // One connection serves all eight lookup loads and is disposed before the controls are
            // bound.
            using (var db = App.DBConnect())
            {
                this.ListaVitigni.Reload(db.Table<Vitigno>().ToList());
                this.ListaConduzioni.Reload(db.Table<Conduzione>().ToList());
                this.ListaGiaciture.Reload(db.Table<Giacitura>().ToList());
                this.ListaFormeAllevamento.Reload(db.Table<FormaAllevamento>().ToList());
                this.ListaPortainnesti.Reload(db.Table<Portainnesto>().ToList());
                this.ListaCloni.Reload(db.Table<Clone>().ToList());
                this.ListaPortainnestiClone.Reload(db.Table<Clone>().ToList());
                this.ListaStatiVegetativi.Reload(db.Table<StatoVegetativo>().ToList());
            }

            DdlGiacitura.ItemsSource = this.ListaGiaciture;
            DdlFormaAllevamento.ItemsSource = this.ListaFormeAllevamento;
            DdlPortainnesto.ItemsSource = this.ListaPortainnesti;
            DdlClone.ItemsSource = this.ListaCloni;
            DdlPortainnestoClone.ItemsSource = this.ListaPortainnestiClone;
            DdlVitigno.ItemsSource = this.ListaVitigni;
            DdlConduzione.ItemsSource = this.ListaConduzioni;
            DdlStatoVegetativo.ItemsSource = this.ListaStatiVegetativi;

            TxtNome.Title = Properties.Testo.nome_subvigneto;
            DdlGiacitura.Title = Properties.Testo.giacitura;
            DdlFormaAllevamento.Title = Properties.Testo.forma_allevamento;
            DdlPortainnesto.Title = Properties.Testo.portainnesto;
            DdlPortainnestoClone.Title = Properties.Testo.portainnesto_clone;
            DdlVitigno.Title = Properties.Testo.vitigno;
            DdlClone.Title = Properties.Testo.clone;
            DdlConduzione.Title = Properties.Testo.tipo_conduzione;
            TxtFilari.Title = Properties.Testo.filari_n;
            TxtOrientamento.Title = Properties.Testo.filari_orientamento_gradi_nord;
            TxtEsposizione.Title = Properties.Testo.esposizione;
            // Altitude and surface titles get a unit suffix from Utils.AddUM, matching the unit
            // conversions that CaricaDati and BtnSalva_Click apply to those same values.
            TxtQuotaSLM.Title = Utils.AddUM(Properties.Testo.quota_slm, UnitaDiMisuraBase.METRI);
            TxtPendenza.Title = Properties.Testo.pendenza_perc;
            TxtSuperficieCalcolataDaGis.Title = Utils.AddUM(Properties.Testo.superficie_calcolata_gis, UnitaDiMisuraBase.M2);
            TxtSuperficieDichiarata.Title = Utils.AddUM(Properties.Testo.superficie_dichiarata, UnitaDiMisuraBase.M2);
            TxtSuperficieMisurata.Title = Utils.AddUM(Properties.Testo.superficie_misurata, UnitaDiMisuraBase.M2);
            TxtNumeroPianteContate.Title = Properties.Testo.numero_piante_contate;
            DdlStatoVegetativo.Title = Properties.Testo.stato_vegetativo;
            TxtSelezioniQualita.Title = Properties.Testo.selezioni_qualita;
            TxtNomeProva.Title = Properties.Testo.nome_prova;
            TxtNomeTesi.Title = Properties.Testo.nome_tesi;
            TxtDescrizioneSuolo.Title = Properties.Testo.descrizione_suolo;
            TxtNote.Title = Properties.Testo.note;
            BtnSalva.Text = Properties.Testo.salva;

            // CaricaDati runs before the handlers below are attached, so its SelectedItem
            // assignments do not raise DdlVitigno's change event; that is why CaricaDati calls
            // FiltraListaCloni itself.
            this.CaricaDati();

            ToolbarMid.Click += ToolbarMid_Click;
            BtnSalva.Click += BtnSalva_Click;

            DdlVitigno.SelelectedItemChanged += DdlVitigno_SelelectedItemChanged;
        }

        /// <summary>
        /// Changing the grape variety narrows the clone dropdown to that variety's clones.
        /// </summary>
        private async Task DdlVitigno_SelelectedItemChanged(object arg1, RigaSelezionataEventArgs arg2)
        {
            FiltraListaCloni();
        }

        /// <summary>
        /// Reloads ListaCloni in place, the list DdlClone is bound to. With a variety selected it
        /// keeps only clones whose IdVitigno equals that variety's Id, so variety 3 shows just the
        /// clones with IdVitigno 3. With no selection it shows the whole clone table.
        /// </summary>
        private void FiltraListaCloni()
        {
            var vitigno = (DdlVitigno.SelectedItem as Riga<Vitigno>)?.Model;
            using (var db = App.DBConnect())
            {
                if (vitigno != null)
                {
                    this.ListaCloni.Reload(db.Table<Clone>().Where(x => x.IdVitigno == vitigno.Id).ToList());
                }
                else
                {
                    this.ListaCloni.Reload(db.Table<Clone>().ToList());
                }
            }
        }

        private void CaricaDati()
        {
            // No record given: a new one is built and seeded from the parent vineyard found by
            // IdVigneto, so the user starts from the parent's values. The GPS control is made
            // visible only on this path, which means a position is captured only for new records.
            if (this.SubVigneto == null)
            {
                Vigneto vigneto;
                using (var db = App.DBConnect())
                {
                    vigneto = db.Find<Vigneto>(this.IdVigneto);
                }
                this.PosizioneGPS.IsVisible = true;

                this.SubVigneto = new SubVigneto();
                this.SubVigneto.IdVigneto = this.IdVigneto;

                this.SubVigneto.IdVitigno = vigneto.IdVitigno;
                this.SubVigneto.IdConduzione = vigneto.IdConduzione;
                this.SubVigneto.IdGiacitura = vigneto.IdGiacitura;
                this.SubVigneto.IdFormaAllevamento = vigneto.IdFormaAllevamento;
                this.SubVigneto.IdPortainnesto = vigneto.IdPortainnesto;
                this.SubVigneto.IdClone = vigneto.IdClone;
                this.SubVigneto.Filari = vigneto.Filari;
                this.SubVigneto.Esposizione = vigneto.Esposizione;
                this.SubVigneto.QuotaSLM = vigneto.QuotaSLM;
                this.SubVigneto.Pendenza = vigneto.Pendenza;
                this.SubVigneto.Note = vigneto.Note;
                this.SubVigneto.StatoEntita = vigneto.StatoEntita;
                this.SubVigneto.Orientamento = vigneto.Orientamento;
                this.SubVigneto.NumeroPianteContate = vigneto.NumeroPianteContate;
            }
            else
            {
                this.PosizioneGPS.IsVisible = false;
            }

            this.TxtNome.Text = this.SubVigneto.Nome;
            // Each dropdown is preselected by matching the record's Id against the loaded rows; a
            // null Id, or an Id not in the list, leaves the dropdown empty. The clone is matched
            // against the full clone list, before FiltraListaCloni narrows that list to the
            // selected variety.
            this.DdlGiacitura.SelectedItem = this.SubVigneto.IdGiacitura.HasValue ? this.ListaGiaciture.FirstOrDefault(x => x.Model.Id == this.SubVigneto.IdGiacitura) : null;
            this.DdlFormaAllevamento.SelectedItem = this.SubVigneto.IdFormaAllevamento.HasValue ? this.ListaFormeAllevamento.FirstOrDefault(x => x.Model.Id == this.SubVigneto.IdFormaAllevamento) : null;
            this.DdlPortainnesto.SelectedItem = this.SubVigneto.IdPortainnesto != null ? this.ListaPortainnesti.FirstOrDefault(x => x.Model.Id == this.SubVigneto.IdPortainnesto) : null;
            this.DdlClone.SelectedItem = this.SubVigneto.IdClone != null ? this.ListaCloni.FirstOrDefault(x => x.Model.Id == this.SubVigneto.IdClone) : null;
            this.DdlPortainnestoClone.SelectedItem = this.SubVigneto.IdPortainnestoClone != null ? this.ListaPortainnestiClone.FirstOrDefault(x => x.Model.Id == this.SubVigneto.IdPortainnestoClone) : null;
            this.DdlVitigno.SelectedItem = this.SubVigneto.IdVitigno.HasValue ? this.ListaVitigni.FirstOrDefault(x => x.Model.Id == this.SubVigneto.IdVitigno) : null;
            this.DdlConduzione.SelectedItem = this.SubVigneto.IdConduzione.HasValue ? this.ListaConduzioni.FirstOrDefault(x => x.Model.Id == this.SubVigneto.IdConduzione) : null;
            this.DdlStatoVegetativo.SelectedItem = this.SubVigneto.IdStatoVegetativo.HasValue ? this.ListaStatiVegetativi.FirstOrDefault(x => x.Model.Id == this.SubVigneto.IdStatoVegetativo) : null;
            this.FiltraListaCloni();

            this.TxtFilari.Text = this.SubVigneto.Filari?.ToString();
            this.TxtEsposizione.Text = this.SubVigneto.Esposizione;
            // Altitude and surfaces are passed through Utils.ConvertBack from the base unit named
            // by UnitaDiMisuraBase before display; BtnSalva_Click applies Utils.Convert with the
            // same unit when reading them back.
            this.TxtQuotaSLM.Text = Utils.ConvertBack(this.SubVigneto.QuotaSLM, UnitaDiMisuraBase.METRI)?.ToString();
            this.TxtPendenza.Text = this.SubVigneto.Pendenza?.ToString();
            this.TxtNote.Text = this.SubVigneto.Note;
            // The GIS-computed surface is only displayed here; BtnSalva_Click does not copy it
            // back into the record.
            this.TxtSuperficieCalcolataDaGis.Text = Utils.ConvertBack(this.SubVigneto.SuperficieCalcolataDaGis, UnitaDiMisuraBase.M2)?.ToString();
            this.TxtSuperficieDichiarata.Text = Utils.ConvertBack(this.SubVigneto.SuperficieDichiarata, UnitaDiMisuraBase.M2)?.ToString();
            this.TxtSuperficieMisurata.Text = Utils.ConvertBack(this.SubVigneto.SuperficieMisurata, UnitaDiMisuraBase.M2)?.ToString();
            this.TxtNumeroPianteContate.Text = this.SubVigneto.NumeroPianteContate?.ToString();
            this.TxtSelezioniQualita.Text = this.SubVigneto.SelezioniQualita;
            this.TxtOrientamento.Text = this.SubVigneto.Orientamento?.ToString();
            this.TxtNomeProva.Text = this.SubVigneto.NomeProva;
            this.TxtNomeTesi.Text = this.SubVigneto.NomeTesi;
            this.TxtDescrizioneSuolo.Text = this.SubVigneto.DescrizioneSuolo;
        }

        private async Task BtnSalva_Click(object arg1, EventArgs arg2)
        {
            try
            {
                // These five checks run inside the try, so any exception they raise is shown
                // through Utils.ShowMessage and the save stops before any field of the record is
                // touched.
                this.TxtPendenza.Validate();
                this.TxtQuotaSLM.Validate();
                this.DdlConduzione.Validate();
                this.DdlVitigno.Validate();
                this.TxtOrientamento.Validate();

                var gps = this.PosizioneGPS.Posizione;
                
                // Applies only to a new record (GPS control visible) that has no position yet.
                // DisplayAlert returns false when the user picks annulla: a new position request
                // starts and the page stays open. Picking OK goes on and saves without
                // coordinates.
                if (this.PosizioneGPS.IsVisible && gps == null)
                {
                    if (!await this.DisplayAlert(Properties.Testo.attenzione, Properties.Testo.rilievo_senza_GPS, "OK", Properties.Testo.annulla))
                    {
                        this.PosizioneGPS.OttieniPosizione();
                        return;
                    }
                }

                // From here the record is overwritten field by field from the controls, with
                // altitude and the declared and measured surfaces converted back to the base unit;
                // this happens before the duplicate-name check and the server call.
                this.SubVigneto.Nome = this.TxtNome.ToText();
                this.SubVigneto.IdGiacitura = (this.DdlGiacitura.SelectedItem as Riga<Giacitura>)?.Model?.Id;
                this.SubVigneto.IdFormaAllevamento = (this.DdlFormaAllevamento.SelectedItem as Riga<FormaAllevamento>)?.Model?.Id;
                this.SubVigneto.IdPortainnesto = (this.DdlPortainnesto.SelectedItem as Riga<Portainnesto>)?.Model?.Id;
                this.SubVigneto.IdClone = (this.DdlClone.SelectedItem as Riga<Clone>)?.Model?.Id;
                this.SubVigneto.IdPortainnestoClone = (this.DdlPortainnestoClone.SelectedItem as Riga<Clone>)?.Model?.Id;
                this.SubVigneto.IdVitigno = (this.DdlVitigno.SelectedItem as Riga<Vitigno>).Model.Id;
                this.SubVigneto.IdConduzione = (this.DdlConduzione.SelectedItem as Riga<Conduzione>)?.Model?.Id;
                this.SubVigneto.Filari = this.TxtFilari.ToInt();
                this.SubVigneto.Esposizione = this.TxtEsposizione.ToText();
                this.SubVigneto.QuotaSLM = Utils.Convert(this.TxtQuotaSLM.ToInt(), UnitaDiMisuraBase.METRI);
                this.SubVigneto.Pendenza = this.TxtPendenza.ToInt();
                this.SubVigneto.Note = this.TxtNote.ToText();
                this.SubVigneto.SuperficieDichiarata = Utils.Convert(this.TxtSuperficieDichiarata.ToDecimal(), UnitaDiMisuraBase.M2);
                this.SubVigneto.SuperficieMisurata = Utils.Convert(this.TxtSuperficieMisurata.ToDecimal(), UnitaDiMisuraBase.M2);
                this.SubVigneto.NumeroPianteContate = this.TxtNumeroPianteContate.ToInt();
                this.SubVigneto.Orientamento = this.TxtOrientamento?.ToInt();
                this.SubVigneto.IdStatoVegetativo = (this.DdlStatoVegetativo.SelectedItem as Riga<StatoVegetativo>)?.Model?.Id;
                this.SubVigneto.SelezioniQualita = this.TxtSelezioniQualita.ToText();
                this.SubVigneto.NomeProva = this.TxtNomeProva.ToText();
                this.SubVigneto.NomeTesi = this.TxtNomeTesi.ToText();
                this.SubVigneto.DescrizioneSuolo = this.TxtDescrizioneSuolo.ToText();

                // Coordinates are written only for a new record that has a fix; the cast truncates
                // the accuracy, so 12.8 is stored as 12.
                if (this.PosizioneGPS.IsVisible && gps != null)
                {
                    this.SubVigneto.Latitudine = gps.Latitude;
                    this.SubVigneto.Longitudine = gps.Longitude;
                    this.SubVigneto.PrecisioneGPS = (int?)gps.Accuracy;
                }

                using (var db = App.DBConnect())
                {
                    // Name uniqueness within the parent vineyard: any other local row with a
                    // positive Id, a different Id, the same name and the same IdVigneto makes the
                    // save fail with an error message. Rows whose Id is zero or negative are
                    // ignored by this check.
                    if (db.Find<SubVigneto>(x =>
                        x.Id > 0 &&
                        x.Id != this.SubVigneto.Id &&
                        x.Nome == this.SubVigneto.Nome &&
                        x.IdVigneto == this.SubVigneto.IdVigneto) != null)
                    {
                        throw new Exception(Properties.Testo.errore_vigneto_stesso_nome);
                    }
                }

            }
            catch (Exception e)
            {
                // Validation and input errors are reported with a message page, while failures in
                // the save step below are shown in the HUD instead.
                await Utils.ShowMessage(this.Navigation, e.Message);
                return;
            }

            try
            {
                CrossHud.Current.Show(Properties.Testo.salvataggio_in_corso);
                // A null reply from the web API is turned into an exception so that it takes the
                // same error path as a failed call. The server's returned object is what gets
                // written to the local database, and its Id is copied onto this record so the
                // caller's instance matches it.
                var subvigneto = await WebApi.SalvaSubVigneto(this.SubVigneto) ?? throw new Exception(Properties.Testo.errore_salvataggio_risincronizza_anagrafiche);
                this.SubVigneto.Id = subvigneto.Id;
                using (var db = App.DBConnect())
                {
                    db.InsertOrReplace(subvigneto);
                }
                // The page is popped only after the server call and the local write have both
                // succeeded; on any failure it stays open with the entered values still in the
                // controls.
                CrossHud.Current.ShowSuccess(null, 2);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // The error replaces the progress HUD opened above; the record keeps the values
                // already copied from the controls.
                CrossHud.Current.ShowError(ex.Message, 2);
                return;
            }
        }

        /// <summary>
        /// Closes the page without saving; nothing entered since the last save attempt is written
        /// to the record.
        /// </summary>
        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await this.Navigation.PopAsync();
        }
    }
}
