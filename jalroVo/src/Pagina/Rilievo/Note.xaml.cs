/*
 * Runs the last step of a field survey. It shows a read-only summary of the fields that the survey
 * type's template enables, takes free-text notes and records the GPS position that ViewPosizione
 * reports. When the user finishes, it saves the survey on the device and clears the in-progress
 * survey. It then bumps the user's badge counter, stamps the vineyard's last-survey date and tries
 * an upload. If the survey asks for it, it also opens an SMS to the organisation's contact, then
 * returns to the root page. The page and its handlers all read and write the one Rilievo object
 * given to the constructor. Notes are copied into that object whenever the page disappears and are
 * read back from it when the page is built.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Note : ContentPage
    {
        /// <summary>
        /// The survey being completed, mutated in place: the position handler writes coordinates
        /// and accuracy, OnDisappearing and SalvaRilievo write the notes, and the save path adds
        /// the end time and reloads related records onto it.
        /// </summary>
        _jalroVo.Rilievo Rilievo;
        /// <summary>
        /// Makes the tutorial check in OnAppearing run only on the first appearance of this page
        /// instance, not each time the user comes back from a pushed page.
        /// </summary>
        bool FirstAppearing = true;

        public Note(_jalroVo.Rilievo rilievo)
        {
            // Must run before any named control such as TxtNote, ToolbarMid or ListaSummary is
            // touched, because InitializeComponent is what builds and assigns them.
            InitializeComponent();
            // Assigned before CaricaSummary and the notes restore below, which both read this
            // field.
            Rilievo = rilievo;

            // Localized caption for the notes editor.
            TxtNote.Title = Properties.Testo.note;
                      
            // Dereferences TipoRilievo directly, so the constructor needs a survey whose type is
            // already loaded; CaricaSummary relies on the same thing for the template.
            ToolbarMid.Text = rilievo.TipoRilievo.Descrizione;

            // The left bottom button discards the whole survey after confirmation.
            ToolbarBottom.BtnLeftClick += ToolbarBottom_BtnLeftClick;

            // Builds the summary once, from the survey as it stands when the page is created.
            CaricaSummary();

            // The middle toolbar button steps back one page and keeps the survey in progress.
            ToolbarMid.Click += ToolbarMid_Clicked;

            //PULSANTI IN BASSO-INIZIO
            BtnFine.Click += BtnFine_Click;
            // Label of the button that confirms and saves the survey.
            BtnFine.Text = Properties.Testo.fine;
            //PULSANTI IN BASSO-FINE

            TxtNote.Text = Rilievo.NoteRilievo;

            // The handler is attached before the position request starts, so a position reported
            // during the OttieniPosizione call is not lost.
            ViewPosizione.PosizioneRilevata += ViewPosizione_PosizioneRilevata;
            // Starts a GPS request as soon as the page is built; every later reading overwrites
            // the previous coordinates.
            ViewPosizione.OttieniPosizione();
        }

        /// <summary>
        /// After the user confirms, clears the in-progress survey both in memory and through
        /// Common.CancellaRilievoInCorso, then jumps to the root page. Choosing annulla leaves the
        /// survey and the page untouched.
        /// </summary>
        async Task ToolbarBottom_BtnLeftClick(object arg1, EventArgs arg2)
        {
            if (await DisplayAlert(Properties.Testo.conferma, Properties.Testo.dialog_torna_indietro_rilievo, Properties.Testo.SI, Properties.Testo.annulla))
            {
                App.RilievoInCorso = null;
                Common.CancellaRilievoInCorso();
                await Navigation.PopToRootAsync();
            }
        }

        /// <summary>
        /// Pops only this page, so the earlier step reappears with the same survey; OnDisappearing
        /// stores the typed notes before that happens.
        /// </summary>
        async Task ToolbarMid_Clicked(object arg1, EventArgs arg2) => await Navigation.PopAsync();

        /// <summary>
        /// Copies the reported location onto the survey. Accuracy is a nullable double in
        /// Xamarin.Essentials and is truncated toward zero by the cast to int?, so 12.7 m becomes
        /// 12. A missing accuracy stays null.
        /// </summary>
        void ViewPosizione_PosizioneRilevata(object sender, Location e)
        {
            Rilievo.Latitudine = e.Latitude;
            Rilievo.Longitudine = e.Longitude;
            Rilievo.PrecisioneGPS = e.Accuracy == null ? null : (int?)e.Accuracy;
        }

        /// <summary>
        /// With both coordinates present, asks for a plain confirmation, and cancelling does
        /// nothing. Without a fix, warns that the survey has no GPS: OK saves anyway, while
        /// cancelling starts a new position request so the user can press Fine again after a fix
        /// arrives.
        /// </summary>
        async Task BtnFine_Click(object sender, EventArgs e)
        {
            if (Rilievo.Latitudine != null && Rilievo.Longitudine != null)
            {
                if (await DisplayAlert(Properties.Testo.conferma, Properties.Testo.sei_sicuro, Properties.Testo.OK, Properties.Testo.annulla))
                {
                    await this.SalvaRilievo();
                }
            }
            else
            {
                if (await DisplayAlert(Properties.Testo.attenzione, Properties.Testo.rilievo_senza_GPS, Properties.Testo.OK, Properties.Testo.annulla))
                {
                    await this.SalvaRilievo();
                }
                else
                {
                    ViewPosizione.OttieniPosizione();
                }
            }
        }

        /// <summary>
        /// Runs in a fixed order. It saves locally first, then clears the in-progress survey and
        /// updates the user and vineyard, then uploads and sends the SMS, then navigates. The whole
        /// body is inside a try: an exception in any step stops the steps after it, including the
        /// final PopToRootAsync, and the user stays on this page.
        /// </summary>
        async Task SalvaRilievo()
        {
            try
            {
                // The end time is stamped at save time from the device clock. The notes are read
                // from the editor here because OnDisappearing has not run yet.
                Rilievo.FineRilievo = DateTime.Now;
                Rilievo.NoteRilievo = TxtNote.Text;

                //ALLA FINE DELLA PAGE RECUPERO IL DB E SALVO IL RILIEVO
                Common.SalvaNuovoRilievo(Rilievo);

                // Once saved, the survey no longer counts as in progress, both in memory and in
                // the stored copy that Common keeps.
                App.RilievoInCorso = null;
                Common.CancellaRilievoInCorso();

                // The counter grows by one for each saved survey and is persisted together with
                // the last-activity time through User.Save.
                App.User.NumBadge++;
                App.User.LastActivity = DateTime.Now;
                App.User.Save();

                // This connection is used both for the vineyard update and for the lookups of the
                // SMS section.
                SQLiteConnection db = App.DBConnect();

                // The vineyard is reloaded by the id of the survey's vineyard object. Only a row
                // found in the local database gets the new DataUltimoRilievo, and InsertOrReplace
                // writes the whole row back.
                if (Rilievo.Vigneto != null)
                {
                    Vigneto vign = db.Find<Vigneto>(Rilievo.Vigneto.Id);
                    if (vign != null)
                    {
                        vign.DataUltimoRilievo = DateTime.Now;
                        db.InsertOrReplace(vign);
                    }
                }

                // Mirrors the counter on the app icon; after three saved surveys the icon badge
                // shows 3.
                Plugin.Badge.CrossBadge.Current.SetBadge(App.User.NumBadge);

                // Awaited before the SMS and the navigation. SalvataggioAutomaticoSuServer handles
                // its own failures with an alert, so control comes back here whether or not the
                // upload succeeded.
                await SalvataggioAutomaticoSuServer();

                #region NOTIFICARE AL PROPRIETARIO 
                // This inner try keeps a failure while building or composing the SMS from skipping
                // the navigation to the root page that follows it.
                try
                {
                    // The SMS is attempted only for surveys flagged for notification and only when
                    // the organisation with IdEnte exists locally. The loaded organisation is
                    // stored on the survey.
                    if (Rilievo.NotificareAdEnte)
                    {
                        this.Rilievo.Ente = db.Find<Ente>(this.Rilievo.IdEnte);

                        if (this.Rilievo.Ente != null)
                        {
                            // Prefers the contact's mobile number and falls back to the landline
                            // when the mobile is null or empty.
                            string SMSAddress = !string.IsNullOrEmpty(Rilievo.Ente.ReferenteCellulare) ? Rilievo.Ente.ReferenteCellulare : Rilievo.Ente.ReferenteTelefono;

                            // When both numbers are empty, no message is built and nothing is
                            // shown to the user.
                            if (!string.IsNullOrEmpty(SMSAddress))
                            {
                                // Related records are reloaded by their ids so the message text
                                // uses current descriptions. A vineyard, plot, hazard or organ that
                                // is not found prints as empty; the survey type is dereferenced
                                // directly.
                                this.Rilievo.Vigna = db.Find<Vigna>(this.Rilievo.IdVigna);
                                // The vineyard is reloaded by IdVigneto, which is a separate
                                // lookup from the one by the vineyard object's Id used for the
                                // date update above.
                                this.Rilievo.Vigneto = db.Find<Vigneto>(this.Rilievo.IdVigneto);
                                this.Rilievo.TipoRilievo = db.Find<TipoRilievo>(this.Rilievo.IdTipoRilievo);
                                this.Rilievo.AvversitaCarenza = db.Find<AvversitaCarenza>(this.Rilievo.IdAvversitaCarenza);
                                this.Rilievo.Organo = db.Find<Organo>(this.Rilievo.IdOrgano);

                                // The survey start date is printed day first by default and month
                                // first when the user's language is EN, compared
                                // case-insensitively.
                                string dataRilievo = this.Rilievo.InizioRilievo.ToString("dd/MM/yyyy");
                                if(App.User.Lingua.ToUpper() == "EN") { dataRilievo = this.Rilievo.InizioRilievo.ToString("MM/dd/yyyy"); }
                                // The arguments are passed by position, so their order must match
                                // the placeholders of the localized sms_notifica_ad_azienda text:
                                // company name, vineyard, plot, date, survey type, hazard or
                                // deficiency, organ, spread percentage. Entries that are null
                                // through ?. become empty text.
                                string smsText = Properties.Testo.sms_notifica_ad_azienda.FormatWith(
                                    this.Rilievo.Ente.RagioneSociale,
                                    this.Rilievo.Vigneto?.Nome,
                                    this.Rilievo.Vigna?.Nome,
                                    dataRilievo,
                                    this.Rilievo.TipoRilievo.Descrizione,
                                    this.Rilievo.AvversitaCarenza?.Descrizione,
                                    this.Rilievo.Organo?.Descrizione,
                                    this.Rilievo.PercDiffusione);


                                // Non-blank notes are appended after an empty line with outer
                                // whitespace trimmed. Notes made only of spaces add nothing.
                                if (!string.IsNullOrWhiteSpace(this.Rilievo.NoteRilievo))
                                {
                                    smsText = smsText + "\n\n" + this.Rilievo.NoteRilievo.Trim();
                                }

                                try
                                {
                                    // Spaces are stripped from the number. Sms.ComposeAsync opens
                                    // the platform's message composer for the user to send, and a
                                    // device without SMS support throws
                                    // FeatureNotSupportedException, which is swallowed so the save
                                    // flow goes on.
                                    var message = new SmsMessage(smsText, SMSAddress.Replace(" ", ""));
                                    await Sms.ComposeAsync(message);
                                }
                                catch (FeatureNotSupportedException)
                                {
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                #endregion

                // Reached only when nothing above threw; it returns to the root page past every
                // step of the survey flow.
                await Navigation.PopToRootAsync();//RitornoAllaPagineBonifiche

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Tries to send the survey right after the local save. When offline it shows an alert and
        /// returns at once, leaving the survey on the device. Otherwise it shows a progress HUD
        /// around Common.UploadRilievoParziale. A false result and any exception both lead to the
        /// same error alert. The method never rethrows, so SalvaRilievo always continues after it.
        /// </summary>
        async Task SalvataggioAutomaticoSuServer()
        {
            try
            {
                // Only NetworkAccess.Internet counts as online; Local, ConstrainedInternet, None
                // and Unknown all take the offline alert.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await DisplayAlert(Properties.Testo.sei_offline, Properties.Testo.dialog_rilievo_offline, Properties.Testo.OK);
                    return;
                }

                // The HUD is dismissed on both exits, after a successful upload and in the catch,
                // so no path leaves it showing.
                CrossHud.Current.Show(Properties.Testo.upload);

                // A refused or failed upload returns false; it takes the error path below and the
                // survey stays on the device.
                if (!await Common.UploadRilievoParziale(this.Rilievo, 5))
                    throw new Exception(Properties.Testo.errore_invio_dati);

                CrossHud.Current.Dismiss();

            }
            catch (Exception ex)
            {
                CrossHud.Current.Dismiss();
                await DisplayAlert(Properties.Testo.errore_invio_dati, Properties.Testo.dialog_errore_caricamento_rilievo, Properties.Testo.OK);
            }

        }

        /// <summary>
        /// Rebuilds the summary list. It clears existing rows so a second call does not duplicate
        /// them, adds the title, then reads the type's template as one character per field index,
        /// where '1' or '2' selects that field and any other character skips it. For example,
        /// template "1101" selects indices 0, 1 and 3, giving an absence row and a vegetative-state
        /// row, because index 3 adds nothing. The loop covers indices 0 to 88, and the length check
        /// skips indices past the end of a shorter template.
        /// </summary>
        private void CaricaSummary()
        {
            ListaSummary.Children.Clear();

            AddTitoloSummary();

            string template = this.Rilievo.TipoRilievo.TemplateRilievo;

            for (int i = 0; i <= 88; i++)
            {
                if (i < template.Length)
                {
                    if (template[i] == '1' || template[i] == '2')
                    {
                        TemplateSummary(i);
                    }
                }
            }
        }

        /// <summary>
        /// Turns one template index into one or more "label: value" rows, in the order of the
        /// calls. A few fields change their label by survey type: beneficial organisms, nutritional
        /// state and deficiencies, and every other type. A related record that is null prints as
        /// empty text after the colon, because ?. yields null and string concatenation treats null
        /// as empty. Indices without a case fall into default and add no row.
        /// </summary>
        public void TemplateSummary(int i)
        {
            switch (i)
            {
                default:
                    break;
                case 0: //0=AssenzaAvversita
                    // The absence field reuses PresenzaAvversitaCarenza for all three types and
                    // only the label changes; true prints SI, false prints NO.
                    if (this.Rilievo.TipoRilievo.Id == (int)TipoRilievo.Enum.ORGANISMI_UTILI)//controllo utili
                    {
                        AddRigaSummary(Properties.Testo.organismi_utili_assenti + ": " + (Rilievo.PresenzaAvversitaCarenza ? Properties.Testo.SI : Properties.Testo.NO));
                    }
                    else if (this.Rilievo.TipoRilievo.Id == (int)TipoRilievo.Enum.STATO_NUTRIZIONALE_E_CARENZE)//carenze
                    {
                        AddRigaSummary(Properties.Testo.carenza_assente + ": " + (Rilievo.PresenzaAvversitaCarenza ? Properties.Testo.SI : Properties.Testo.NO));
                    }
                    else
                    {
                        AddRigaSummary(Properties.Testo.avversita_assente + ": " + (Rilievo.PresenzaAvversitaCarenza ? Properties.Testo.SI : Properties.Testo.NO));
                    }
                    break;
                case 1://1=StatoVegetativo
                    AddRigaSummary(Properties.Testo.stato_vegetativo + ": " + this.Rilievo.StatoVegetativo?.Descrizione);
                    break;
                //2=OrganoDaFare
                //3=AvversitaDaFare
                case 4://4=OrganoRilevato
                    AddRigaSummary(Properties.Testo.organo_rilevato + ": " + this.Rilievo.Organo?.Descrizione);
                    break;
                case 5://5=AvversitaCarenza
                    // Same property, AvversitaCarenza, with a label that names an organism, a
                    // deficiency or a hazard depending on the survey type.
                    if (this.Rilievo.TipoRilievo.Id == (int)TipoRilievo.Enum.ORGANISMI_UTILI)//controllo utili
                    {
                        AddRigaSummary(Properties.Testo.specifica_organismo + ": " + this.Rilievo.AvversitaCarenza?.Descrizione);
                    }
                    else if (this.Rilievo.TipoRilievo.Id == (int)TipoRilievo.Enum.STATO_NUTRIZIONALE_E_CARENZE)//carenze
                    {
                        AddRigaSummary(Properties.Testo.carenza + ": " + this.Rilievo.AvversitaCarenza?.Descrizione);
                    }
                    else
                    {
                        AddRigaSummary(Properties.Testo.specifica_avversita + ": " + this.Rilievo.AvversitaCarenza?.Descrizione);
                    }
                    break;
                case 6://6=EtaEpocaGenerazione
                    // Trap monitoring surveys show the same EtaEpocaGenerazione value under the
                    // monitoring-reason label instead of the age or generation label.
                    if (this.Rilievo.TipoRilievo.Id == (int)TipoRilievo.Enum.MONITORAGGIO_CON_TRAPPOLE)//confusione
                    {
                        AddRigaSummary(Properties.Testo.motivo_monitoraggio + ": " + this.Rilievo.EtaEpocaGenerazione?.Descrizione);
                    }
                    else
                    {
                        AddRigaSummary(Properties.Testo.eta_epoca_generazione + ": " + this.Rilievo.EtaEpocaGenerazione?.Descrizione);
                    }
                    break;
                case 7://7=Sporulazione
                    AddRigaSummary(Properties.Testo.sporulazione + ": " + this.Rilievo.Sporulazione?.Descrizione);
                    break;
                case 8://8=NrOrganiControllati
                    AddRigaSummary(Properties.Testo.n_organi_controllati + ": " + this.Rilievo.NrOrganiControllati);
                    break;
                case 9://9=PercDiffusione
                    AddRigaSummary(Properties.Testo.diffusione_perc + ": " + this.Rilievo.PercDiffusione);
                    break;
                case 10://10=PercIntensita           
                    AddRigaSummary(Properties.Testo.intensita_perc + ": " + this.Rilievo.PercIntensita);
                    break;
                case 11://11=NrFormeMobiliNidi
                    AddRigaSummary(Properties.Testo.media_forme_mobili_o_nidi + ": " + this.Rilievo.NrFormeMobiliNidi);
                    break;
                case 12://12=CodTrappolaStrumento
                    AddRigaSummary(Properties.Testo.cod_trappola_strumento + ": " + this.Rilievo.CodTrappolaStrumento);
                    break;
                case 13://13=CatturePerTrappola
                    AddRigaSummary(Properties.Testo.catture_trappola + ": " + this.Rilievo.CatturePerTrappola);
                    break;
                case 14://14=DistribuzioneVigneto
                    AddRigaSummary(Properties.Testo.distribuzione_vigneto + ": " + this.Rilievo.DistribuzioneVigneto?.Descrizione);
                    break;
                case 15://15=DistribuzioneVite
                    AddRigaSummary(Properties.Testo.distribuzione_vite + ": " + this.Rilievo.DistribuzioneVite?.Descrizione);
                    break;
                case 16://16=RichiestoCampione
                    AddRigaSummary(Properties.Testo.campione + ": " + (Rilievo.RichiestoCampione ? Properties.Testo.SI : Properties.Testo.NO));
                    // The four sample detail rows are added only when a sample was requested, so
                    // this index yields either one row or five.
                    if (Rilievo.RichiestoCampione)
                    {
                        AddRigaSummary(Properties.Testo.cod_campione + ": " + this.Rilievo.CodCampione);
                        AddRigaSummary(Properties.Testo.tipo_campione + ": " + this.Rilievo.TipoCampione?.Descrizione);
                        AddRigaSummary(Properties.Testo.motivo_campione + ": " + this.Rilievo.MotivoCampione?.Descrizione);
                        AddRigaSummary(Properties.Testo.note_campione + ": " + this.Rilievo.NoteCampione);
                    }
                    break;
                case 17://17=NrGemmePerVite
                    AddRigaSummary(Properties.Testo.n_gemme_vite + ": " + this.Rilievo.NrGemmePerVite);
                    break;
                case 18://18=NrGermogliPerVite
                    AddRigaSummary(Properties.Testo.n_germogli_vite + ": " + this.Rilievo.NrGermogliPerVite);
                    break;
                case 19://19=NrGrappoliPerVite
                    AddRigaSummary(Properties.Testo.n_grappoli_vite + ": " + this.Rilievo.NrGrappoliPerVite);
                    break;
                case 20://20=LungMediaGermogliPerVite
                    // The label goes through Utils.AddUM with the unit before the colon; the later
                    // centimetre, gram, square metre and kilo fields use the same pattern.
                    AddRigaSummary(Utils.AddUM(Properties.Testo.lungh_germogli_media_per_vite, UnitaDiMisuraBase.CENTIMETRI) + ": " + this.Rilievo.LungMediaGermogliPerVite + " ");
                    break;
                case 21://21=PesoLegnoPotaturaPerVite
                    AddRigaSummary(Utils.AddUM(Properties.Testo.peso_medio_potatura_per_vite, UnitaDiMisuraBase.GRAMMI) + ": " + this.Rilievo.PesoLegnoPotaturaPerVite);
                    break;
                case 22://22=SFEPerVite
                    AddRigaSummary(Utils.AddUM(Properties.Testo.sfe_per_vite, UnitaDiMisuraBase.M2) + ": " + this.Rilievo.SFEPerVite);
                    break;
                case 23://23=PercGrappoliEspostiPerVite
                    AddRigaSummary(Properties.Testo.perc_grappoli_esposti_per_vite + ": " + this.Rilievo.PercGrappoliEspostiPerVite);
                    break;
                case 25://25=PotenzialeIdricoPerVite
                    AddRigaSummary(Properties.Testo.potenziale_idrico_mpa_per_vite + ": " + this.Rilievo.PotenzialeIdricoPerVite);
                    break;
                case 26://26=PesoMedioGrappolo
                    AddRigaSummary(Utils.AddUM(Properties.Testo.peso_medio_grappolo_stimato, UnitaDiMisuraBase.GRAMMI) + ": " + this.Rilievo.PesoMedioGrappolo);
                    // These three rows come with the average bunch weight. "0.##" keeps at most
                    // two decimals, so 2.456 prints as 2.46 and 3.0 as 3, while "0" rounds to a
                    // whole number, so 1234.6 prints as 1235. A null result leaves the value
                    // blank.
                    AddRigaSummary($"{Properties.Testo.produzione_stimata_per_ceppo}: {this.Rilievo.ProduzioneStimataPerCeppo?.ToString("0.##")}");
                    AddRigaSummary($"{Properties.Testo.produzione_stimata_per_ha}: {this.Rilievo.ProduzioneStimataPerHaCalcolata()?.ToString("0")}");
                    AddRigaSummary($"{Properties.Testo.produzione_stimata_per_vigneto}: {this.Rilievo.ProduzioneStimataPerVignetoCalcolata()?.ToString("0")}");
                    break;
                case 27://27=Azoto
                    // These flags are compared with == true, so both false and null print NO; the
                    // same holds for the other nutrient flags and AltraCarenza.
                    AddRigaSummary(Properties.Testo.azoto + ": " + (this.Rilievo.Azoto == true ? Properties.Testo.SI : Properties.Testo.NO));
                    break;

                case 28://28=Boro
                    AddRigaSummary(Properties.Testo.boro + ": " + (this.Rilievo.Boro == true ? Properties.Testo.SI : Properties.Testo.NO));
                    break;
                case 29://29=Ferro
                    AddRigaSummary(Properties.Testo.ferro + ": " + (this.Rilievo.Ferro == true ? Properties.Testo.SI : Properties.Testo.NO));
                    break;
                case 30://30=Magnesio
                    AddRigaSummary(Properties.Testo.magnesio + ": " + (this.Rilievo.Magnesio == true ? Properties.Testo.SI : Properties.Testo.NO));
                    break;
                case 31://31=Manganese
                    AddRigaSummary(Properties.Testo.manganese + ": " + (this.Rilievo.Manganese == true ? Properties.Testo.SI : Properties.Testo.NO));
                    break;
                case 32://32=Potassio
                    AddRigaSummary(Properties.Testo.potassio + ": " + (this.Rilievo.Potassio == true ? Properties.Testo.SI : Properties.Testo.NO));
                    break;

                case 33://33=AltraAvversita/AltraCarenza
                    // Beneficial-organism surveys and the default branch show the same
                    // altra_avversita label; only the deficiency type uses altra_carenza.
                    if (this.Rilievo.TipoRilievo.Id == (int)TipoRilievo.Enum.ORGANISMI_UTILI)//controllo utili
                    {
                        AddRigaSummary(Properties.Testo.altra_avversita + ": " + (this.Rilievo.AltraCarenza == true ? Properties.Testo.SI : Properties.Testo.NO));
                    }
                    else if (this.Rilievo.TipoRilievo.Id == (int)TipoRilievo.Enum.STATO_NUTRIZIONALE_E_CARENZE)//carenze
                    {
                        AddRigaSummary(Properties.Testo.altra_carenza + ": " + (this.Rilievo.AltraCarenza == true ? Properties.Testo.SI : Properties.Testo.NO));
                    }
                    else
                    {
                        AddRigaSummary(Properties.Testo.altra_avversita + ": " + (this.Rilievo.AltraCarenza == true ? Properties.Testo.SI : Properties.Testo.NO));
                    }
                    break;
                case 34://34=Note
                    // All three branches print NoteCarenza, and only the label changes with the
                    // survey type.
                    if (this.Rilievo.TipoRilievo.Id == (int)TipoRilievo.Enum.ORGANISMI_UTILI)//controllo utili
                    {
                        AddRigaSummary(Properties.Testo.note_avversita + ": " + this.Rilievo.NoteCarenza);
                    }
                    else if (this.Rilievo.TipoRilievo.Id == (int)TipoRilievo.Enum.STATO_NUTRIZIONALE_E_CARENZE)//carenze
                    {
                        AddRigaSummary(Properties.Testo.note_carenza + ": " + this.Rilievo.NoteCarenza);
                    }
                    else
                    {
                        AddRigaSummary(Properties.Testo.note_avversita + ": " + this.Rilievo.NoteCarenza);
                    }
                    break;
                case 37://37=PercFallanze
                    AddRigaSummary(Properties.Testo.fallanze + ": " + this.Rilievo.PercFallanze);
                    // Each vine count row is added only when its method returns a value; each
                    // method is called twice, once for the null check and once for the text.
                    if (Rilievo.NumeroVitiMancanti() != null) { AddRigaSummary(Properties.Testo.num_viti_mancanti + ": " + Rilievo.NumeroVitiMancanti()); }
                    if (Rilievo.NumeroVitiInProduzione() != null) { AddRigaSummary(Properties.Testo.num_viti_in_produzione + ": " + Rilievo.NumeroVitiInProduzione()); }
                    if (Rilievo.NumeroVitiInAllevamento() != null) { AddRigaSummary(Properties.Testo.num_viti_in_allevamento + ": " + Rilievo.NumeroVitiInAllevamento()); }

                    break;
                case 38://38=BBCH
                    AddRigaSummary(Properties.Testo.bbch + ": " + this.Rilievo.BBCH?.Descrizione);
                    break;
                case 39://39=FaseDisviluppo
                    AddRigaSummary(Properties.Testo.fase_di_sviluppo + ": " + this.Rilievo.FaseDiSviluppo?.Descrizione);
                    break;
                case 40://40=TipoDiGestioneTraLeFile
                    AddRigaSummary(Properties.Testo.tipo_di_gestione_interfila + ": " + this.Rilievo.TipoDiGestioneTraLeFile?.Descrizione);
                    break;
                case 41://41=TipoDiGestioneSottoLeFile
                    AddRigaSummary(Properties.Testo.tipo_di_gestione_sottofila + ": " + this.Rilievo.TipoDiGestioneSottoLeFile?.Descrizione);
                    break;
                case 42://42=OrigineInerbimento
                    AddRigaSummary(Properties.Testo.origine_inerbimento + ": " + this.Rilievo.OrigineInerbimento?.Descrizione);
                    break;
                case 43://43=MotivoLavorazione
                    AddRigaSummary(Properties.Testo.motivo_lavorazioni + ": " + this.Rilievo.MotivoLavorazione?.Descrizione);
                    break;

                case 44://44=CoperturaVegetaleSuolo
                    AddRigaSummary(Properties.Testo.copertura_vegetale_suolo + ": " + this.Rilievo.CoperturaVegetaleSuolo?.Descrizione);
                    break;

                case 45://45=UltimaOperazioneEseguita
                    AddRigaSummary(Properties.Testo.ultima_operazione_eseguita + ": " + this.Rilievo.UltimaOperazioneEseguita?.Descrizione);
                    break;
                case 46://46=DataOperazione
                    // The operation date always uses the day-first format, whatever the user's
                    // language, and is blank when not set.
                    AddRigaSummary(Properties.Testo.data_operazione + ": " + this.Rilievo.DataOperazione?.ToString("dd/MM/yyyy"));
                    break;


                case 47://47=SpeciePresenti
                    AddRigaSummary(Properties.Testo.specie_presenti + ": " + this.Rilievo.SpeciePresenti?.Descrizione);
                    break;
                case 48://48=DiversitaDiSpecie
                    AddRigaSummary(Properties.Testo.diversita_di_specie + ": " + this.Rilievo.DiversitaDiSpecie?.Descrizione);
                    break;

                case 49://49=CoperturaDelSuolo
                    AddRigaSummary(Properties.Testo.copertura_del_suolo_perc + ": " + this.Rilievo.CoperturaDelSuolo);
                    break;
                case 50://50=AltezzaCoticoErboso
                    AddRigaSummary(Utils.AddUM(Properties.Testo.altezza_cotico_erboso, UnitaDiMisuraBase.CENTIMETRI) + ": " + this.Rilievo.AltezzaCoticoErboso);
                    break;
                case 51://51=PercSpecieInFioritura
                    AddRigaSummary(Properties.Testo.specie_in_fioritura_perc + ": " + this.Rilievo.PercSpecieInFioritura);
                    break;


                case 52://52=ProfonditaDellaLavorazione
                    AddRigaSummary(Utils.AddUM(Properties.Testo.profondita_della_lavorazione, UnitaDiMisuraBase.CENTIMETRI) + ": " + this.Rilievo.ProfonditaDellaLavorazione);
                    break;
                case 53://53=ZollositaPercentuale
                    AddRigaSummary(Properties.Testo.zollosita_superficiale + ": " + this.Rilievo.ZollositaPercentuale?.Descrizione);
                    break;
                case 54://54=RivoltamentoZolla
                    AddRigaSummary(Properties.Testo.rivoltamento_zolla + ": " + this.Rilievo.RivoltamentoZolla);
                    break;
                case 55://55=EfficaciaDellaLavorazione
                    AddRigaSummary(Properties.Testo.efficacia_della_lavorazione + ": " + this.Rilievo.EfficaciaDellaLavorazione?.Descrizione);
                    break;

                case 56://56=StrutturaSuolo
                    AddRigaSummary(Properties.Testo.struttura_suolo + ": " + this.Rilievo.StrutturaSuolo?.Descrizione);
                    break;
                case 57://57=ColoreSuolo
                    AddRigaSummary(Properties.Testo.colore_suolo + ": " + this.Rilievo.ColoreSuolo?.Descrizione);
                    break;
                case 58://58=PietrositaSuolo
                    AddRigaSummary(Properties.Testo.pietrosita_suolo + ": " + this.Rilievo.PietrositaSuolo?.Descrizione);
                    break;
                case 59://59=RistagnoIdricoSuolo
                    AddRigaSummary(Properties.Testo.ristagno_idrico_suolo + ": " + this.Rilievo.RistagnoIdricoSuolo?.Descrizione);
                    break;
                case 60://60=SpecieIndicatriciSuolo
                    AddRigaSummary(Properties.Testo.specie_indicatrici_suolo + ": " + Rilievo.SpecieIndicatriciSuolo);
                    break;
                case 61://61=TessituraSuolo
                    AddRigaSummary(Properties.Testo.tessitura_suolo + ": " + this.Rilievo.TessituraSuolo?.Descrizione);
                    break;
                case 62://62=ProfonditaSuolo
                    AddRigaSummary(Properties.Testo.profondita_suolo + ": " + this.Rilievo.ProfonditaSuolo?.Descrizione);
                    break;
                case 63://63=PresenzaDiCarreggiate
                    AddRigaSummary(Properties.Testo.presenza_di_carreggiate + ": " + Rilievo.PresenzaDiCarreggiate);
                    break;
                case 64://64=FertilitaComplessivaSuolo
                    AddRigaSummary(Properties.Testo.fertilita_complessiva_suolo + ": " + Rilievo.FertilitaComplessivaSuolo?.Descrizione);
                    break;
                case 65://65=BiodiversitaMicrobiomaSuolo
                    AddRigaSummary(Properties.Testo.tipo_di_indagine + ": " + Rilievo.BiodiversitaMicrobiomaSuolo?.Descrizione);
                    break;

                case 66://66=MaturitaTecnologicaDellaBacca
                    AddRigaSummary(Properties.Testo.maturita_tecnologica_della_bacca + ": " + Rilievo.MaturitaTecnologicaDellaBacca?.Descrizione);
                    break;
                case 67://67=MaturitaAromaticaDellaPolpa
                    AddRigaSummary(Properties.Testo.maturita_aromatica_della_polpa + ": " + Rilievo.MaturitaAromaticaDellaPolpa?.Descrizione);
                    break;
                case 68://68=MaturitaDellaBuccia
                    AddRigaSummary(Properties.Testo.maturita_della_buccia + ": " + Rilievo.MaturitaDellaBuccia?.Descrizione);
                    break;
                case 69://69=MaturitaDeiVinaccioli
                    AddRigaSummary(Properties.Testo.maturita_dei_vinaccioli + ": " + Rilievo.MaturitaDeiVinaccioli?.Descrizione);
                    break;
                case 70://70=ValutazioneStatoIdrico
                    AddRigaSummary(Properties.Testo.valutazione_stato_idrico + ": " + this.Rilievo.ValutazioneStatoIdrico?.Descrizione);
                    break;

                case 71://71=DataDiVendemmia
                    // The harvest date is printed with its own default string conversion, not the
                    // fixed format used for the operation date in case 46.
                    AddRigaSummary(Properties.Testo.data_di_vendemmia + ": " + this.Rilievo.DataDiVendemmia);
                    break;
                case 72://72=ProduzioneTotaleDelVigneto
                    AddRigaSummary(Utils.AddUM(Properties.Testo.produzione_totale_del_vigneto, UnitaDiMisuraBase.CHILI) + ": " + this.Rilievo.ProduzioneTotaleDelVigneto);
                    break;
                case 73://73=Zuccheri
                    AddRigaSummary(Properties.Testo.zuccheri_brix + ": " + this.Rilievo.Zuccheri);
                    break;
                case 74://74=AciditaTotale
                    AddRigaSummary(Properties.Testo.acidita_totale + ": " + this.Rilievo.AciditaTotale);
                    break;
                case 75://75=PH
                    AddRigaSummary(Properties.Testo.PH + ": " + this.Rilievo.PH);
                    break;

                case 76://76=AcMalico
                    AddRigaSummary(Properties.Testo.ac_malico + ": " + this.Rilievo.AcMalico);
                    break;
                case 77://77=Tinta
                    AddRigaSummary(Properties.Testo.tinta + ": " + this.Rilievo.Tinta);
                    break;
                case 78://78=AltezzaChioma
                    AddRigaSummary(Utils.AddUM(Properties.Testo.altezza_chioma, UnitaDiMisuraBase.CENTIMETRI) + ": " + this.Rilievo.AltezzaChioma);
                    break;
                case 79://79=LarghezzaChioma
                    AddRigaSummary(Utils.AddUM(Properties.Testo.larghezza_chioma, UnitaDiMisuraBase.CENTIMETRI) + ": " + this.Rilievo.LarghezzaChioma);
                    break;
                case 80://80=DistanzaPianteSullaFila
                    AddRigaSummary(Utils.AddUM(Properties.Testo.distanza_piante_sulla_fila, UnitaDiMisuraBase.CENTIMETRI) + ": " + this.Rilievo.DistanzaPianteSullaFila);
                    break;
                case 81://81=SpaziVuoti
                    AddRigaSummary(Utils.AddUM(Properties.Testo.spazi_vuoti, UnitaDiMisuraBase.Kv) + ": " + this.Rilievo.SpaziVuoti);
                    break;
                case 82://82=FormaAllevamento
                    AddRigaSummary(Utils.AddUM(Properties.Testo.forma_allevamento, UnitaDiMisuraBase.Ki) + ": " + Rilievo.FormaAllevamento);
                    break;
                case 83://83=ValutazioneGlobaleVigneto
                    AddRigaSummary(Properties.Testo.valutazione_globale_vigneto + ": " + this.Rilievo.ValutazioneGlobaleVigneto);
                    break;
                case 84://84=TipiSensori
                    AddRigaSummary(Properties.Testo.sensori + ": " + this.Rilievo.Sensore);
                    break;
                case 85://85=TipoOrganismoUtile
                    AddRigaSummary(Properties.Testo.organismo_utile + ": " + this.Rilievo.TipoOrganismoUtile);
                    break;
                case 86://86=OperazioneEseguita
                    AddRigaSummary(Properties.Testo.operazione_eseguita + ": " + this.Rilievo.OperazioneEseguita);
                    break;
                case 87://87=Feromone
                    AddRigaSummary(Properties.Testo.tipo_feromone + ": " + this.Rilievo.TipoFeromone);
                    break;

                case 88://88=MorfologiaGrappolo
                    AddRigaSummary(Properties.Testo.morfologia_grappolo + ": " + this.Rilievo.MorfologiaGrappolo);
                    break;

                case 89://89=FertilitaCaratteristica
                    AddRigaSummary(Properties.Testo.fertilita_caratteristica + ": " + this.Rilievo.FertilitaCaratteristica);
                    break;

                // These indices are recognised but add no summary row.
                case 36://36=PesoMedioGrappoloPesato
                case 2://2=OrganoDaFare
                case 3://3=AvversitaDaFare
                case 24://24=IndiceSRTPerVite
                case 35://35=AltreAvversitaDaFare/AltreCarenzeDaFare
                    break;
                case 90://90=BBCH2
                    AddRigaSummary(Utils.AddUM(Properties.Testo.peso_medio_grappolo_pesato, UnitaDiMisuraBase.GRAMMI) + ": " + this.Rilievo.PesoMedioGrappoloPesato);
                    break;

            }

        }

        /// <summary>
        /// Adds the localized summary heading with the same white background and padding (30 left,
        /// 10 right, 4 top and bottom) as the data rows, so heading and rows line up.
        /// </summary>
        private void AddTitoloSummary()
        {
            this.ListaSummary.Children.Add(new ContentView
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(30, 4, 10, 4),
                Content = new Label { Text = Properties.Testo.summary }
            });
        }

        /// <summary>
        /// Appends one row to ListaSummary. Rows appear in call order, so the summary follows
        /// ascending template index and, within an index, the order of the calls in
        /// TemplateSummary.
        /// </summary>
        private void AddRigaSummary(string text)
        {
            this.ListaSummary.Children.Add(new ContentView
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(30, 4, 10, 4),
                Content = new Label { Text = text }
            });
        }


        /// <summary>
        /// Opens IA.CatturaFoto for this survey on top of this page, so going back returns here.
        /// </summary>
        private async Task BtnFoto_Click(object sender, EventArgs e)
        {
            IA.CatturaFoto cattura = new IA.CatturaFoto(Rilievo);
            await Navigation.PushAsync(cattura);
        }

        /// <summary>
        /// Refreshes the top toolbar each time the page appears, including on return from pushed
        /// pages and popups. Only on the first appearance, and only while the preference is unset,
        /// it shows the tutorial about pressing the position button.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ToolbarTop.RicaricaDati();

            if (FirstAppearing)
            {
                var nascondi_tutorial_premere_rileva_posizione = Preferences.Get(Pref.NASCONDI_TUTORIAL_PREMERE_RILEVA_POSIZIONE, false);
                if(!nascondi_tutorial_premere_rileva_posizione )
                {
                    var popup_message = new Popup.Message(null, Properties.Testo.tutorial_premere_rileva_posizione, Properties.Testo.non_mostrare_piu);
                    // The checkbox writes the preference on every change, so ticking it and then
                    // unticking it leaves the tutorial enabled again.
                    popup_message.OnCheckedChange += (object o, CheckedChangedEventArgs e) =>
                    {
                        Preferences.Set(Pref.NASCONDI_TUTORIAL_PREMERE_RILEVA_POSIZIONE, e.Value);
                    };

                    // The popup is pushed without awaiting, and the flag is cleared right away, so
                    // a quick second appearance cannot stack another tutorial.
                    this.Navigation.PushPopupAsync(popup_message);
                }

                FirstAppearing = false;
            }
        }

        /// <summary>
        /// Whenever the page is hidden, by going back, opening a pushed page or leaving to the
        /// root, the typed notes are copied into the survey. That is what lets the constructor
        /// restore them if the user goes back a step and returns.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Rilievo.NoteRilievo = TxtNote.Text;
        }
    }
}
