/*
 * Edits an existing Vigneto or creates a new one under the vigna id passed in. The constructor
 * loads eight lookup tables from the local SQLite database into the pickers' lists, sets the
 * localized titles, fills the form through RicaricaDati and only then attaches the event handlers.
 * Saving runs in three stages: validation and a GPS check, copying the form into Vigneto with a
 * duplicate-name check, then sending it through WebApi.SalvaVigneto and mirroring the server's
 * copy into the local table. The Vigneto field is the shared state: while it is null the page is
 * creating a record, and once it is set the page behaves as an edit.
 */
using SQLite;
using System;
using System.Linq;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Xamarin.Forms;
using _jalroVo.Properties;
using _jalroVo.Lista;
using Xamarin.Essentials;

namespace _jalroVo.Pagina.IMieiVigneti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModificaVigneto : ContentPage
    {
        /// <summary>
        /// Null when the page creates a record. RicaricaDati and the vitigno handler branch on it,
        /// and BtnSalva_Click assigns it before the server call, so after any save attempt that
        /// reaches the copy stage, even a failed one, the page works in edit mode.
        /// </summary>
        private Vigneto Vigneto;
        /// <summary>
        /// Read only when a new Vigneto is built on save. The duplicate-name check then compares
        /// against Vigneto.IdVigna, so an existing record keeps its own vigna whatever was passed
        /// here.
        /// </summary>
        private int IdVigna;

        /// <summary>
        /// One list per picker, each filled once in the constructor. ListaCloni is the exception:
        /// FiltraListaCloni reloads this same instance whenever the vitigno changes, so the clone
        /// picker's ItemsSource is never reassigned.
        /// </summary>
        Righe<Denominazione> ListaDenominazioni = new Righe<Denominazione>();
        Righe<Irrigazione> ListaIrrigazioni = new Righe<Irrigazione>();
        Righe<Giacitura> ListaGiaciture = new Righe<Giacitura>();
        Righe<FormaAllevamento> ListaFormeAllevamento = new Righe<FormaAllevamento>();
        Righe<Portainnesto> ListaPortainnesti = new Righe<Portainnesto>();
        Righe<Clone> ListaCloni = new Righe<Clone>();
        Righe<Vitigno> ListaVitigni = new Righe<Vitigno>();
        Righe<Conduzione> ListaConduzioni = new Righe<Conduzione>();

        #region Constructor
        public ModificaVigneto(Vigneto vigneto, int idVigna)
        {
            InitializeComponent();
            this.Vigneto = vigneto;
            IdVigna = idVigna;
            ToolbarMid.Text = Testo.i_miei_vigneti;
            // One connection serves every lookup and is disposed by the using block. Only
            // denominations are sorted, by Descrizione; the other lists keep the order the table
            // returns.
            using (SQLiteConnection connection = App.DBConnect())
            {
                ListaVitigni.Reload(connection.Table<Vitigno>().ToList());
                ListaConduzioni.Reload(connection.Table<Conduzione>().ToList());
                ListaDenominazioni.Reload(connection.Table<Denominazione>().OrderBy(x => x.Descrizione).ToList());
                ListaIrrigazioni.Reload(connection.Table<Irrigazione>().ToList());
                ListaGiaciture.Reload(connection.Table<Giacitura>().ToList());
                ListaFormeAllevamento.Reload(connection.Table<FormaAllevamento>().ToList());
                ListaPortainnesti.Reload(connection.Table<Portainnesto>().ToList());
                ListaCloni.Reload(connection.Table<Clone>().ToList());
            }

            // The lists must be bound before RicaricaDati runs, because it picks the selected
            // items out of these same lists.
            DdlDenominazione.ItemsSource = ListaDenominazioni;
            DdlIrrigazione.ItemsSource = ListaIrrigazioni;
            DdlGiacitura.ItemsSource = ListaGiaciture;
            DdlFormaAllevamento.ItemsSource = ListaFormeAllevamento;
            DdlPortainnesto.ItemsSource = ListaPortainnesti;
            DdlClone.ItemsSource = ListaCloni;
            DdlVitigno.ItemsSource = ListaVitigni;
            DdlConduzione.ItemsSource = ListaConduzioni;

            TxtNome.Title = Testo.nome_vigneto;
            TxtCodice.Title = Testo.codice_vigneto;
            DdlDenominazione.Title = Testo.denominazione;
            DdlIrrigazione.Title = Testo.irrigazione;
            DdlGiacitura.Title = Testo.giacitura;
            DdlFormaAllevamento.Title = Testo.forma_allevamento;
            DdlPortainnesto.Title = Testo.portainnesto;
            DdlVitigno.Title = Testo.vitigno;
            DdlClone.Title = Testo.clone;
            DdlConduzione.Title = Testo.tipo_conduzione;
            TxtSottozona.Title = Testo.sottozona;
            TxtCru.Title = Testo.cru;
            TxtAnnoImpianto.Title = Testo.anno_impianto;
            // Measured fields show their unit in the title, and it is the same unit used by
            // ConvertBack when loading and by Convert when saving. Row spacing uses centimetres,
            // altitude metres and areas square metres.
            TxtTraFila.Title = Testo.tra_fila.AddUM(UnitaDiMisuraBase.CENTIMETRI);
            TxtSullaFila.Title = Testo.sulla_fila.AddUM(UnitaDiMisuraBase.CENTIMETRI);
            TxtFilari.Title = Testo.filari_n;
            TxtOrientamento.Title = Testo.filari_orientamento_gradi_nord;
            TxtEsposizione.Title = Testo.esposizione;
            TxtQuotaSLM.Title = Testo.quota_slm.AddUM(UnitaDiMisuraBase.METRI);
            TxtPendenza.Title = Testo.pendenza_perc;
            TxtPesoMedioGrappolo.Title = Testo.peso_medio_grappolo;
            TxtFertilitaCaratteristica.Title = Testo.fertilita_caratteristica;
            ChkEstirpo.Text = Testo.estirpo;
            TxtDataEstirpo.Title = Testo.data_estirpo;
            ChkCarico.Text = Testo.carico;
            TxtDataInizioCarico.Title = Testo.data_inizio_carico;
            TxtDataFineCarico.Title = Testo.data_fine_carico;
            TxtSuperficieCalcolataDaGis.Title = Testo.superficie_calcolata_gis.AddUM(UnitaDiMisuraBase.M2);
            TxtSuperficieDichiarata.Title = Testo.superficie_dichiarata.AddUM(UnitaDiMisuraBase.M2);
            TxtSuperficieMisurata.Title = Testo.superficie_misurata.AddUM(UnitaDiMisuraBase.M2);
            TxtNumeroPianteCalcolate.Title = Testo.numero_piante_calcolate;
            TxtNumeroPianteContate.Title = Testo.numero_piante_contate;
            TxtNote.Title = Testo.note;
            BtnSalva.Text = Testo.salva;

            // Runs before the handlers below are attached. Setting ChkEstirpo, ChkCarico and
            // DdlVitigno while loading therefore raises neither the confirmation dialogs nor the
            // vitigno autofill.
            RicaricaDati();

            #region Events

            ToolbarMid.Click += ToolbarMid_Click;
            BtnSalva.Click += BtnSalva_Click;
            ChkCarico.CheckedChanged += ChkCarico_CheckedChanged;
            ChkEstirpo.CheckedChanged += ChkEstirpo_CheckedChanged;
            DdlVitigno.SelelectedItemChanged += DdlVitigno_SelelectedItemChanged;

            #endregion
        }
        #endregion

        /// <summary>
        /// Narrows the clone list to the chosen variety. Only for a new record does it prefill
        /// average bunch weight (converted back to grams) and fertility from the variety's Biblio
        /// values, so an edited record keeps its stored numbers. If the selection becomes null,
        /// those fields are left untouched.
        /// </summary>
        private async Task DdlVitigno_SelelectedItemChanged(object arg1, RigaSelezionataEventArgs arg2)
        {
            Vitigno vitigno = (DdlVitigno.SelectedItem as Riga<Vitigno>)?.Model;

            FiltraListaCloni();

            if (Vigneto == null)
            {
                if (vitigno != null)
                {
                    TxtPesoMedioGrappolo.Text = vitigno.PesoMedioGrappoloBiblio.ConvertBack(UnitaDiMisuraBase.GRAMMI)?.ToString();
                    TxtFertilitaCaratteristica.Text = vitigno.FertilitaCaratteristicaBiblio?.ToString();
                }
            }
        }

        #region Private Function

        /// <summary>
        /// Reads the vitigno from the picker, not from event args, so RicaricaDati can call it too.
        /// With a vitigno selected, only clones whose IdVitigno equals its Id are loaded; with
        /// none, every clone is. Each call opens its own connection.
        /// </summary>
        private void FiltraListaCloni()
        {
            Vitigno vitigno = (DdlVitigno.SelectedItem as Riga<Vitigno>)?.Model;

            using (SQLiteConnection connection = App.DBConnect())
            {
                if (vitigno != null)
                {
                    ListaCloni.Reload(connection.Table<Clone>().Where(x => x.IdVitigno == vitigno.Id).ToList());
                }
                else
                {
                    ListaCloni.Reload(connection.Table<Clone>().ToList());
                }
            }
        }

        /// <summary>
        /// Ticking asks for confirmation, and refusing unticks the box. The second block reads
        /// IsChecked rather than e.Value, so after a refusal the date field ends up hidden. When
        /// the field is shown, it defaults to now only if it is empty, so a stored date survives.
        /// </summary>
        private async void ChkEstirpo_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                bool result = await DisplayAlert(Testo.attenzione, Testo.messaggio_vigneto_non_piu_visibile, Testo.SI, Testo.annulla);
                if (!result)
                {
                    ChkEstirpo.IsChecked = false;
                }
            }

            if (ChkEstirpo.IsChecked)
            {
                TxtDataEstirpo.IsVisible = true;
                if (!TxtDataEstirpo.Data.HasValue)
                {
                    TxtDataEstirpo.Data = DateTime.Now;
                }
            }
            else
            {
                TxtDataEstirpo.IsVisible = false;
            }
        }

        /// <summary>
        /// Mirrors the Estirpo handler, but the dialog fires on unticking, and refusing ticks the
        /// box again. While ticked, the end date is hidden; once unticked, it is shown and set to
        /// now if empty.
        /// </summary>
        private async void ChkCarico_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!e.Value)
            {
                bool result = await DisplayAlert(Testo.attenzione, Testo.messaggio_interrompi_visualizzazione_vigneto, Testo.SI, Testo.annulla);
                if (!result)
                {
                    ChkCarico.IsChecked = true;
                }
            }
            if (ChkCarico.IsChecked)
            {
                TxtDataFineCarico.IsVisible = false;
            }
            else
            {
                TxtDataFineCarico.IsVisible = true;
                if (!TxtDataFineCarico.Data.HasValue)
                {
                    TxtDataFineCarico.Data = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// For an existing record, nullable values go through ?.ToString(), so a missing value
        /// leaves the control text null. For a new record, Carico starts ticked with a start date
        /// of now, the Estirpo date is hidden and the GPS control is shown. Because the GPS control
        /// is visible only here, coordinates are written only when a record is created.
        /// </summary>
        private void RicaricaDati()
        {
            if (Vigneto != null)
            {
                TxtNome.Text = Vigneto.Nome;
                TxtCodice.Text = Vigneto.Codice;
                DdlDenominazione.SelectedItem = Vigneto.IdDenominazione != null ? ListaDenominazioni.FirstOrDefault(x => x.Model.Id == Vigneto.IdDenominazione) : null;
                DdlIrrigazione.SelectedItem = Vigneto.IdIrrigazione != null ? ListaIrrigazioni.FirstOrDefault(x => x.Model.Id == Vigneto.IdIrrigazione) : null;
                DdlGiacitura.SelectedItem = Vigneto.IdGiacitura != null ? ListaGiaciture.FirstOrDefault(x => x.Model.Id == Vigneto.IdGiacitura) : null;
                DdlFormaAllevamento.SelectedItem = Vigneto.IdFormaAllevamento != null ? ListaFormeAllevamento.FirstOrDefault(x => x.Model.Id == Vigneto.IdFormaAllevamento) : null;
                DdlPortainnesto.SelectedItem = Vigneto.IdPortainnesto != null ? ListaPortainnesti.FirstOrDefault(x => x.Model.Id == Vigneto.IdPortainnesto) : null;
                // The clone is looked up while ListaCloni still holds every clone loaded in the
                // constructor, before FiltraListaCloni narrows it below. Filtering first would
                // drop any clone whose IdVitigno differs from the selected vitigno.
                DdlClone.SelectedItem = Vigneto.IdClone != null ? ListaCloni.FirstOrDefault(x => x.Model.Id == Vigneto.IdClone) : null;
                // IdVitigno is matched without a null check. When no row matches, FirstOrDefault
                // returns null and the picker has no selection.
                DdlVitigno.SelectedItem = ListaVitigni.FirstOrDefault(x => x.Model.Id == Vigneto.IdVitigno);
                DdlConduzione.SelectedItem = Vigneto.IdConduzione != null ? ListaConduzioni.FirstOrDefault(x => x.Model.Id == Vigneto.IdConduzione) : null;
                FiltraListaCloni();
                TxtSottozona.Text = Vigneto.Sottozona;
                TxtCru.Text = Vigneto.Cru;
                TxtAnnoImpianto.Text = Vigneto.AnnoImpianto?.ToString();
                TxtTraFila.Text = Vigneto.TraFila.ConvertBack(UnitaDiMisuraBase.CENTIMETRI)?.ToString();
                TxtSullaFila.Text = Vigneto.SullaFila.ConvertBack(UnitaDiMisuraBase.CENTIMETRI)?.ToString();
                TxtFilari.Text = Vigneto.Filari?.ToString();
                TxtEsposizione.Text = Vigneto.Esposizione;
                TxtQuotaSLM.Text = Vigneto.QuotaSLM.ConvertBack(UnitaDiMisuraBase.METRI)?.ToString();
                TxtPendenza.Text = Vigneto.Pendenza?.ToString();
                TxtNote.Text = Vigneto.Note;
                TxtPesoMedioGrappolo.Text = Vigneto.PesoMedioGrappolo.ConvertBack(UnitaDiMisuraBase.GRAMMI)?.ToString();
                TxtFertilitaCaratteristica.Text = Vigneto.FertilitaCaratteristica?.ToString();
                ChkEstirpo.IsChecked = Vigneto.Estirpo;
                ChkCarico.IsChecked = Vigneto.Carico;
                TxtSuperficieCalcolataDaGis.Text = Vigneto.SuperficieCalcolataDaGis.ConvertBack(UnitaDiMisuraBase.M2)?.ToString();
                TxtSuperficieDichiarata.Text = Vigneto.SuperficieDichiarata.ConvertBack(UnitaDiMisuraBase.M2)?.ToString();
                TxtSuperficieMisurata.Text = Vigneto.SuperficieMisurata.ConvertBack(UnitaDiMisuraBase.M2)?.ToString();
                // Stored carico dates overwrite the control only when present. DataEstirpo is
                // assigned even when null.
                if (Vigneto.DataInizioCarico.HasValue)
                    TxtDataInizioCarico.Data = Vigneto.DataInizioCarico.Value;
                if (Vigneto.DataFineCarico.HasValue)
                    TxtDataFineCarico.Data = Vigneto.DataFineCarico.Value;
                TxtDataEstirpo.Data = Vigneto.DataEstirpo;
                // The computed plant count and the GIS area are only displayed. BtnSalva_Click
                // never reads them back, so this page does not change NumeroPianteCalcolate or
                // SuperficieCalcolataDaGis.
                TxtNumeroPianteCalcolate.Text = Vigneto.NumeroPianteCalcolate()?.ToString();
                TxtNumeroPianteContate.Text = Vigneto.NumeroPianteContate?.ToString();
                TxtDataEstirpo.IsVisible = Vigneto.Estirpo;
                TxtOrientamento.Text = Vigneto.Orientamento?.ToString();

                PosizioneGPS.IsVisible = false;
            }
            else
            {
                ChkCarico.IsChecked = true;
                TxtDataInizioCarico.Data = DateTime.Now;
                TxtDataEstirpo.IsVisible = false;
                PosizioneGPS.IsVisible = true;
            }
        }

        #endregion

        #region Button Events
        /// <summary>
        /// Each stage has its own try. Any exception shows its message and stops the save, leaving
        /// the form as the user filled it.
        /// </summary>
        private async Task BtnSalva_Click(object arg1, EventArgs arg2)
        {
            Location gps = null;

            #region Validazione
            try
            {
                TxtTraFila.Validate();
                TxtSullaFila.Validate();
                TxtPendenza.Validate();
                TxtQuotaSLM.Validate();
                TxtPesoMedioGrappolo.Validate();
                TxtFertilitaCaratteristica.Validate();
                DdlConduzione.Validate();
                DdlVitigno.Validate();
                TxtOrientamento.Validate();
                TxtAnnoImpianto.Validate();

                // With the GPS control visible and no position, OK continues the save without
                // coordinates. Cancelling starts OttieniPosizione and returns, so the user must
                // press save again.
                gps = PosizioneGPS.Posizione;
                if (PosizioneGPS.IsVisible && gps == null)
                {
                    bool resGps = await DisplayAlert(Testo.attenzione, Testo.rilievo_senza_GPS, "OK", Testo.annulla);
                    if (!resGps)
                    {
                        PosizioneGPS.OttieniPosizione();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                await Utils.ShowMessage(Navigation, ex.Message);
                return;
            }
            #endregion

            #region Controllo
            try
            {
                // A new record gets only IdVigna here. Its Id stays whatever Vigneto's initializer
                // leaves until the server answers.
                if (Vigneto == null) Vigneto = new Vigneto()
                {
                    IdVigna = IdVigna
                };
                Vigneto.Nome = TxtNome.ToText();
                Vigneto.Codice = TxtCodice.ToText();
                Vigneto.IdDenominazione = (DdlDenominazione.SelectedItem as Riga<Denominazione>)?.Model?.Id;
                Vigneto.IdIrrigazione =(DdlIrrigazione.SelectedItem as Riga<Irrigazione>)?.Model?.Id;
                Vigneto.IdGiacitura =(DdlGiacitura.SelectedItem as Riga<Giacitura>)?.Model?.Id;
                Vigneto.IdFormaAllevamento=(DdlFormaAllevamento.SelectedItem as Riga<FormaAllevamento>)?.Model?.Id;
                Vigneto.IdPortainnesto=(DdlPortainnesto.SelectedItem as Riga<Portainnesto>)?.Model?.Id;
                Vigneto.IdClone=(DdlClone.SelectedItem as Riga<Clone>)?.Model?.Id;
                Vigneto.IdVitigno=(DdlVitigno.SelectedItem as Riga<Vitigno>).Model.Id;
                Vigneto.IdConduzione=(DdlConduzione.SelectedItem as Riga<Conduzione>)?.Model?.Id;
                Vigneto.Sottozona = TxtSottozona.ToText();
                Vigneto.Cru = TxtCru.ToText();
                Vigneto.AnnoImpianto = TxtAnnoImpianto.ToInt();
                // TraFila, SullaFila and the areas are read as decimals, while QuotaSLM and
                // PesoMedioGrappolo are read as integers before conversion.
                Vigneto.TraFila = TxtTraFila.ToDecimal().Convert(UnitaDiMisuraBase.CENTIMETRI);
                Vigneto.SullaFila = TxtSullaFila.ToDecimal().Convert(UnitaDiMisuraBase.CENTIMETRI);
                Vigneto.Filari = TxtFilari.ToInt();
                Vigneto.Esposizione = TxtEsposizione.ToText();
                Vigneto.QuotaSLM = TxtQuotaSLM.ToInt().Convert(UnitaDiMisuraBase.METRI);
                Vigneto.Pendenza = TxtPendenza.ToInt();
                Vigneto.Note = TxtNote.ToText();
                Vigneto.PesoMedioGrappolo = TxtPesoMedioGrappolo.ToInt().Convert(UnitaDiMisuraBase.GRAMMI);
                Vigneto.FertilitaCaratteristica = TxtFertilitaCaratteristica.ToDecimal();
                Vigneto.Estirpo = ChkEstirpo.IsChecked;
                Vigneto.Carico = ChkCarico.IsChecked;
                Vigneto.SuperficieDichiarata = TxtSuperficieDichiarata.ToDecimal().Convert(UnitaDiMisuraBase.M2);
                Vigneto.SuperficieMisurata = TxtSuperficieMisurata.ToDecimal().Convert(UnitaDiMisuraBase.M2);
                Vigneto.DataInizioCarico = TxtDataInizioCarico.Data;
                Vigneto.DataFineCarico = TxtDataFineCarico.Data;
                Vigneto.DataEstirpo = TxtDataEstirpo?.Data;
                Vigneto.NumeroPianteContate = TxtNumeroPianteContate.ToInt();
                Vigneto.Orientamento = TxtOrientamento?.ToInt();
                // Accuracy is cast from double? to int?, which truncates; for example, 4.8 becomes
                // 4.
                if (PosizioneGPS.IsVisible && gps != null)
                {
                    Vigneto.Latitudine = gps.Latitude;
                    Vigneto.Longitudine = gps.Longitude;
                    Vigneto.PrecisioneGPS = (int?)gps.Accuracy;
                }

                using (SQLiteConnection connesso = App.DBConnect())
                {
                    // Rejects another local row in the same vigna with exactly this name, skipping
                    // the record itself and any row with Id not above zero. For example, while
                    // editing Id 7 named "A" in vigna 3, row 9 named "A" in vigna 3 triggers the
                    // error, but row 7 does not.
                    Vigneto doppione = connesso.Find<Vigneto>(x => x.Id > 0 && x.Id != Vigneto.Id && x.Nome == Vigneto.Nome && x.IdVigna == Vigneto.IdVigna);
                    if (doppione != null)
                        throw new Exception(Testo.errore_vigneto_stesso_nome);
                }
            }
            catch (Exception ex)
            {
                await Utils.ShowMessage(Navigation, ex.Message);
                return;
            }
            #endregion

            #region SalvaSuApi
            try
            {
                // The catch at the end of this stage reports any failure, from the web call, the
                // local database or navigation, through the same HUD.
                CrossHud.Current.Show(Testo.salvataggio_in_corso);
                // A null reply becomes an exception carrying the resynchronization message.
                // Copying the server Id into the page's Vigneto means any later save from this
                // page sends that Id and excludes the record from the duplicate check.
                Vigneto vignetoSalvato = await WebApi.SalvaVigneto(Vigneto) ?? throw new Exception(Testo.errore_salvataggio_risincronizza_anagrafiche);

                //aggiorno i dati nel DB locale
                Vigneto.Id = vignetoSalvato.Id;
                using (SQLiteConnection connesso = App.DBConnect())
                {
                    // The server's returned copy is stored, not the form's object. When Estirpo is
                    // set, the local row is deleted instead.
                    if (!vignetoSalvato.Estirpo)
                    {
                        connesso.InsertOrReplace(vignetoSalvato);
                    }
                    else
                    {
                        connesso.Delete(vignetoSalvato);
                    }
                }

                CrossHud.Current.ShowSuccess();
                // The page closes only after a successful server save. On error the HUD shows the
                // message and the form stays filled in. An uprooted plot is gone, so its details
                // page closes too and the list (or the map) shows again.
                if (vignetoSalvato.Estirpo)
                    await Navigation.PopUntil(typeof(SelezionaVigneto), typeof(Mappa));
                else
                    await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Leaves without saving, so any edits on the form are discarded.
        /// </summary>
        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await Navigation.PopAsync();
        }
        #endregion
    }
}
