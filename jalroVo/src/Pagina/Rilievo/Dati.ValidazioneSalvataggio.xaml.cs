/*
 * Decides, from a per-survey template string, which controls of the Dati page are shown and
 * required. It also checks the entered survey data and copies the control values into Rilievo.
 * Each zero-based position of TipoRilievo.TemplateRilievo is tied to one control. A '1' makes that
 * control visible and required, a '2' makes it visible but optional, and any other character hides
 * it and clears its required flag. DatiValidi sets each control's flag from the template and
 * validates it in a fixed order, stopping at the first exception. SalvaDatiRilievo runs no checks:
 * it writes whatever the controls hold into Rilievo and then renumbers the rows of
 * Rilievo.Collezione.
 */
using System;
using _jalroVo.Lista;
using _jalroVo.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    public partial class Dati : ContentPage
    {
        /// <summary>
        /// Shows view only when the template character at index i is '1' or '2'. For example, with
        /// template "0210", index 1 ('2') and index 2 ('1') show their views, while index 0 ('0')
        /// and index 4 (past the end) hide them.
        /// </summary>
        public void TemplateVisibility(string template, int i, View view)
        {
            // A template shorter than the highest position is allowed: controls whose position it
            // lacks are hidden instead of causing an out-of-range error.
            if (i >= template.Length)
            {
                view.IsVisible = false;
                return;
            }
            // Both '1' and '2' mean visible here; the difference between them only matters to
            // TemplateValidate, which makes a control required for '1' alone.
            if (template[i] == '1' || template[i] == '2')
            {
                view.IsVisible = true;
                return;
            }
            // Every other character, including '0', hides the view.
            view.IsVisible = false;
        }
        /// <summary>
        /// Returns true when the page passes the checks that the current state calls for. Otherwise
        /// it shows a message through Utils.ShowMessage and returns false. There are two modes:
        /// with ChkAvversitaCarenzaAssente checked only the organ dropdown is checked, and
        /// otherwise every template-bound control is validated.
        /// </summary>
        public bool DatiValidi()
        {
            try
            {
                // In this mode the template is never read and no other control can block the
                // result, even if it holds invalid content.
                if (ChkAvversitaCarenzaAssente.IsChecked)
                {
                    // The organ must have a selection only while its dropdown is visible; a hidden
                    // dropdown with no selection still passes.
                    if (DDlOrganoRilevato.IsVisible)
                        if (DDlOrganoRilevato.SelectedItem == null)
                        {
                            // The message is the "value not selected" text from Testo, formatted
                            // with the organ label.
                            Utils.ShowMessage(Navigation, Testo.valore_non_selezionato.FormatWith(Testo.organo_rilevato));
                            return false;
                        }
                    return true;
                }

                // Read once so every check below uses the same template. Positions 0, 2, 3, 24, 27
                // to 36, 54 and 63 are not checked by this method.
                var template = TipoRilievo.TemplateRilievo;
                // Each call sets the control's Required flag from its template character and then
                // validates it. The first Validate that throws jumps to the catch block, so the
                // order of this list decides which error the user sees. Dropdowns, text fields and
                // date pickers are all handled through the same IViewWithLabel contract.
                TemplateValidate(template, 1, DDlStatoVegetativo);
                TemplateValidate(template, 4, DDlOrganoRilevato);
                TemplateValidate(template, 5, DDlAvversitaCarenza);
                TemplateValidate(template, 6, DDlEtaEpocaGenerazione);
                TemplateValidate(template, 7, DDlSporulazione);
                // Text fields follow the same rule as dropdowns: a '1' at their position makes an
                // empty entry fail their own Validate, as far as that method enforces Required.
                TemplateValidate(template, 8, TxtNrOrganiControllati);
                TemplateValidate(template, 9, TxtDiffusionePerc);
                TemplateValidate(template, 10, TxtIntensitaPerc);
                TemplateValidate(template, 11, TxtMediaFormeMobiliONidi);
                TemplateValidate(template, 12, TxtCodiceTrappolaStrumento);
                TemplateValidate(template, 13, TxtCattureTrappola);
                TemplateValidate(template, 14, DDlDistribuzioneVigneto);
                TemplateValidate(template, 15, DDlDistribuzioneVite);
                // The four sample controls share position 16 and are only flagged and validated
                // when a sample is requested. When ChkCampione is unchecked they keep whatever
                // Required state they already had and are not validated at all.
                if (ChkCampione.IsChecked)
                {
                    TemplateValidate(template, 16, TxtCodiceCampione);
                    TemplateValidate(template, 16, DDlTipoCampione);
                    TemplateValidate(template, 16, DDlMotivoCampione);
                    TemplateValidate(template, 16, TxtNoteCampione);
                }
                TemplateValidate(template, 17, TxtNrGemmeVite);
                TemplateValidate(template, 18, TxtNrGermogliVite);
                TemplateValidate(template, 19, TxtNrGrappoliVite);
                TemplateValidate(template, 20, TxtLunghezzaGermogliMediaPerVite);
                TemplateValidate(template, 21, TxtPesoMedioDiPotaturaPerVite);
                TemplateValidate(template, 22, TxtSFEPerVite);
                TemplateValidate(template, 23, TxtPercGrappoliEspostiPerVite);
                TemplateValidate(template, 25, TxtPotenzialeIdricoMpaPerVite);
                TemplateValidate(template, 26, TxtPesoMedioGrappoli);
                TemplateValidate(template, 37, TxtPercFallanze);
                TemplateValidate(template, 9, TxtDiffusionePerc);
                TemplateValidate(template, 10, TxtIntensitaPerc);
                TemplateValidate(template, 23, TxtPercGrappoliEspostiPerVite);
                TemplateValidate(template, 37, TxtPercFallanze);
                TemplateValidate(template, 38, DDlBBCH);
                TemplateValidate(template, 39, DDlFaseDiSviluppo);
                TemplateValidate(template, 40, DDlTipoDiGestioneTraLeFile);
                TemplateValidate(template, 41, DDlTipoDiGestioneSottoLeFile);
                TemplateValidate(template, 42, DDlOrigineInerbimento);
                TemplateValidate(template, 43, DDlMotivoLavorazioni);
                TemplateValidate(template, 44, DDlCoperturaVegetaleSuolo);
                TemplateValidate(template, 45, DDlUltimaOperazioneEseguita);
                // The date picker takes part through the same interface, so its requirement also
                // comes from the template.
                TemplateValidate(template, 46, PikDataOperazione);
                TemplateValidate(template, 47, DDlSpeciePresenti);
                TemplateValidate(template, 48, DDlDiversitaDiSpecie);
                TemplateValidate(template, 49, TxtCoperturaDelSuolo);
                TemplateValidate(template, 50, TxtAltezzaCoticoErboso);
                TemplateValidate(template, 51, TxtPercSpecieInFioritura);
                TemplateValidate(template, 52, TxtProfonditaDellaLavorazione);
                TemplateValidate(template, 53, DDlZollositaSuperficiale);
                TemplateValidate(template, 55, DDlEfficaciaDellaLavorazione);
                TemplateValidate(template, 56, DDlStrutturaSuolo);
                TemplateValidate(template, 57, DDlColoreSuolo);
                TemplateValidate(template, 58, DDlPietrositaSuolo);
                TemplateValidate(template, 59, DDlRistagnoIdricoSuolo);
                TemplateValidate(template, 60, TxtSpecieIndicatriciSuolo);
                TemplateValidate(template, 61, DDlTessituraSuolo);
                TemplateValidate(template, 62, DDlProfonditaSuolo);
                TemplateValidate(template, 64, DDlFertilitaComplessivaSuolo);
                TemplateValidate(template, 65, DDlBiodiversitaMicrobiomaSuolo);
                TemplateValidate(template, 66, DDlMaturitaTecnologicaDellaBacca);
                TemplateValidate(template, 67, DDlMaturitaAromaticaDellaPolpa);
                TemplateValidate(template, 68, DDlMaturitaDellaBuccia);
                TemplateValidate(template, 69, DDlMaturitaDeiVinaccioli);
                TemplateValidate(template, 70, DDlValutazioneStatoIdrico);
                TemplateValidate(template, 71, PikDataDiVendemmia);
                TemplateValidate(template, 72, TxtProduzioneTotaleDelVigneto);
                TemplateValidate(template, 73, TxtZuccheri);
                TemplateValidate(template, 74, TxtAciditaTotale);
                TemplateValidate(template, 75, TxtPH);
                TemplateValidate(template, 76, TxtAcMalico);
                TemplateValidate(template, 77, TxtTinta);
                TemplateValidate(template, 78, TxtAltezzaChioma);
                TemplateValidate(template, 79, TxtLarghezzaChioma);
                TemplateValidate(template, 80, TxtDistanzaPianteSullaFila);
                TemplateValidate(template, 81, TxtSpaziVuoti);
                TemplateValidate(template, 82, TxtFormaAllevamento);
                TemplateValidate(template, 83, TxtValutazioneGlobaleVigneto);
                TemplateValidate(template, 84, DDlSensore);
                TemplateValidate(template, 85, DDlTipoOrganismoUtile);
                TemplateValidate(template, 86, DDlOperazioneEseguita);
                TemplateValidate(template, 87, DDlTipoFeromone);
                TemplateValidate(template, 88, DDlMorfologiaGrappolo);
                TemplateValidate(template, 89, TxtFertilitaCaratteristica);
                TemplateValidate(template, 90, TxtPesoMedioGrappoloPesato);

                // Validated a second time without Required being touched, so it keeps the flag set
                // from position 83. If the template is shorter than 84 characters, the flag is
                // whatever it was before this method ran.
                TxtValutazioneGlobaleVigneto.Validate();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception raised in the try block is reported with its Message and turned
                // into false rather than thrown to the caller, whether it comes from Validate, the
                // template or the controls.
                Utils.ShowMessage(Navigation, ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Sets Required to true only for a '1' at index i; a '2' or any other character sets it to
        /// false, yet the control is still validated. For example, with template "01", index 1
        /// gives Required = true, index 0 gives Required = false, and index 5 returns before
        /// touching the control.
        /// </summary>
        public void TemplateValidate(string template, int i, Custom.IViewWithLabel view)
        {
            // Past the end of the template nothing changes: Required keeps its previous value and
            // Validate is not called, so that control can never fail here.
            if (i >= template.Length)
            {
                return;
            }
            // Required is assigned before Validate so the check runs against the requirement for
            // the current template and not the one left by an earlier survey type.
            view.Required = template[i] == '1';
            view?.Validate();
        }
        /// <summary>
        /// Copies the current control values into Rilievo in three passes: the selected lookup
        /// models, their Ids, and then the typed scalar values. It performs no validation of its
        /// own and does not look at visibility or the template, so hidden controls still contribute
        /// whatever they hold.
        /// </summary>
        public void SalvaDatiRilievo()
        {
            // The 'as' cast gives null both when nothing is selected and when the selected item is
            // not a Riga of the expected model type. Each of these properties therefore ends up as
            // either the chosen model or null.
            Rilievo.AvversitaCarenza = (DDlAvversitaCarenza.SelectedItem as Riga<AvversitaCarenza>)?.Model;
            Rilievo.StatoVegetativo = (DDlStatoVegetativo.SelectedItem as Riga<StatoVegetativo>)?.Model;
            Rilievo.BBCH = (DDlBBCH.SelectedItem as Riga<BBCH>)?.Model;
            Rilievo.Organo = (DDlOrganoRilevato.SelectedItem as Riga<Organo>)?.Model;
            Rilievo.EtaEpocaGenerazione = (DDlEtaEpocaGenerazione.SelectedItem as Riga<EtaEpocaGenerazione>)?.Model;
            Rilievo.Sporulazione = (DDlSporulazione.SelectedItem as Riga<Sporulazione>)?.Model;
            Rilievo.DistribuzioneVigneto = (DDlDistribuzioneVigneto.SelectedItem as Riga<DistribuzioneVigneto>)?.Model;
            Rilievo.DistribuzioneVite = (DDlDistribuzioneVite.SelectedItem as Riga<DistribuzioneVite>)?.Model;
            Rilievo.TipoCampione = (DDlTipoCampione.SelectedItem as Riga<TipoCampione>)?.Model;
            Rilievo.MotivoCampione = (DDlMotivoCampione.SelectedItem as Riga<MotivoCampione>)?.Model;
            Rilievo.FaseDiSviluppo = (DDlFaseDiSviluppo.SelectedItem as Riga<FaseDiSviluppo>)?.Model;
            // Both row-management dropdowns use Riga<TipoGestioneSuolo>, so they draw from the
            // same model type while being stored in separate properties.
            Rilievo.TipoDiGestioneTraLeFile = (DDlTipoDiGestioneTraLeFile.SelectedItem as Riga<TipoGestioneSuolo>)?.Model;
            Rilievo.TipoDiGestioneSottoLeFile = (DDlTipoDiGestioneSottoLeFile.SelectedItem as Riga<TipoGestioneSuolo>)?.Model;
            Rilievo.OrigineInerbimento = (DDlOrigineInerbimento.SelectedItem as Riga<OrigineInerbimento>)?.Model;
            Rilievo.MotivoLavorazione = (DDlMotivoLavorazioni.SelectedItem as Riga<MotivoLavorazione>)?.Model;
            Rilievo.CoperturaVegetaleSuolo = (DDlCoperturaVegetaleSuolo.SelectedItem as Riga<CoperturaVegetaleSuolo>)?.Model;
            Rilievo.UltimaOperazioneEseguita = (DDlUltimaOperazioneEseguita.SelectedItem as Riga<UltimaOperazioneEseguita>)?.Model;
            Rilievo.SpeciePresenti = (DDlSpeciePresenti.SelectedItem as Riga<SpeciePresenti>)?.Model;
            Rilievo.DiversitaDiSpecie = (DDlDiversitaDiSpecie.SelectedItem as Riga<DiversitaDiSpecie>)?.Model;
            Rilievo.ZollositaPercentuale = (DDlZollositaSuperficiale.SelectedItem as Riga<ZollositaPercentuale>)?.Model;
            Rilievo.EfficaciaDellaLavorazione = (DDlEfficaciaDellaLavorazione.SelectedItem as Riga<EfficaciaDellaLavorazione>)?.Model;
            Rilievo.StrutturaSuolo = (DDlStrutturaSuolo.SelectedItem as Riga<StrutturaSuolo>)?.Model;
            Rilievo.ColoreSuolo = (DDlColoreSuolo.SelectedItem as Riga<ColoreSuolo>)?.Model;
            Rilievo.PietrositaSuolo = (DDlPietrositaSuolo.SelectedItem as Riga<PietrositaSuolo>)?.Model;
            Rilievo.RistagnoIdricoSuolo = (DDlRistagnoIdricoSuolo.SelectedItem as Riga<RistagnoIdricoSuolo>)?.Model;
            Rilievo.TessituraSuolo = (DDlTessituraSuolo.SelectedItem as Riga<TessituraSuolo>)?.Model;
            Rilievo.ProfonditaSuolo = (DDlProfonditaSuolo.SelectedItem as Riga<ProfonditaSuolo>)?.Model;
            Rilievo.FertilitaComplessivaSuolo = (DDlFertilitaComplessivaSuolo.SelectedItem as Riga<FertilitaComplessivaSuolo>)?.Model;
            Rilievo.BiodiversitaMicrobiomaSuolo = (DDlBiodiversitaMicrobiomaSuolo.SelectedItem as Riga<BiodiversitaMicrobiomaSuolo>)?.Model;
            Rilievo.MaturitaTecnologicaDellaBacca = (DDlMaturitaTecnologicaDellaBacca.SelectedItem as Riga<MaturitaTecnologicaDellaBacca>)?.Model;
            Rilievo.MaturitaAromaticaDellaPolpa = (DDlMaturitaAromaticaDellaPolpa.SelectedItem as Riga<MaturitaAromaticaDellaPolpa>)?.Model;
            Rilievo.MaturitaDellaBuccia = (DDlMaturitaDellaBuccia.SelectedItem as Riga<MaturitaDellaBuccia>)?.Model;
            Rilievo.MaturitaDeiVinaccioli = (DDlMaturitaDeiVinaccioli.SelectedItem as Riga<MaturitaDeiVinaccioli>)?.Model;
            Rilievo.ValutazioneStatoIdrico = (DDlValutazioneStatoIdrico.SelectedItem as Riga<ValutazioneStatoIdrico>)?.Model;
            Rilievo.Sensore = (DDlSensore.SelectedItem as Riga<Sensore>)?.Model;
            Rilievo.TipoOrganismoUtile = (DDlTipoOrganismoUtile.SelectedItem as Riga<TipoOrganismoUtile>)?.Model;
            Rilievo.OperazioneEseguita = (DDlOperazioneEseguita.SelectedItem as Riga<OperazioneEseguita>)?.Model;
            Rilievo.TipoFeromone = (DDlTipoFeromone.SelectedItem as Riga<TipoFeromone>)?.Model;
            Rilievo.MorfologiaGrappolo = (DDlMorfologiaGrappolo.SelectedItem as Riga<MorfologiaGrappolo>)?.Model;

            // This pass reads the models assigned just above, so it must come after them. A null
            // model gives a null Id, so clearing a dropdown also clears its stored Id.
            Rilievo.IdAvversitaCarenza = Rilievo.AvversitaCarenza?.Id;
            Rilievo.IdStatoVegetativo = Rilievo.StatoVegetativo?.Id;
            Rilievo.IdBBCH = Rilievo.BBCH?.Id;
            Rilievo.IdOrgano = Rilievo.Organo?.Id;
            Rilievo.IdEtaEpocaGenerazione = Rilievo.EtaEpocaGenerazione?.Id;
            Rilievo.IdSporulazione = Rilievo.Sporulazione?.Id;
            Rilievo.IdDistribuzioneVigneto = Rilievo.DistribuzioneVigneto?.Id;
            Rilievo.IdDistribuuzioneVite = Rilievo.DistribuzioneVite?.Id;
            Rilievo.IdTipoCampione = Rilievo.TipoCampione?.Id;
            Rilievo.IdMotivoCampione = Rilievo.MotivoCampione?.Id;
            Rilievo.IdFaseDiSviluppo = Rilievo.FaseDiSviluppo?.Id;
            Rilievo.IdTipoDiGestioneTraLeFile = Rilievo.TipoDiGestioneTraLeFile?.Id;
            Rilievo.IdTipoDiGestioneSottoLeFile = Rilievo.TipoDiGestioneSottoLeFile?.Id;
            Rilievo.IdOrigineInerbimento = Rilievo.OrigineInerbimento?.Id;
            Rilievo.IdMotivoLavorazione = Rilievo.MotivoLavorazione?.Id;
            Rilievo.IdCoperturaVegetaleSuolo = Rilievo.CoperturaVegetaleSuolo?.Id;
            Rilievo.IdUltimaOperazioneEseguita = Rilievo.UltimaOperazioneEseguita?.Id;
            Rilievo.IdSpeciePresenti = Rilievo.SpeciePresenti?.Id;
            Rilievo.IdDiversitaDiSpecie = Rilievo.DiversitaDiSpecie?.Id;
            Rilievo.IdZollositaPercentuale = Rilievo.ZollositaPercentuale?.Id;
            Rilievo.IdEfficaciaDellaLavorazione = Rilievo.EfficaciaDellaLavorazione?.Id;
            Rilievo.IdStrutturaSuolo = Rilievo.StrutturaSuolo?.Id;
            Rilievo.IdColoreSuolo = Rilievo.ColoreSuolo?.Id;
            Rilievo.IdPietrositaSuolo = Rilievo.PietrositaSuolo?.Id;
            Rilievo.IdRistagnoIdricoSuolo = Rilievo.RistagnoIdricoSuolo?.Id;
            Rilievo.IdTessituraSuolo = Rilievo.TessituraSuolo?.Id;
            Rilievo.IdProfonditaSuolo = Rilievo.ProfonditaSuolo?.Id;
            Rilievo.IdFertilitaComplessivaSuolo = Rilievo.FertilitaComplessivaSuolo?.Id;
            Rilievo.IdBiodiversitaMicrobiomaSuolo = Rilievo.BiodiversitaMicrobiomaSuolo?.Id;
            Rilievo.IdMaturitaTecnologicaDellaBacca = Rilievo.MaturitaTecnologicaDellaBacca?.Id;
            Rilievo.IdMaturitaAromaticaDellaPolpa = Rilievo.MaturitaAromaticaDellaPolpa?.Id;
            Rilievo.IdMaturitaDellaBuccia = Rilievo.MaturitaDellaBuccia?.Id;
            Rilievo.IdMaturitaDeiVinaccioli = Rilievo.MaturitaDeiVinaccioli?.Id;
            Rilievo.IdValutazioneStatoIdrico = Rilievo.ValutazioneStatoIdrico?.Id;
            Rilievo.IdSensore = Rilievo.Sensore?.Id;
            Rilievo.IdTipoOrganismoUtile = Rilievo.TipoOrganismoUtile?.Id;
            Rilievo.IdOperazioneEseguita = Rilievo.OperazioneEseguita?.Id;
            Rilievo.IdTipoFeromone = Rilievo.TipoFeromone?.Id;
            Rilievo.IdMorfologiaGrappolo = Rilievo.MorfologiaGrappolo?.Id;

            // Stores the checked state of ChkAvversitaCarenzaAssente as it stands.
            Rilievo.PresenzaAvversitaCarenza = ChkAvversitaCarenzaAssente.IsChecked;
            // From here each field's type follows the conversion used: ToInt for counts and the
            // overall score, ToDecimal for measures and percentages, ToText for codes and notes,
            // and ToBool for checkboxes.
            Rilievo.NrOrganiControllati = TxtNrOrganiControllati.ToInt();
            Rilievo.PercDiffusione = TxtDiffusionePerc.ToDecimal();
            Rilievo.PercIntensita = TxtIntensitaPerc.ToDecimal();
            Rilievo.NrFormeMobiliNidi = TxtMediaFormeMobiliONidi.ToDecimal();
            Rilievo.CodTrappolaStrumento = TxtCodiceTrappolaStrumento.ToText();
            Rilievo.CatturePerTrappola = TxtCattureTrappola.ToDecimal();
            // ToBool returns a nullable result, which the ?? operator needs. RichiestoCampione
            // turns an unset value into false, while the checkbox fields further down keep the
            // nullable result as it is.
            Rilievo.RichiestoCampione = ChkCampione.ToBool() ?? false;
            // The sample code and notes are copied even when ChkCampione is unchecked and their
            // validation was skipped.
            Rilievo.CodCampione = TxtCodiceCampione.ToText();
            Rilievo.NoteCampione = TxtNoteCampione.ToText();
            Rilievo.NrGemmePerVite = TxtNrGemmeVite.ToDecimal();
            Rilievo.NrGermogliPerVite = TxtNrGermogliVite.ToDecimal();
            Rilievo.NrGrappoliPerVite = TxtNrGrappoliVite.ToDecimal();
            Rilievo.LungMediaGermogliPerVite = TxtLunghezzaGermogliMediaPerVite.ToDecimal();
            Rilievo.PesoLegnoPotaturaPerVite = TxtPesoMedioDiPotaturaPerVite.ToDecimal();
            Rilievo.SFEPerVite = TxtSFEPerVite.ToDecimal();
            Rilievo.PercGrappoliEspostiPerVite = TxtPercGrappoliEspostiPerVite.ToDecimal();
            Rilievo.PotenzialeIdricoPerVite = TxtPotenzialeIdricoMpaPerVite.ToDecimal();
            Rilievo.PesoMedioGrappolo = TxtPesoMedioGrappoli.ToDecimal();
            // The deficiency checkboxes are saved one by one, whatever the state of
            // ChkAvversitaCarenzaAssente.
            Rilievo.Azoto = ChkAzoto.ToBool();
            Rilievo.Boro = ChkBoro.ToBool();
            Rilievo.Ferro = ChkFerro.ToBool();
            Rilievo.Magnesio = ChkMagnesio.ToBool();
            Rilievo.Manganese = ChkManganese.ToBool();
            Rilievo.Potassio = ChkPotassio.ToBool();
            Rilievo.AltraCarenza = ChkAltraAvversita.ToBool();
            Rilievo.NoteCarenza = TxtNoteAvversitaCarenza.ToText();
            Rilievo.PercFallanze = TxtPercFallanze.ToDecimal();
            Rilievo.Zuccheri = TxtZuccheri.ToDecimal();
            Rilievo.AciditaTotale = TxtAciditaTotale.ToDecimal();
            Rilievo.PH = TxtPH.ToDecimal();
            Rilievo.AcMalico = TxtAcMalico.ToDecimal();
            Rilievo.Tinta = TxtTinta.ToDecimal();
            Rilievo.AltezzaChioma = TxtAltezzaChioma.ToDecimal();
            Rilievo.LarghezzaChioma = TxtLarghezzaChioma.ToDecimal();
            Rilievo.DistanzaPianteSullaFila = TxtDistanzaPianteSullaFila.ToDecimal();
            Rilievo.SpaziVuoti = TxtSpaziVuoti.ToDecimal();
            Rilievo.FormaAllevamento = TxtFormaAllevamento.ToDecimal();
            // Stored through ToInt, matching the integer conversion used for the organ count.
            Rilievo.ValutazioneGlobaleVigneto = TxtValutazioneGlobaleVigneto.ToInt();
            Rilievo.ProduzioneStimataPerCeppo = TxtProduzioneStimataPerCeppo.ToDecimal();
            // Date pickers expose their value through Data, which is copied as it is.
            Rilievo.DataOperazione = PikDataOperazione.Data;
            Rilievo.DataDiVendemmia = PikDataDiVendemmia.Data;
            Rilievo.ProfonditaDellaLavorazione = TxtProfonditaDellaLavorazione.ToDecimal();
            Rilievo.RivoltamentoZolla = ChkRivoltamentoZolla.ToBool();
            Rilievo.CoperturaDelSuolo = TxtCoperturaDelSuolo.ToDecimal();
            Rilievo.AltezzaCoticoErboso = TxtAltezzaCoticoErboso.ToDecimal();
            Rilievo.PercSpecieInFioritura = TxtPercSpecieInFioritura.ToDecimal();
            Rilievo.SpecieIndicatriciSuolo = TxtSpecieIndicatriciSuolo.ToText();
            Rilievo.PresenzaDiCarreggiate = ChkPresenzaDiCarreggiate.ToBool();
            Rilievo.ProduzioneTotaleDelVigneto = TxtProduzioneTotaleDelVigneto.ToDecimal();
            Rilievo.FertilitaCaratteristica = TxtFertilitaCaratteristica.ToDecimal();
            Rilievo.PesoMedioGrappoloPesato = TxtPesoMedioGrappoloPesato.ToDecimal();

            // Renumbers the collection rows 1-based in list order, so three rows get IdRow 1, 2
            // and 3. Any earlier numbering is overwritten, and an empty collection leaves nothing
            // to do.
            for (var i = 0; i < Rilievo.Collezione.Count; i++)
            {
                Rilievo.Collezione[i].IdRow = i + 1;
            }
        }
    }
}
