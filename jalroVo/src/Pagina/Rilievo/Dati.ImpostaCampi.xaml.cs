/*
 * Prepares the survey data-entry page. It first reads the lookup tables from the local SQLite
 * database into the page's lists and binds those lists to the pickers. It then sets the labels
 * from the text resources, with some labels chosen by survey type, and shows or hides each field
 * according to the survey type's template. Once visibility is settled, it refills the organ list,
 * fires two change handlers to refresh dependent fields, and copies fertility and bunch weight
 * from the vineyard before recomputing the estimates. The later steps read the IsVisible values
 * set earlier, so the order of the sections matters.
 */
using _jalroVo.Lista;
using _jalroVo.Popup;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dati : ContentPage
    {
        /// <summary>
        /// Runs the whole setup in one pass against the current TipoRilievo, Luogo and Rilievo.
        /// Calling it again reloads every list and reapplies all titles and visibility. Selections
        /// in the organ picker are cleared each time.
        /// </summary>
        public void ImpostaCampi()
        {
            // A single try covers the whole method, so an exception at any step skips every step
            // after it. The page keeps whatever lists, titles and visibility were already applied.
            try
            {
                // The connection is disposed at the end of this block, so every query inside ends
                // in ToList to read its rows while the connection is still open. The bindings
                // further down only use the filled lists and need no connection.
                using (var Connection = App.DBConnect())
                {
                    // RELOAD LISTE
                    ListaStatoVegetativo.Reload(Connection.Table<StatoVegetativo>().ToList());
                    // Each Reload call refills an existing list object that the page already owns.
                    // The same objects are bound as ItemsSource further down, so the pickers show
                    // whatever these calls load.
                    ListaBBCH.Reload(Connection.Table<BBCH>().ToList());
                    ListaOrgano.Reload(Connection.Table<Organo>().ToList());
                    // Only the sporulation rows whose IdTipoRilievo matches the current survey
                    // type are loaded. A survey type with no matching rows leaves this picker with
                    // an empty list.
                    ListaSporulazione.Reload(Connection.Table<Sporulazione>().Where(x => x.IdTipoRilievo == TipoRilievo.Id).ToList());
                    ListaDistribuzioneVigneto.Reload(Connection.Table<DistribuzioneVigneto>().ToList());
                    ListaDistribuzioneVite.Reload(Connection.Table<DistribuzioneVite>().ToList());
                    ListaTipoCampione.Reload(Connection.Table<TipoCampione>().ToList());
                    ListaMotivoCampione.Reload(Connection.Table<MotivoCampione>().ToList());
                    ListaValutazioneStatoIdrico.Reload(Connection.Table<ValutazioneStatoIdrico>().ToList());
                    // Like most tables here, this one is loaded without a filter, so the picker
                    // offers every row stored in the table.
                    ListaFaseDiSviluppo.Reload(Connection.Table<FaseDiSviluppo>().ToList());
                    ListaSpecieIndicatriciSuolo.Reload(Connection.Table<SpecieIndicatriciSuolo>().ToList());
                    // Interrow and under-row management read the same table into two separate
                    // lists. Each picker therefore keeps its own item source and its own
                    // selection.
                    ListaTipoDiGestioneTraLeFile.Reload(Connection.Table<TipoGestioneSuolo>().ToList());
                    ListaTipoDiGestioneSottoLeFile.Reload(Connection.Table<TipoGestioneSuolo>().ToList());
                    ListaOrigineInerbimento.Reload(Connection.Table<OrigineInerbimento>().ToList());
                    ListaMotivoLavorazione.Reload(Connection.Table<MotivoLavorazione>().ToList());
                    ListaCoperturaVegetaleSuolo.Reload(Connection.Table<CoperturaVegetaleSuolo>().ToList());
                    ListaUltimaOperazioneEseguita.Reload(Connection.Table<UltimaOperazioneEseguita>().ToList());
                    // These soil, vegetation and ripening lookups are all full-table loads with no
                    // survey-type filter.
                    ListaSpeciePresenti.Reload(Connection.Table<SpeciePresenti>().ToList());
                    ListaDiversitaDiSpecie.Reload(Connection.Table<DiversitaDiSpecie>().ToList());
                    ListaZollositaSuperficiale.Reload(Connection.Table<ZollositaPercentuale>().ToList());
                    ListaEfficaciaDellaLavorazione.Reload(Connection.Table<EfficaciaDellaLavorazione>().ToList());
                    ListaStrutturaSuolo.Reload(Connection.Table<StrutturaSuolo>().ToList());
                    ListaColoreSuolo.Reload(Connection.Table<ColoreSuolo>().ToList());
                    ListaPietrositaSuolo.Reload(Connection.Table<PietrositaSuolo>().ToList());
                    ListaRistagnoIdricoSuolo.Reload(Connection.Table<RistagnoIdricoSuolo>().ToList());
                    ListaTessituraSuolo.Reload(Connection.Table<TessituraSuolo>().ToList());
                    ListaProfonditaSuolo.Reload(Connection.Table<ProfonditaSuolo>().ToList());
                    ListaFertilitaComplessivaSuolo.Reload(Connection.Table<FertilitaComplessivaSuolo>().ToList());
                    ListaBiodiversitaMicrobiomaSuolo.Reload(Connection.Table<BiodiversitaMicrobiomaSuolo>().ToList());
                    ListaMaturitaTecnologicaDellaBacca.Reload(Connection.Table<MaturitaTecnologicaDellaBacca>().ToList());
                    ListaMaturitaAromaticaDellaPolpa.Reload(Connection.Table<MaturitaAromaticaDellaPolpa>().ToList());
                    ListaMaturitaDellaBuccia.Reload(Connection.Table<MaturitaDellaBuccia>().ToList());
                    ListaMaturitaDeiVinaccioli.Reload(Connection.Table<MaturitaDeiVinaccioli>().ToList());
                    // Sensors and beneficial-organism types are loaded whole. Performed
                    // operations, below, are filtered by survey type.
                    ListaSensore.Reload(Connection.Table<Sensore>().ToList());
                    ListaTipoOrganismoUtile.Reload(Connection.Table<TipoOrganismoUtile>().ToList());
                    // As with sporulation, only operations tied to the current survey type are
                    // offered.
                    ListaOperazioneEseguita.Reload(Connection.Table<OperazioneEseguita>().Where(x => x.IdTipoRilievo == TipoRilievo.Id).ToList());
                    ListaTipoFeromone.Reload(Connection.Table<TipoFeromone>().ToList());
                    ListaMorfologiaGrappolo.Reload(Connection.Table<MorfologiaGrappolo>().ToList());
                    // This list comes from Common.GetAvversitaCarenze rather than from this
                    // connection, and it is keyed by the survey type id.
                    ListaAvversitaCarenze.Reload(Common.GetAvversitaCarenze(TipoRilievo.Id));
                    // The age, epoch or generation entries are filtered by survey type. Their
                    // picker title is chosen per survey type further down.
                    ListaEtaEpocaGenerazione.Reload(Connection.Table<EtaEpocaGenerazione>().Where(x => x.IdTipoRilievo == TipoRilievo.Id).ToList());

                    // When Luogo.Vigneto is null, the lifted comparison null > 0 is false, so the
                    // else branch runs. The same happens for a vineyard with Id 0. For example,
                    // with a vineyard of Id 12 only the trap codes registered to vineyard 12 are
                    // offered. With no vineyard, every trap code in the table is offered. Only the
                    // CodiceTrappola strings are loaded, not whole trap rows.
                    if (Luogo.Vigneto?.Id > 0)
                        ListaCodiciTrappole.Reload(Connection.Table<Trappola>().Where(x => x.IdVigneto == Luogo.Vigneto.Id).Select(x => x.CodiceTrappola).ToList());
                    else
                        ListaCodiciTrappole.Reload(Connection.Table<Trappola>().Select(x => x.CodiceTrappola).ToList());
                }

                // SETTAGGIO DATA SOURCE
                DDlAvversitaCarenza.ItemsSource = ListaAvversitaCarenze;
                // The bindings point each picker at the list objects filled above. A later Reload
                // on one of these lists, as done for ListaOrgano, changes what the bound picker is
                // given without rebinding.
                DDlEtaEpocaGenerazione.ItemsSource = ListaEtaEpocaGenerazione;
                DDlBBCH.ItemsSource = ListaBBCH;
                DDlStatoVegetativo.ItemsSource = ListaStatoVegetativo;
                DDlOrganoRilevato.ItemsSource = ListaOrgano;
                DDlSporulazione.ItemsSource = ListaSporulazione;
                DDlDistribuzioneVigneto.ItemsSource = ListaDistribuzioneVigneto;
                DDlDistribuzioneVite.ItemsSource = ListaDistribuzioneVite;
                DDlTipoCampione.ItemsSource = ListaTipoCampione;
                DDlMotivoCampione.ItemsSource = ListaMotivoCampione;
                // The trap code field is bound to a list of plain code strings, unlike the
                // pickers, which receive entity lists.
                TxtCodiceTrappolaStrumento.ItemsSource = ListaCodiciTrappole;
                DDlFaseDiSviluppo.ItemsSource = ListaFaseDiSviluppo;
                DDlValutazioneStatoIdrico.ItemsSource = ListaValutazioneStatoIdrico;
                // The two soil-management pickers get the two distinct lists loaded from the same
                // table.
                DDlTipoDiGestioneTraLeFile.ItemsSource = ListaTipoDiGestioneTraLeFile;
                DDlTipoDiGestioneSottoLeFile.ItemsSource = ListaTipoDiGestioneSottoLeFile;
                DDlOrigineInerbimento.ItemsSource = ListaOrigineInerbimento;
                DDlMotivoLavorazioni.ItemsSource = ListaMotivoLavorazione;
                DDlCoperturaVegetaleSuolo.ItemsSource = ListaCoperturaVegetaleSuolo;
                DDlUltimaOperazioneEseguita.ItemsSource = ListaUltimaOperazioneEseguita;
                DDlSpeciePresenti.ItemsSource = ListaSpeciePresenti;
                DDlDiversitaDiSpecie.ItemsSource = ListaDiversitaDiSpecie;
                DDlZollositaSuperficiale.ItemsSource = ListaZollositaSuperficiale;
                DDlEfficaciaDellaLavorazione.ItemsSource = ListaEfficaciaDellaLavorazione;
                DDlStrutturaSuolo.ItemsSource = ListaStrutturaSuolo;
                DDlColoreSuolo.ItemsSource = ListaColoreSuolo;
                DDlPietrositaSuolo.ItemsSource = ListaPietrositaSuolo;
                DDlRistagnoIdricoSuolo.ItemsSource = ListaRistagnoIdricoSuolo;
                DDlTessituraSuolo.ItemsSource = ListaTessituraSuolo;
                DDlProfonditaSuolo.ItemsSource = ListaProfonditaSuolo;
                DDlFertilitaComplessivaSuolo.ItemsSource = ListaFertilitaComplessivaSuolo;
                DDlBiodiversitaMicrobiomaSuolo.ItemsSource = ListaBiodiversitaMicrobiomaSuolo;
                DDlMaturitaTecnologicaDellaBacca.ItemsSource = ListaMaturitaTecnologicaDellaBacca;
                DDlMaturitaAromaticaDellaPolpa.ItemsSource = ListaMaturitaAromaticaDellaPolpa;
                DDlMaturitaDellaBuccia.ItemsSource = ListaMaturitaDellaBuccia;
                DDlMaturitaDeiVinaccioli.ItemsSource = ListaMaturitaDeiVinaccioli;
                DDlSensore.ItemsSource = ListaSensore;
                DDlTipoOrganismoUtile.ItemsSource = ListaTipoOrganismoUtile;
                DDlOperazioneEseguita.ItemsSource = ListaOperazioneEseguita;
                DDlTipoFeromone.ItemsSource = ListaTipoFeromone;
                // This is the last binding. All pickers are bound before any title or visibility
                // is set.
                DDlMorfologiaGrappolo.ItemsSource = ListaMorfologiaGrappolo;

                // SETTAGGIO TITOLI
                DDlFaseDiSviluppo.Title = Properties.Testo.fase_di_sviluppo;
                // The same four controls are relabelled for three cases: beneficial organisms,
                // nutritional state and deficiencies, and every other survey type. Only the
                // checkbox text, picker title, notes title and other-entry text change. The
                // controls themselves stay the same.
                if (TipoRilievo.Id == (int)TipoRilievo.Enum.ORGANISMI_UTILI)
                {
                    // For beneficial-organism surveys, the notes title and the other-entry text
                    // reuse the adversity wording, matching the default branch.
                    ChkAvversitaCarenzaAssente.Text = Properties.Testo.organismi_utili_assenti;
                    DDlAvversitaCarenza.Title = Properties.Testo.specifica_organismo;
                    TxtNoteAvversitaCarenza.Title = Properties.Testo.note_avversita;
                    ChkAltraAvversita.Text = Properties.Testo.altra_avversita;
                }
                else if (TipoRilievo.Id == (int)TipoRilievo.Enum.STATO_NUTRIZIONALE_E_CARENZE)
                {
                    // For nutrition surveys, every label switches to deficiency wording.
                    ChkAvversitaCarenzaAssente.Text = Properties.Testo.carenza_assente;
                    DDlAvversitaCarenza.Title = Properties.Testo.carenza;
                    TxtNoteAvversitaCarenza.Title = Properties.Testo.note_carenza;
                    ChkAltraAvversita.Text = Properties.Testo.altra_carenza;
                }
                else
                {
                    // Any survey type not matched above gets the adversity wording.
                    ChkAvversitaCarenzaAssente.Text = Properties.Testo.avversita_assente;
                    DDlAvversitaCarenza.Title = Properties.Testo.specifica_avversita;
                    TxtNoteAvversitaCarenza.Title = Properties.Testo.note_avversita;
                    ChkAltraAvversita.Text = Properties.Testo.altra_avversita;
                }
                // With trap monitoring, the age, epoch or generation picker is labelled as the
                // monitoring reason. Every other type keeps the age, epoch or generation label.
                if (TipoRilievo.Id == (int)TipoRilievo.Enum.MONITORAGGIO_CON_TRAPPOLE)
                    DDlEtaEpocaGenerazione.Title = Properties.Testo.motivo_monitoraggio;
                else
                    DDlEtaEpocaGenerazione.Title = Properties.Testo.eta_epoca_generazione;

                // For bud, shoot, bunch and missing-vine surveys, the checked-count field is
                // labelled as plants checked. All other survey types label it as organs checked.
                if (TipoRilievo.Id == (int)TipoRilievo.Enum.GEMME_VITE || TipoRilievo.Id == (int)TipoRilievo.Enum.GERMOGLI_VITE || TipoRilievo.Id == (int)TipoRilievo.Enum.GRAPPOLI_VITE || TipoRilievo.Id == (int)TipoRilievo.Enum.FALLANZE)
                    TxtNrOrganiControllati.Title = Properties.Testo.n_piante_controllate;
                else
                    TxtNrOrganiControllati.Title = Properties.Testo.n_organi_controllati;

                // From here on, every title is fixed and does not depend on the survey type.
                DDlStatoVegetativo.Title = Properties.Testo.stato_vegetativo;
                DDlOrganoRilevato.Title = Properties.Testo.organo_rilevato;
                DDlBBCH.Title = Properties.Testo.bbch;
                DDlSporulazione.Title = Properties.Testo.sporulazione;
                // The button texts are set even when the buttons are hidden later by the survey
                // type's flags.
                BtnValutazioneAnalitica.Text = Properties.Testo.valutazione_analitica;
                BtnValutazioneSintetica.Text = Properties.Testo.valutazione_sintetica;
                DDlMorfologiaGrappolo.Title = Properties.Testo.morfologia_grappolo;
                TxtDiffusionePerc.Title = Properties.Testo.diffusione_perc;
                TxtIntensitaPerc.Title = Properties.Testo.intensita_perc;
                TxtMediaFormeMobiliONidi.Title = Properties.Testo.media_forme_mobili_o_nidi;
                TxtCodiceTrappolaStrumento.Title = Properties.Testo.cod_trappola_strumento;
                TxtCattureTrappola.Title = Properties.Testo.catture_trappola;
                DDlDistribuzioneVigneto.Title = Properties.Testo.distribuzione_vigneto;
                DDlDistribuzioneVite.Title = Properties.Testo.distribuzione_vite;
                ChkCampione.Text = Properties.Testo.campione;
                TxtCodiceCampione.Title = Properties.Testo.cod_campione;
                DDlTipoCampione.Title = Properties.Testo.tipo_campione;
                DDlMotivoCampione.Title = Properties.Testo.motivo_campione;
                TxtNoteCampione.Title = Properties.Testo.note_campione;
                TxtNrGemmeVite.Title = Properties.Testo.n_gemme_vite;
                TxtNrGermogliVite.Title = Properties.Testo.n_germogli_vite;
                TxtNrGrappoliVite.Title = Properties.Testo.n_grappoli_vite;
                // Titles of measured quantities are built with Utils.AddUM from the label and a
                // unit constant. Labels without a unit are assigned directly.
                TxtLunghezzaGermogliMediaPerVite.Title = Utils.AddUM(Properties.Testo.lungh_germogli_media_per_vite, UnitaDiMisuraBase.CENTIMETRI);
                TxtPesoMedioDiPotaturaPerVite.Title = Utils.AddUM(Properties.Testo.peso_medio_potatura_per_vite, UnitaDiMisuraBase.GRAMMI);
                TxtAltezzaChioma.Title = Utils.AddUM(Properties.Testo.altezza_chioma, UnitaDiMisuraBase.CENTIMETRI);
                TxtLarghezzaChioma.Title = Utils.AddUM(Properties.Testo.larghezza_chioma, UnitaDiMisuraBase.CENTIMETRI);
                TxtDistanzaPianteSullaFila.Title = Utils.AddUM(Properties.Testo.distanza_piante_sulla_fila, UnitaDiMisuraBase.CENTIMETRI);
                // Kv and Ki are unit constants passed the same way as centimetres or grams.
                TxtSpaziVuoti.Title = Utils.AddUM(Properties.Testo.spazi_vuoti, UnitaDiMisuraBase.Kv);
                TxtFormaAllevamento.Title = Utils.AddUM(Properties.Testo.forma_allevamento, UnitaDiMisuraBase.Ki);
                TxtSFEPerVite.Title = Utils.AddUM(Properties.Testo.sfe_per_vite, UnitaDiMisuraBase.M2);
                TxtPercGrappoliEspostiPerVite.Title = Properties.Testo.perc_grappoli_esposti_per_vite;
                TxtPotenzialeIdricoMpaPerVite.Title = Properties.Testo.potenziale_idrico_mpa_per_vite;
                TxtFertilitaCaratteristica.Title = Properties.Testo.fertilita_caratteristica;
                TxtGrappoliStimati.Title = Properties.Testo.grappoli_stimati;
                // The estimated bunch-weight title carries grams, like the pruning weight above.
                TxtPesoMedioGrappoli.Title = Utils.AddUM(Properties.Testo.peso_medio_grappolo_stimato, UnitaDiMisuraBase.GRAMMI);
                TxtProduzioneStimataPerCeppo.Title = Properties.Testo.produzione_stimata_per_ceppo;
                TxtProduzioneStimataPerHa.Title = Properties.Testo.produzione_stimata_per_ha;
                TxtProduzioneStimataPerVigneto.Title = Properties.Testo.produzione_stimata_per_vigneto;
                TxtPercFallanze.Title = Properties.Testo.perc_fallanze;
                TxtNumVitiMancanti.Title = Properties.Testo.num_viti_mancanti;
                TxtNumVitiInProduzione.Title = Properties.Testo.num_viti_in_produzione;
                TxtNumVitiInAllevamento.Title = Properties.Testo.num_viti_in_allevamento;
                // The nutrient checkboxes get their texts here. Their visibility comes from
                // positions 27 to 32 of the template.
                ChkAzoto.Text = Properties.Testo.azoto;
                ChkBoro.Text = Properties.Testo.boro;
                ChkFerro.Text = Properties.Testo.ferro;
                ChkMagnesio.Text = Properties.Testo.magnesio;
                ChkManganese.Text = Properties.Testo.manganese;
                ChkPotassio.Text = Properties.Testo.potassio;
                // The sensor picker title is assigned here and again further down with the same
                // resource.
                DDlSensore.Title = Properties.Testo.sensori;
                DDlTipoDiGestioneTraLeFile.Title = Properties.Testo.tipo_di_gestione_interfila;
                DDlTipoDiGestioneSottoLeFile.Title = Properties.Testo.tipo_di_gestione_sottofila;
                DDlOrigineInerbimento.Title = Properties.Testo.origine_inerbimento;
                DDlMotivoLavorazioni.Title = Properties.Testo.motivo_lavorazioni;
                DDlCoperturaVegetaleSuolo.Title = Properties.Testo.copertura_vegetale_suolo;
                DDlUltimaOperazioneEseguita.Title = Properties.Testo.ultima_operazione_eseguita;
                // Date pickers take a Title like the entry fields.
                PikDataOperazione.Title = Properties.Testo.data_operazione;
                DDlSpeciePresenti.Title = Properties.Testo.specie_presenti;
                DDlDiversitaDiSpecie.Title = Properties.Testo.diversita_di_specie;
                TxtCoperturaDelSuolo.Title = Properties.Testo.copertura_del_suolo_perc;
                TxtAltezzaCoticoErboso.Title = Utils.AddUM(Properties.Testo.altezza_cotico_erboso, UnitaDiMisuraBase.CENTIMETRI);
                TxtPercSpecieInFioritura.Title = Properties.Testo.specie_in_fioritura_perc;
                TxtProfonditaDellaLavorazione.Title = Utils.AddUM(Properties.Testo.profondita_della_lavorazione, UnitaDiMisuraBase.CENTIMETRI);
                DDlZollositaSuperficiale.Title = Properties.Testo.zollosita_superficiale;
                ChkRivoltamentoZolla.Text = Properties.Testo.rivoltamento_zolla;
                DDlEfficaciaDellaLavorazione.Title = Properties.Testo.efficacia_della_lavorazione;
                DDlStrutturaSuolo.Title = Properties.Testo.struttura_suolo;
                DDlColoreSuolo.Title = Properties.Testo.colore_suolo;
                DDlPietrositaSuolo.Title = Properties.Testo.pietrosita_suolo;
                DDlRistagnoIdricoSuolo.Title = Properties.Testo.ristagno_idrico_suolo;
                TxtSpecieIndicatriciSuolo.Title = Properties.Testo.specie_indicatrici_suolo;
                DDlTessituraSuolo.Title = Properties.Testo.tessitura_suolo;
                DDlProfonditaSuolo.Title = Properties.Testo.profondita_suolo;
                ChkPresenzaDiCarreggiate.Text = Properties.Testo.presenza_di_carreggiate;
                DDlFertilitaComplessivaSuolo.Title = Properties.Testo.fertilita_complessiva_suolo;
                // The microbiome picker is titled with the survey-kind label instead of a label
                // named after its list.
                DDlBiodiversitaMicrobiomaSuolo.Title = Properties.Testo.tipo_di_indagine;
                DDlMaturitaTecnologicaDellaBacca.Title = Properties.Testo.maturita_tecnologica_della_bacca;
                DDlMaturitaAromaticaDellaPolpa.Title = Properties.Testo.maturita_aromatica_della_polpa;
                DDlMaturitaDellaBuccia.Title = Properties.Testo.maturita_della_buccia;
                DDlMaturitaDeiVinaccioli.Title = Properties.Testo.maturita_dei_vinaccioli;
                DDlValutazioneStatoIdrico.Title = Properties.Testo.valutazione_stato_idrico;
                PikDataDiVendemmia.Title = Properties.Testo.data_di_vendemmia;
                // The total vineyard production title is in kilograms, through the CHILI unit
                // constant.
                TxtProduzioneTotaleDelVigneto.Title = Utils.AddUM(Properties.Testo.produzione_totale_del_vigneto, UnitaDiMisuraBase.CHILI);
                TxtZuccheri.Title = Properties.Testo.zuccheri_brix;
                TxtAciditaTotale.Title = Properties.Testo.acidita_totale;
                TxtPH.Title = Properties.Testo.PH;
                TxtAcMalico.Title = Properties.Testo.ac_malico;
                TxtTinta.Title = Properties.Testo.tinta;
                DDlSensore.Title = Properties.Testo.sensori;
                DDlTipoOrganismoUtile.Title = Properties.Testo.organismo_utile;
                DDlOperazioneEseguita.Title = Properties.Testo.operazione_eseguita;
                DDlTipoFeromone.Title = Properties.Testo.tipo_feromone;
                TxtValutazioneGlobaleVigneto.Title = Properties.Testo.valutazione_globale_vigneto;
                TxtPesoMedioGrappoloPesato.Title = Properties.Testo.peso_medio_grappolo_pesato;
                // The forward button text is the last label set before visibility is applied.
                BtnAvanti.Text = Properties.Testo.avanti;

                // VISIBILITA' CAMPI
                var templ = TipoRilievo.TemplateRilievo;

                // Each call passes the survey type's template, a position in it and one control.
                // Several controls share a position and are handled as a group: position 16 covers
                // the five sample fields, 17 the bud count and estimated bunches, 26 the four
                // bunch-weight and production estimates, and 37 the four missing-vine fields. No
                // control here is passed positions 2, 3, 24, 35 or 36.
                TemplateVisibility(templ, 0, ChkAvversitaCarenzaAssente);
                TemplateVisibility(templ, 1, DDlStatoVegetativo);
                TemplateVisibility(templ, 4, DDlOrganoRilevato);
                TemplateVisibility(templ, 5, DDlAvversitaCarenza);
                TemplateVisibility(templ, 6, DDlEtaEpocaGenerazione);
                TemplateVisibility(templ, 7, DDlSporulazione);
                TemplateVisibility(templ, 8, TxtNrOrganiControllati);
                TemplateVisibility(templ, 9, TxtDiffusionePerc);
                TemplateVisibility(templ, 10, TxtIntensitaPerc);
                TemplateVisibility(templ, 11, TxtMediaFormeMobiliONidi);
                TemplateVisibility(templ, 12, TxtCodiceTrappolaStrumento);
                TemplateVisibility(templ, 13, TxtCattureTrappola);
                TemplateVisibility(templ, 14, DDlDistribuzioneVigneto);
                TemplateVisibility(templ, 15, DDlDistribuzioneVite);
                // The sample checkbox and its four detail fields all use position 16. The handler
                // call further down runs after this pass and refreshes the detail fields from the
                // checkbox state.
                TemplateVisibility(templ, 16, ChkCampione);
                TemplateVisibility(templ, 16, TxtCodiceCampione);
                TemplateVisibility(templ, 16, DDlTipoCampione);
                TemplateVisibility(templ, 16, DDlMotivoCampione);
                TemplateVisibility(templ, 16, TxtNoteCampione);
                // The bud count and the estimated bunches use the same position, so they are
                // handled together.
                TemplateVisibility(templ, 17, TxtNrGemmeVite);
                TemplateVisibility(templ, 17, TxtGrappoliStimati);
                TemplateVisibility(templ, 18, TxtNrGermogliVite);
                TemplateVisibility(templ, 19, TxtNrGrappoliVite);
                TemplateVisibility(templ, 20, TxtLunghezzaGermogliMediaPerVite);
                TemplateVisibility(templ, 21, TxtPesoMedioDiPotaturaPerVite);
                TemplateVisibility(templ, 22, TxtSFEPerVite);
                TemplateVisibility(templ, 23, TxtPercGrappoliEspostiPerVite);
                TemplateVisibility(templ, 25, TxtPotenzialeIdricoMpaPerVite);
                // The four production-related fields use position 26. The vineyard-based pre-fill
                // below checks TxtPesoMedioGrappoli.IsVisible after this pass.
                TemplateVisibility(templ, 26, TxtPesoMedioGrappoli);
                TemplateVisibility(templ, 26, TxtProduzioneStimataPerCeppo);
                TemplateVisibility(templ, 26, TxtProduzioneStimataPerHa);
                TemplateVisibility(templ, 26, TxtProduzioneStimataPerVigneto);
                TemplateVisibility(templ, 27, ChkAzoto);
                TemplateVisibility(templ, 28, ChkBoro);
                TemplateVisibility(templ, 29, ChkFerro);
                TemplateVisibility(templ, 30, ChkMagnesio);
                TemplateVisibility(templ, 31, ChkManganese);
                TemplateVisibility(templ, 32, ChkPotassio);
                TemplateVisibility(templ, 33, ChkAltraAvversita);
                TemplateVisibility(templ, 34, TxtNoteAvversitaCarenza);
                TemplateVisibility(templ, 37, TxtPercFallanze);
                TemplateVisibility(templ, 37, TxtNumVitiMancanti);
                TemplateVisibility(templ, 37, TxtNumVitiInProduzione);
                TemplateVisibility(templ, 37, TxtNumVitiInAllevamento);
                // The BBCH and organ pickers get independent positions. Their combined visibility
                // decides which organ list is loaded below.
                TemplateVisibility(templ, 38, DDlBBCH);
                TemplateVisibility(templ, 39, DDlFaseDiSviluppo);
                TemplateVisibility(templ, 40, DDlTipoDiGestioneTraLeFile);
                TemplateVisibility(templ, 41, DDlTipoDiGestioneSottoLeFile);
                TemplateVisibility(templ, 42, DDlOrigineInerbimento);
                TemplateVisibility(templ, 43, DDlMotivoLavorazioni);
                TemplateVisibility(templ, 44, DDlCoperturaVegetaleSuolo);
                TemplateVisibility(templ, 45, DDlUltimaOperazioneEseguita);
                TemplateVisibility(templ, 46, PikDataOperazione);
                TemplateVisibility(templ, 47, DDlSpeciePresenti);
                TemplateVisibility(templ, 48, DDlDiversitaDiSpecie);
                TemplateVisibility(templ, 49, TxtCoperturaDelSuolo);
                TemplateVisibility(templ, 50, TxtAltezzaCoticoErboso);
                TemplateVisibility(templ, 51, TxtPercSpecieInFioritura);
                TemplateVisibility(templ, 52, TxtProfonditaDellaLavorazione);
                TemplateVisibility(templ, 53, DDlZollositaSuperficiale);
                TemplateVisibility(templ, 54, ChkRivoltamentoZolla);
                TemplateVisibility(templ, 55, DDlEfficaciaDellaLavorazione);
                TemplateVisibility(templ, 56, DDlStrutturaSuolo);
                TemplateVisibility(templ, 57, DDlColoreSuolo);
                TemplateVisibility(templ, 58, DDlPietrositaSuolo);
                TemplateVisibility(templ, 59, DDlRistagnoIdricoSuolo);
                TemplateVisibility(templ, 60, TxtSpecieIndicatriciSuolo);
                TemplateVisibility(templ, 61, DDlTessituraSuolo);
                TemplateVisibility(templ, 62, DDlProfonditaSuolo);
                TemplateVisibility(templ, 63, ChkPresenzaDiCarreggiate);
                TemplateVisibility(templ, 64, DDlFertilitaComplessivaSuolo);
                TemplateVisibility(templ, 65, DDlBiodiversitaMicrobiomaSuolo);
                TemplateVisibility(templ, 66, DDlMaturitaTecnologicaDellaBacca);
                TemplateVisibility(templ, 67, DDlMaturitaAromaticaDellaPolpa);
                TemplateVisibility(templ, 68, DDlMaturitaDellaBuccia);
                TemplateVisibility(templ, 69, DDlMaturitaDeiVinaccioli);
                TemplateVisibility(templ, 70, DDlValutazioneStatoIdrico);
                TemplateVisibility(templ, 71, PikDataDiVendemmia);
                TemplateVisibility(templ, 72, TxtProduzioneTotaleDelVigneto);
                TemplateVisibility(templ, 73, TxtZuccheri);
                TemplateVisibility(templ, 74, TxtAciditaTotale);
                TemplateVisibility(templ, 75, TxtPH);
                TemplateVisibility(templ, 76, TxtAcMalico);
                TemplateVisibility(templ, 77, TxtTinta);
                TemplateVisibility(templ, 78, TxtAltezzaChioma);
                TemplateVisibility(templ, 79, TxtLarghezzaChioma);
                TemplateVisibility(templ, 80, TxtDistanzaPianteSullaFila);
                TemplateVisibility(templ, 81, TxtSpaziVuoti);
                TemplateVisibility(templ, 82, TxtFormaAllevamento);
                TemplateVisibility(templ, 83, TxtValutazioneGlobaleVigneto);
                TemplateVisibility(templ, 84, DDlSensore);
                TemplateVisibility(templ, 85, DDlTipoOrganismoUtile);
                TemplateVisibility(templ, 86, DDlOperazioneEseguita);
                TemplateVisibility(templ, 87, DDlTipoFeromone);
                TemplateVisibility(templ, 88, DDlMorfologiaGrappolo);
                // Position 89 controls TxtFertilitaCaratteristica, whose visibility later decides
                // whether fertility is copied from the vineyard.
                TemplateVisibility(templ, 89, TxtFertilitaCaratteristica);
                TemplateVisibility(templ, 90, TxtPesoMedioGrappoloPesato);

                // The flags are compared with true, so a null flag hides its button just like
                // false does.
                BtnValutazioneAnalitica.IsVisible = TipoRilievo.ValutazioneAnalitica == true;
                BtnValutazioneSintetica.IsVisible = TipoRilievo.ValutazioneSintetica == true;

                // The handler is called directly with the checkbox's current state, so its effects
                // apply at load time without a user click. It runs after the template pass, so
                // nothing in this method overwrites what it sets.
                ChkCampione_CheckedChanged(this, new CheckedChangedEventArgs(ChkCampione.IsChecked));  // forza aggiornamento visibilità

                // SELEZIONA ORGANI/BBCH
                if (DDlOrganoRilevato.IsVisible && DDlBBCH.IsVisible)
                {
                    // When both the organ and BBCH pickers are visible, the organ list loaded from
                    // the table earlier is replaced with the BBCH organ set from
                    // Common.GetOrganiBBCH. The same list object stays bound to DDlOrganoRilevato.
                    List<Organo> listaOrganiBBCH = Common.GetOrganiBBCH();
                    ListaOrgano.Reload(listaOrganiBBCH);
                    // The selection is cleared because the previously selected item may not belong
                    // to the reloaded list.
                    DDlOrganoRilevato.SelectedItem = null;
                }
                else
                {
                    // In every other case, including when only one of the two pickers is visible,
                    // the general organ set from Common.GetOrgani is used.
                    List<Organo> listaOrgani = Common.GetOrgani();
                    ListaOrgano.Reload(listaOrgani);
                    DDlOrganoRilevato.SelectedItem = null;
                }

                // The soil-management change handler is invoked with no item and index -1, as if
                // nothing were selected, so its visibility rules apply once after the template
                // pass.
                DDlTipoDiGestioneFile_SelelectedItemChanged(this, new RigaSelezionataEventArgs(null, -1));  // forza aggiornamento visibilità

                // The fertility value is copied only when its field is visible. With no vineyard,
                // Rilievo.FertilitaCaratteristica becomes null and the field text becomes null
                // too.
                if (TxtFertilitaCaratteristica.IsVisible)
                {
                    // Any value already on Rilievo is overwritten by the vineyard's value.
                    Rilievo.FertilitaCaratteristica = Rilievo.Vigneto?.FertilitaCaratteristica;
                    TxtFertilitaCaratteristica.Text = Rilievo.FertilitaCaratteristica?.ToString();
                    // Estimated bunches are recomputed before the production estimates, so the
                    // production step runs after the bunch figure has been refreshed.
                    RicalcolaGrappoliStimati();
                    RicalcolaProduzioniStimate();
                }
                // When both this field and the fertility field are visible,
                // RicalcolaProduzioniStimate runs twice, and the second run sees the copied bunch
                // weight.
                if (TxtPesoMedioGrappoli.IsVisible)
                {
                    // A missing vineyard leaves PesoMedioGrappolo null and the field text null.
                    Rilievo.PesoMedioGrappolo = Rilievo.Vigneto?.PesoMedioGrappolo;
                    TxtPesoMedioGrappoli.Text = Rilievo.PesoMedioGrappolo?.ToString();
                    RicalcolaProduzioniStimate();
                }

                // If either evaluation button is visible, CalcVisible on the checked-count field
                // is turned off.
                if (BtnValutazioneAnalitica.IsVisible || BtnValutazioneSintetica.IsVisible)
                {
                    // Only CalcVisible is changed here. The field's own visibility still comes
                    // from template position 8.
                    TxtNrOrganiControllati.CalcVisible = false;
                }
            }
            catch (Exception)
            {
                // The exception is discarded. With a debugger attached, execution breaks here.
                // Otherwise the method returns with no error shown, and the page keeps whatever
                // setup was done before the exception.
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }
    }
}
