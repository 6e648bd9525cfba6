/*
 * Edits the general data of one survey record on a page. Stored values are copied into the
 * controls when the page is built, and copied back into the record when the forward button is
 * pressed. The save path then counts filled fields in two fixed groups of controls. It rejects a
 * group that is started but holds fewer than 8 filled values, or that the survey type does not
 * allow, and only after all four tests pass does it mark the record complete and confirm it
 * through App.Database. Picking a value in the origin or tillage-reason dropdown recomputes which
 * controls are marked required, while the left toolbar button flags the record as deleted,
 * confirms it and closes the modal page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using _jalroVo.Custom;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    public partial class Dati : ContentPage
    {
        /// <summary>
        /// Grass-cover group checked on save: 30 controls, the operation date picker among them.
        /// Every entry must be one of the control types handled by GetValoreOControllo, or the save
        /// check throws. The two management-type dropdowns are not in this list, so their values
        /// never count toward the threshold.
        /// </summary>
        private List<View> CampiInerbito;
        /// <summary>
        /// Ripeness group checked on save: 14 controls, with the harvest date picker as its only
        /// date. The same type rule as CampiInerbito applies.
        /// </summary>
        private List<View> CampiLavorato;
        /// <summary>
        /// Survey type passed in. Its description fills the heading, and its
        /// PermettiDatiInerbimento and PermettiDatiLavorato flags decide whether each group may
        /// hold any data at all.
        /// </summary>
        private TipoRilievo TipoRilievo;
        /// <summary>
        /// Place of the survey. Its Codice is written into the record's CodiceLuogo by the
        /// constructor when that is blank, and again on every save that passes.
        /// </summary>
        private Luogo Luogo;
        /// <summary>
        /// The record this page edits. Controls are loaded from it once, it is overwritten field by
        /// field on each forward press before validation, and it is confirmed either as a completed
        /// survey or as deleted.
        /// </summary>
        private _jalroVo.Rilievo Rilievo;

        /// <summary>
        /// Builds the page in a fixed order: toolbar, stored arguments, the two field groups, the
        /// stored values, the dropdown code lists and finally the change handlers.
        /// </summary>
        public Dati(TipoRilievo TipoRilievo, Luogo Luogo, _jalroVo.Rilievo Rilievo)
        {
            // Must run first, because every named control used below is created here and would
            // still be null before it.
            InitializeComponent();

            // The file name is appended to the returned folder path with no separator, so that
            // path has to end in one. The left button is wired to the cancel handler.
            ToolbarTop.ImmagineSinistra = ImageSource.FromFile(ManageFiles.PercorsoComune() + @"back.png");
            ToolbarTop.EventoClickSinistra += ToolbarTop_EventoClickSinistra;

            this.TipoRilievo = TipoRilievo;
            this.Luogo = Luogo;
            this.Rilievo = Rilievo;

            // Descrizione must not be null here, since ToUpper is called on it.
            LblDescrizioneTipoRilievo.Text = TipoRilievo.Descrizione.ToUpper();

            // Only membership in these lists matters to the counts; the order of the entries does
            // not.
            CampiInerbito = new List<View>()
            {
                PikDataOperazione, DDlSpeciePresenti, DDlDiversitaDiSpecie, TxtCoperturaDelSuolo, TxtAltezzaCoticoErboso,
                TxtPercSpecieInFioritura, ChkAzoto, ChkBoro, ChkFerro, ChkMagnesio, ChkManganese, ChkPotassio, DDlOrigineInerbimento,
                DDlMotivoLavorazioni, DDlCoperturaVegetaleSuolo, DDlUltimaOperazioneEseguita, TxtProfonditaDellaLavorazione,
                DDlZollositaSuperficiale, ChkRivoltamentoZolla, DDlEfficaciaDellaLavorazione, DDlStrutturaSuolo, DDlColoreSuolo,
                DDlPietrositaSuolo, DDlRistagnoIdricoSuolo, TxtSpecieIndicatriciSuolo, DDlTessituraSuolo, DDlProfonditaSuolo,
                ChkPresenzaDiCarreggiate, DDlFertilitaComplessivaSuolo, DDlBiodiversitaMicrobiomaSuolo
            };

            CampiLavorato = new List<View>()
            {
                DDlMaturitaTecnologicaDellaBacca, DDlMaturitaAromaticaDellaPolpa, DDlMaturitaDellaBuccia, DDlMaturitaDeiVinaccioli,
                DDlValutazioneStatoIdrico, PikDataDiVendemmia, TxtProduzioneTotaleDelVigneto, TxtZuccheri, TxtAciditaTotale,
                TxtPH, TxtAcMalico, TxtTinta, DDlSensore, TxtPesoMedioGrappoloPesato
            };

            // CaricaPagina contains no await, so this call runs it to completion before returning.
            // If it faults, the exception stays in the discarded task instead of reaching the
            // constructor.
            _ = CaricaPagina();

            // Each dropdown takes its list from a named code table. Both management dropdowns
            // share TipoGestioneFile, and DDlSporulazione and DDlEtaEpocaGenerazione both load
            // TipoAvversita.
            DDlTipoCampione.CaricaValoriDaCodice("TipoCampione");
            DDlMotivoCampione.CaricaValoriDaCodice("TipoMotivazioneCampione");
            DDlTipoDiGestioneTraLeFile.CaricaValoriDaCodice("TipoGestioneFile");
            DDlTipoDiGestioneSottoLeFile.CaricaValoriDaCodice("TipoGestioneFile");
            DDlOrigineInerbimento.CaricaValoriDaCodice("OrigineInerbimento");
            DDlMotivoLavorazioni.CaricaValoriDaCodice("MotivoLavorazioni");
            DDlCoperturaVegetaleSuolo.CaricaValoriDaCodice("CoperturaVegetaleSuolo");
            DDlUltimaOperazioneEseguita.CaricaValoriDaCodice("UltimaOperazioneEseguita");
            DDlZollositaSuperficiale.CaricaValoriDaCodice("ZollositaSuperficiale");
            DDlEfficaciaDellaLavorazione.CaricaValoriDaCodice("EfficaciaLavorazione");
            DDlStrutturaSuolo.CaricaValoriDaCodice("StrutturaSuolo");
            DDlColoreSuolo.CaricaValoriDaCodice("ColoreSuolo");
            DDlPietrositaSuolo.CaricaValoriDaCodice("PietrositaSuolo");
            DDlRistagnoIdricoSuolo.CaricaValoriDaCodice("RistagnoIdricoSuolo");
            DDlTessituraSuolo.CaricaValoriDaCodice("TessituraSuolo");
            DDlProfonditaSuolo.CaricaValoriDaCodice("ProfonditaSuolo");
            DDlFertilitaComplessivaSuolo.CaricaValoriDaCodice("FertilitaComplessivaSuolo");
            DDlBiodiversitaMicrobiomaSuolo.CaricaValoriDaCodice("BiodiversitaMicrobiomaSuolo");
            DDlMaturitaTecnologicaDellaBacca.CaricaValoriDaCodice("MaturitaTecnologicaBacca");
            DDlMaturitaAromaticaDellaPolpa.CaricaValoriDaCodice("MaturitaAromaticaPolpa");
            DDlMaturitaDellaBuccia.CaricaValoriDaCodice("MaturitaBuccia");
            DDlMaturitaDeiVinaccioli.CaricaValoriDaCodice("MaturitaVinaccioli");
            DDlValutazioneStatoIdrico.CaricaValoriDaCodice("StatoIdricoValutazione");
            DDlSensore.CaricaValoriDaCodice("TipoSensoreScoutingVigneto");
            DDlTipoOrganismoUtile.CaricaValoriDaCodice("TipoOrganismoUtile");
            DDlOperazioneEseguita.CaricaValoriDaCodice("TipoOperazioneEseguita");
            DDlTipoFeromone.CaricaValoriDaCodice("TipologiaFeromone");
            DDlSporulazione.CaricaValoriDaCodice("TipoAvversita");
            DDlBBCH.CaricaValoriDaCodice("BBCH");
            DDlEtaEpocaGenerazione.CaricaValoriDaCodice("TipoAvversita");

            // The handlers are attached only after CaricaPagina has already set the stored codes,
            // so any ValoreSelezionato raised while loading reaches no handler and runs no
            // validation.
            DDlOrigineInerbimento.ValoreSelezionato += DDlOrigineInerbimento_ValoreSelezionato;
            DDlMotivoLavorazioni.ValoreSelezionato += DDlMotivoLavorazioni_ValoreSelezionato;

            // An existing place code is kept; only a blank or whitespace one is replaced here.
            // BtnAvanti_Clicked sets it to Luogo.Codice regardless.
            if (String.IsNullOrWhiteSpace(Rilievo.CodiceLuogo))
                Rilievo.CodiceLuogo = Luogo.Codice;
        }

        /// <summary>
        /// Runs on each selection in the origin dropdown. The two management dropdowns are enabled
        /// only for origin code "5". For any other code they are disabled and their code is set to
        /// "", the same marker CaricaPagina uses for a missing code. Example: picking "5" enables
        /// both and clears nothing, while picking "2" disables and clears both. Being async void,
        /// this handler does not hand an exception from ValidaInerbimento back to its caller.
        /// </summary>
        private async void DDlOrigineInerbimento_ValoreSelezionato(string value, string key)
        {
            DDlTipoDiGestioneTraLeFile.Enabled = DDlOrigineInerbimento.ValoreCodice == "5";
            DDlTipoDiGestioneSottoLeFile.Enabled = DDlOrigineInerbimento.ValoreCodice == "5";

            if (!DDlTipoDiGestioneTraLeFile.Enabled)
                DDlTipoDiGestioneTraLeFile.ValoreCodice = "";

            if (!DDlTipoDiGestioneSottoLeFile.Enabled)
                DDlTipoDiGestioneSottoLeFile.ValoreCodice = "";

            // Runs after the enable step, so the validation already sees the cleared management
            // codes.
            await ValidaInerbimento();
        }

        private async void DDlMotivoLavorazioni_ValoreSelezionato(string value, string key)
        {
            // Recomputes the required-field rules of the tillage and soil block on every change of
            // the reason dropdown. Nothing else happens here.
            await ValidaLavorazioni();
        }

        /// <summary>
        /// Copies the stored survey into the controls. A missing number becomes -1, a missing code
        /// becomes "", a missing flag becomes false and a missing date becomes today. The save
        /// check in BtnAvanti_Clicked treats each of these values as empty, and leaves the dates
        /// out when it asks whether a section is empty.
        /// </summary>
        public async Task CaricaPagina()
        {
            // A date later than 1971-01-01 counts as filled in the save check, but it alone does
            // not make the section count as started.
            PikDataOperazione.Data = Rilievo.DataUltimaOperazione.HasValue ? Rilievo.DataUltimaOperazione.Value : DateTime.Now;

            // A blank or whitespace code loads as "", which is the empty marker the validations
            // and the save check test for.
            DDlSpeciePresenti.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceSpeciePresenti) ? Rilievo.CodiceSpeciePresenti : "";
            DDlDiversitaDiSpecie.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceDiversitaSpecie) ? Rilievo.CodiceDiversitaSpecie : "";
            TxtCoperturaDelSuolo.Valore = Rilievo.CoperturaSuolo.HasValue ? Rilievo.CoperturaSuolo.Value : -1;
            TxtAltezzaCoticoErboso.Valore = Rilievo.AltezzaCotico.HasValue ? Rilievo.AltezzaCotico.Value : -1;
            TxtPercSpecieInFioritura.Valore = Rilievo.PercSpecieFiorite.HasValue ? Rilievo.PercSpecieFiorite.Value : -1;
            DDlOrigineInerbimento.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceInerbimento) ? Rilievo.CodiceInerbimento : "";
            ChkAzoto.Valore = Rilievo.CarenzaAzoto.HasValue ? Rilievo.CarenzaAzoto.Value : false;
            ChkBoro.Valore = Rilievo.CarenzaBoro.HasValue ? Rilievo.CarenzaBoro.Value : false;
            ChkFerro.Valore = Rilievo.CarenzaFerro.HasValue ? Rilievo.CarenzaFerro.Value : false;
            ChkMagnesio.Valore = Rilievo.CarenzaMagnesio.HasValue ? Rilievo.CarenzaMagnesio.Value : false;
            ChkManganese.Valore = Rilievo.CarenzaManganese.HasValue ? Rilievo.CarenzaManganese.Value : false;
            ChkPotassio.Valore = Rilievo.CarenzaPotassio.HasValue ? Rilievo.CarenzaPotassio.Value : false;
            // The stored fields are crossed here: the under-row dropdown reads
            // CodiceTipoGestioneFileInterne, and the between-row dropdown reads
            // CodiceTipoGestioneFileSotto. BtnAvanti_Clicked writes them back with the same
            // pairing, so values round-trip unchanged.
            DDlTipoDiGestioneSottoLeFile.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceTipoGestioneFileInterne) ? Rilievo.CodiceTipoGestioneFileInterne : "";
            DDlTipoDiGestioneTraLeFile.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceTipoGestioneFileSotto) ? Rilievo.CodiceTipoGestioneFileSotto : "";
            DDlMotivoLavorazioni.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceMotivoLavorazioni) ? Rilievo.CodiceMotivoLavorazioni : "";
            DDlCoperturaVegetaleSuolo.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceCoperturaVegetaleSuolo) ? Rilievo.CodiceCoperturaVegetaleSuolo : "";
            DDlUltimaOperazioneEseguita.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceUltimaOperazioneEseguita) ? Rilievo.CodiceUltimaOperazioneEseguita : "";
            TxtProfonditaDellaLavorazione.Valore = Rilievo.ProfonditaLavorazione.HasValue ? Rilievo.ProfonditaLavorazione.Value : -1;
            DDlZollositaSuperficiale.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceZollositaSuperficiale) ? Rilievo.CodiceZollositaSuperficiale : "";
            ChkRivoltamentoZolla.Valore = Rilievo.RovesciamentoZolle.HasValue ? Rilievo.RovesciamentoZolle.Value : false;
            DDlEfficaciaDellaLavorazione.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceEfficaciaLavorazione) ? Rilievo.CodiceEfficaciaLavorazione : "";
            DDlStrutturaSuolo.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceStrutturaSuolo) ? Rilievo.CodiceStrutturaSuolo : "";
            DDlColoreSuolo.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceColoreSuolo) ? Rilievo.CodiceColoreSuolo : "";
            DDlPietrositaSuolo.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodicePietrositaSuolo) ? Rilievo.CodicePietrositaSuolo : "";
            DDlRistagnoIdricoSuolo.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceRistagnoIdricoSuolo) ? Rilievo.CodiceRistagnoIdricoSuolo : "";
            // An empty text loads as "", which the save check counts as empty because it is blank.
            TxtSpecieIndicatriciSuolo.Valore = !String.IsNullOrWhiteSpace(Rilievo.EsponenteSpecieIndicatrici) ? Rilievo.EsponenteSpecieIndicatrici : "";
            DDlTessituraSuolo.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceTessituraSuolo) ? Rilievo.CodiceTessituraSuolo : "";
            DDlProfonditaSuolo.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceProfonditaSuolo) ? Rilievo.CodiceProfonditaSuolo : "";
            ChkPresenzaDiCarreggiate.Valore = Rilievo.PresenzaCarreggiate.HasValue ? Rilievo.PresenzaCarreggiate.Value : false;
            DDlFertilitaComplessivaSuolo.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceFertiltaComplessivaSuolo) ? Rilievo.CodiceFertiltaComplessivaSuolo : "";
            DDlBiodiversitaMicrobiomaSuolo.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceBiodiversitaMicobiomaSuolo) ? Rilievo.CodiceBiodiversitaMicobiomaSuolo : "";
            DDlMaturitaTecnologicaDellaBacca.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceMaturitaTecnologicaBacca) ? Rilievo.CodiceMaturitaTecnologicaBacca : "";
            // The aromatic-pulp dropdown is paired with CodiceMaturitaTecnologicaPolpa both here
            // and on save, so the value round-trips.
            DDlMaturitaAromaticaDellaPolpa.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceMaturitaTecnologicaPolpa) ? Rilievo.CodiceMaturitaTecnologicaPolpa : "";
            DDlMaturitaDellaBuccia.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceMaturitaTecnologicaBuccia) ? Rilievo.CodiceMaturitaTecnologicaBuccia : "";
            DDlMaturitaDeiVinaccioli.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceMaturitaTecnologicaVinaccioli) ? Rilievo.CodiceMaturitaTecnologicaVinaccioli : "";
            DDlValutazioneStatoIdrico.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceValutazioneSatoIdrico) ? Rilievo.CodiceValutazioneSatoIdrico : "";
            // As with the operation date, today's date counts as filled. On save CompilatoLavorato
            // therefore comes out true even when no other ripeness field is set.
            PikDataDiVendemmia.Data = Rilievo.DataDiVendemmia.HasValue ? Rilievo.DataDiVendemmia.Value : DateTime.Now;
            TxtProduzioneTotaleDelVigneto.Valore = Rilievo.ProduzioneTotaleVigneto.HasValue ? Rilievo.ProduzioneTotaleVigneto.Value : -1;
            TxtZuccheri.Valore = Rilievo.Zuccheri.HasValue ? Rilievo.Zuccheri.Value : -1;
            TxtAciditaTotale.Valore = Rilievo.AciditaTotale.HasValue ? Rilievo.AciditaTotale.Value : -1;
            TxtPH.Valore = Rilievo.PH.HasValue ? Rilievo.PH.Value : -1;
            TxtAcMalico.Valore = Rilievo.AcidoMalico.HasValue ? Rilievo.AcidoMalico.Value : -1;
            TxtTinta.Valore = Rilievo.Tinta.HasValue ? Rilievo.Tinta.Value : -1;
            DDlSensore.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceSensore) ? Rilievo.CodiceSensore : "";
            // These three dropdowns are loaded and saved but belong to neither group, so they
            // never affect the counts or the CompilatoInerbimento and CompilatoLavorato flags.
            DDlTipoOrganismoUtile.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceOrganismoUtile) ? Rilievo.CodiceOrganismoUtile : "";
            DDlOperazioneEseguita.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceOperazioneEseguita) ? Rilievo.CodiceOperazioneEseguita : "";
            DDlTipoFeromone.ValoreCodice = !String.IsNullOrWhiteSpace(Rilievo.CodiceTipoFeromone) ? Rilievo.CodiceTipoFeromone : "";

            CaricaImmagine1(Rilievo, Luogo);
        }

        /// <summary>
        /// Reads the current value of a control by matching its runtime type. The first matching
        /// case wins, and a control of any other type throws. Every result goes through
        /// Convert.ChangeType, so with T = object an IConvertible value such as an int, double,
        /// bool, string or DateTime comes back with its own runtime type, and the save check tests
        /// that type.
        /// </summary>
        private T GetValoreOControllo<T>(View view)
        {
            switch (view)
            {
                case Entry entry:
                    return (T)(Convert.ChangeType(entry.Text, typeof(T)));
               case DropDownWithLabel ddl:
                    return (T)(Convert.ChangeType(ddl.Valore, typeof(T)));
                case CheckBox chk:
                    return (T)(Convert.ChangeType(chk.Valore, typeof(T)));
                case NumericWithLabel txt:
                    return (T)(Convert.ChangeType(txt.Valore, typeof(T)));
                case NumericWithLabelAndCalc txt:
                    return (T)(Convert.ChangeType(txt.Valore, typeof(T)));
                case TextWithLabel txt:
                    return (T)(Convert.ChangeType(txt.Valore, typeof(T)));
                case TextareaWithLabel txt:
                    return (T)(Convert.ChangeType(txt.Valore, typeof(T)));
                case DatePickerWithLabel dat:
                    return (T)(Convert.ChangeType(dat.Data, typeof(T)));
                case Picker pck:
                    // SelectedIndex -1 means nothing is chosen. Mapping it to "" avoids reading
                    // SelectedItem while it is null and makes the picker count as empty.
                    return (T)(Convert.ChangeType(pck.SelectedIndex == -1 ? "" : pck.SelectedItem.ToString(), typeof(T)));
                default:
                    // Reached for any control type not listed above, so adding a new kind of
                    // control to CampiInerbito or CampiLavorato needs a matching case here.
                    throw new Exception("GetValoreOControllo: Elemento non gestito");
            }
        }

        /// <summary>
        /// Counts the date pickers in a group whose day is after 1971-01-01, the same cut-off the
        /// save check uses for empty dates. The type test is evaluated first, so only
        /// DatePickerWithLabel views reach GetValoreOControllo. With the defaults from CaricaPagina
        /// each group has one such picker set to today, so this normally returns 1.
        /// </summary>
        private int ContaDateCompilate(List<View> campi)
        {
            int conta = 0;
            foreach (View view in campi)
                if (view is DatePickerWithLabel && GetValoreOControllo<object>(view) is DateTime data && data.Date > new DateTime(1971, 1, 1))
                    conta++;
            return conta;
        }

        /// <summary>
        /// Cancel path. The record is flagged as deleted and passed to ConfermaRilievo before the
        /// modal page is popped. The message appears only after both awaits finish.
        /// </summary>
        private async void ToolbarTop_EventoClickSinistra()
        {
            await Elimina();
            await Navigation.PopModalAsync();
            Messaggio.Mostra("Operazione annullata dall'utente");
        }

        /// <summary>
        /// Save path. All control values are first copied into Rilievo, then each group is counted
        /// and tested, and only a record that passes all four tests is marked complete and
        /// confirmed. When a test fails, the method returns after the alert with Rilievo already
        /// holding the new values in memory, without calling ConfermaRilievo.
        /// </summary>
        private async void BtnAvanti_Clicked(object sender, EventArgs e)
        {
            DisattivaControlli();

            Rilievo.CodiceSpeciePresenti = DDlSpeciePresenti.Valore;
            Rilievo.CodiceDiversitaSpecie = DDlDiversitaDiSpecie.Valore;
            Rilievo.CoperturaSuolo = TxtCoperturaDelSuolo.Valore;
            Rilievo.AltezzaCotico = TxtAltezzaCoticoErboso.Valore;
            Rilievo.PercSpecieFiorite = TxtPercSpecieInFioritura.Valore;
            Rilievo.CodiceInerbimento = DDlOrigineInerbimento.Valore;
            Rilievo.CarenzaAzoto = ChkAzoto.Valore;
            Rilievo.CarenzaBoro = ChkBoro.Valore;
            Rilievo.CarenzaFerro = ChkFerro.Valore;
            Rilievo.CarenzaMagnesio = ChkMagnesio.Valore;
            Rilievo.CarenzaManganese = ChkManganese.Valore;
            Rilievo.CarenzaPotassio = ChkPotassio.Valore;
            // Same crossed pairing as in CaricaPagina, so each management value goes back to the
            // field it was loaded from.
            Rilievo.CodiceTipoGestioneFileInterne = DDlTipoDiGestioneSottoLeFile.Valore;
            Rilievo.CodiceTipoGestioneFileSotto = DDlTipoDiGestioneTraLeFile.Valore;
            Rilievo.CodiceMotivoLavorazioni = DDlMotivoLavorazioni.Valore;
            Rilievo.CodiceCoperturaVegetaleSuolo = DDlCoperturaVegetaleSuolo.Valore;
            Rilievo.CodiceUltimaOperazioneEseguita = DDlUltimaOperazioneEseguita.Valore;
            Rilievo.ProfonditaLavorazione = TxtProfonditaDellaLavorazione.Valore;
            Rilievo.CodiceZollositaSuperficiale = DDlZollositaSuperficiale.Valore;
            Rilievo.RovesciamentoZolle = ChkRivoltamentoZolla.Valore;
            Rilievo.CodiceEfficaciaLavorazione = DDlEfficaciaDellaLavorazione.Valore;
            Rilievo.CodiceStrutturaSuolo = DDlStrutturaSuolo.Valore;
            Rilievo.CodiceColoreSuolo = DDlColoreSuolo.Valore;
            Rilievo.CodicePietrositaSuolo = DDlPietrositaSuolo.Valore;
            Rilievo.CodiceRistagnoIdricoSuolo = DDlRistagnoIdricoSuolo.Valore;
            Rilievo.EsponenteSpecieIndicatrici = TxtSpecieIndicatriciSuolo.Valore;
            Rilievo.CodiceTessituraSuolo = DDlTessituraSuolo.Valore;
            Rilievo.CodiceProfonditaSuolo = DDlProfonditaSuolo.Valore;
            Rilievo.PresenzaCarreggiate = ChkPresenzaDiCarreggiate.Valore;
            Rilievo.CodiceFertiltaComplessivaSuolo = DDlFertilitaComplessivaSuolo.Valore;
            Rilievo.CodiceBiodiversitaMicobiomaSuolo = DDlBiodiversitaMicrobiomaSuolo.Valore;
            Rilievo.CodiceMaturitaTecnologicaBacca = DDlMaturitaTecnologicaDellaBacca.Valore;
            Rilievo.CodiceMaturitaTecnologicaPolpa = DDlMaturitaAromaticaDellaPolpa.Valore;
            Rilievo.CodiceMaturitaTecnologicaBuccia = DDlMaturitaDellaBuccia.Valore;
            Rilievo.CodiceMaturitaTecnologicaVinaccioli = DDlMaturitaDeiVinaccioli.Valore;
            Rilievo.CodiceValutazioneSatoIdrico = DDlValutazioneStatoIdrico.Valore;
            Rilievo.DataDiVendemmia = PikDataDiVendemmia.Data;
            Rilievo.ProduzioneTotaleVigneto = TxtProduzioneTotaleDelVigneto.Valore;
            Rilievo.Zuccheri = TxtZuccheri.Valore;
            Rilievo.AciditaTotale = TxtAciditaTotale.Valore;
            Rilievo.PH = TxtPH.Valore;
            Rilievo.AcidoMalico = TxtAcMalico.Valore;
            Rilievo.Tinta = TxtTinta.Valore;
            Rilievo.CodiceSensore = DDlSensore.Valore;
            Rilievo.CodiceOrganismoUtile = DDlTipoOrganismoUtile.Valore;
            Rilievo.CodiceOperazioneEseguita = DDlOperazioneEseguita.Valore;
            Rilievo.CodiceTipoFeromone = DDlTipoFeromone.Valore;
            // The checks below read the controls, not Rilievo, so the counts reflect exactly what
            // is on screen, whatever order these assignments run in.
            Rilievo.DataUltimaOperazione = PikDataOperazione.Data;

            // A section passes when all of its fields other than the dates are empty, or when at
            // least 8 are filled. A field counts as empty when it is null, a date on or before
            // 1971-01-01, an int or double equal to -1, an unchecked box, or a blank string. An
            // unchecked deficiency box therefore counts the same as an unanswered field. Example:
            // 5 filled fields besides the date make the section started, and 6 < 8, so the save
            // is rejected.
            int contaCampiRilevatiNull = 0;
            int contaCampiRilevatiCompilati = 0;
            foreach (View view in CampiInerbito)
            {
                object valore = GetValoreOControllo<object>(view);

                if (valore == null)
                    contaCampiRilevatiNull++;
                else if ((valore.GetType() == typeof(DateTime) && ((DateTime)valore).Date <= new DateTime(1971, 1, 1)) || valore.GetType() == typeof(int) && ((int)valore) == -1 || valore.GetType() == typeof(double) && ((double)valore) == -1 || valore.GetType() == typeof(bool) && !((bool)valore) || valore.GetType() == typeof(string) && String.IsNullOrWhiteSpace((string)valore))
                    contaCampiRilevatiNull++;
                else
                    contaCampiRilevatiCompilati++;
            }

            // The group counts as filled when at least one of its 30 controls is non-empty.
            // Because the operation date defaults to today, this is true after a normal load even
            // with every other field untouched: 29 empty fields against a count of 30.
            Rilievo.CompilatoInerbimento = contaCampiRilevatiNull != CampiInerbito.Count;
            // Removes filled dates from the total, while the threshold below still uses the total
            // that includes them. Example: a date plus 7 other fields gives 8 filled and 7 without
            // dates, which passes. A date plus 6 fields gives 7 filled, which fails.
            int contaCampiRilevatiSenzaDate = contaCampiRilevatiCompilati - ContaDateCompilate(CampiInerbito);

            if (contaCampiRilevatiSenzaDate != 0 && contaCampiRilevatiCompilati < 8)
            {
                if (IsPage)
                    await DisplayAlert("Attenzione", "Compila tutti i campi", "Ok");
                ControlloFallito(DDlUltimaOperazioneEseguita);
                return;
            }
            // When the survey type does not allow grass-cover data, even one filled field blocks
            // the save. The operation date is not counted here.
            if (TipoRilievo.PermettiDatiInerbimento == 0 && contaCampiRilevatiSenzaDate != 0)
            {
                if (IsPage)
                    await DisplayAlert("Attenzione", "Non puoi modificare un'ora a cui è associata una entry d'inerbimento", "Ok");
                ControlloFallito(DDlUltimaOperazioneEseguita);
                return;
            }

            // The counters are reused for the ripeness group. Resetting them keeps the grass-cover
            // totals out of the second check.
            contaCampiRilevatiNull = 0;
            contaCampiRilevatiCompilati = 0;
            foreach (View view in CampiLavorato)
            {
                object valore = GetValoreOControllo<object>(view);

                if (valore == null)
                    contaCampiRilevatiNull++;
                else if ((valore.GetType() == typeof(DateTime) && ((DateTime)valore).Date <= new DateTime(1971,1,1)) || valore.GetType() == typeof(int) && (int)valore == -1 || valore.GetType() == typeof(double) && (double)valore == -1 || valore.GetType() == typeof(bool) && (bool)valore == false || valore.GetType() == typeof(string) && String.IsNullOrWhiteSpace((string)valore))
                    contaCampiRilevatiNull++;
                else
                    contaCampiRilevatiCompilati++;
            }

            // Same rule as the grass-cover group: with the harvest date at today, 13 empty fields
            // out of 14 still mark the group as filled.
            Rilievo.CompilatoLavorato = contaCampiRilevatiNull != CampiLavorato.Count;
            // Example for this group: the harvest date plus TxtZuccheri and TxtPH alone gives 3
            // filled and 2 without dates, so the check below rejects the save. The harvest date
            // plus 7 other values passes.
            contaCampiRilevatiSenzaDate = contaCampiRilevatiCompilati - ContaDateCompilate(CampiLavorato);

            if (contaCampiRilevatiSenzaDate != 0 && contaCampiRilevatiCompilati < 8)
            {
                if (IsPage)
                    await DisplayAlert("Attenzione", "Compila tutti i campi", "Ok");
                ControlloFallito(DDlMaturitaTecnologicaDellaBacca);
                return;
            }
            // When the survey type does not allow ripeness data, any filled field in that section
            // other than the harvest date blocks the save.
            if (TipoRilievo.PermettiDatiLavorato == 0 && contaCampiRilevatiSenzaDate != 0)
            {
                if (IsPage)
                    await DisplayAlert("Attenzione", "Non puoi modificare un'ora a cui è associata una entry di pregressa", "Ok");
                ControlloFallito(DDlMaturitaTecnologicaDellaBacca);
                return;
            }

            // Reached only when both groups pass. The place code is written again here, so the
            // confirmed record carries this page's Luogo. ConfermaRilievo gets false as a second
            // argument here, unlike the one-argument call in Elimina.
            Rilievo.CompilatiDatiGenerali = true;
            Rilievo.CodiceLuogo = Luogo.Codice;
            await App.Database.ConfermaRilievo(Rilievo, false);
        }

        /// <summary>
        /// Flags the record as deleted and hands it to ConfermaRilievo. The other fields keep
        /// whatever values the record already holds.
        /// </summary>
        private async Task Elimina()
        {
            Rilievo.Eliminato = true;
            await App.Database.ConfermaRilievo(Rilievo);
        }

        /// <summary>
        /// Submit handler for a text area. It looks up a PhotoButton named imageBtn1 through the
        /// sender's name scope and runs its SalvaTuttoCommand with a null parameter. When the
        /// lookup returns null, nothing happens.
        /// </summary>
        private void TextareaWithLabel_OnSubmit(object sender, EventArgs e)
        {
            PhotoButton btn = ((TextareaWithLabel)sender).FindByName<PhotoButton>("imageBtn1");
            
            if (btn != null)
                btn.SalvaTuttoCommand.Execute(null);
        }

        /// <summary>
        /// Rebuilds the required-field rules of the tillage and soil controls from the reason code.
        /// The 16 controls first get a new TypeValidation, so rules from an earlier code are
        /// dropped. Reason codes 5 and 7 stop there and leave the fresh objects in place. Only the
        /// empty string returns early; any other code must parse as an integer.
        /// </summary>
        private async Task ValidaLavorazioni()
        {           
            if (DDlMotivoLavorazioni.ValoreCodice == "")
                return;

            int valore = int.Parse(DDlMotivoLavorazioni.ValoreCodice);

            DDlCoperturaVegetaleSuolo.TypeValidation = new TypeValidation();
            DDlUltimaOperazioneEseguita.TypeValidation = new TypeValidation();
            TxtProfonditaDellaLavorazione.TypeValidation = new TypeValidation();
            DDlZollositaSuperficiale.TypeValidation = new TypeValidation();
            ChkRivoltamentoZolla.TypeValidation = new TypeValidation();
            DDlEfficaciaDellaLavorazione.TypeValidation = new TypeValidation();
            DDlStrutturaSuolo.TypeValidation = new TypeValidation();
            DDlColoreSuolo.TypeValidation = new TypeValidation();
            DDlPietrositaSuolo.TypeValidation = new TypeValidation();
            DDlRistagnoIdricoSuolo.TypeValidation = new TypeValidation();
            TxtSpecieIndicatriciSuolo.TypeValidation = new TypeValidation();
            DDlTessituraSuolo.TypeValidation = new TypeValidation();
            DDlProfonditaSuolo.TypeValidation = new TypeValidation();
            ChkPresenzaDiCarreggiate.TypeValidation = new TypeValidation();
            DDlFertilitaComplessivaSuolo.TypeValidation = new TypeValidation();
            DDlBiodiversitaMicrobiomaSuolo.TypeValidation = new TypeValidation();

            // For any other reason, most controls become required only while they are still empty,
            // so a control that already holds a value keeps the fresh rule. The exceptions are the
            // dependent chain below and the tracks box.
            if (valore != 5 && valore != 7)
            {
                // Code "3" here, or code "12" for the last operation below, makes
                // TxtNoteAvversitaCarenza required instead of the dropdown itself.
                if (String.IsNullOrWhiteSpace(DDlCoperturaVegetaleSuolo.ValoreCodice))
                    DDlCoperturaVegetaleSuolo.TypeValidation = TypeValidation.Required();
                else if (DDlCoperturaVegetaleSuolo.ValoreCodice == "3")
                    TxtNoteAvversitaCarenza.TypeValidation = TypeValidation.Required();

                if (String.IsNullOrWhiteSpace(DDlUltimaOperazioneEseguita.ValoreCodice))
                    DDlUltimaOperazioneEseguita.TypeValidation = TypeValidation.Required();
                else if (DDlUltimaOperazioneEseguita.ValoreCodice == "12")
                    TxtNoteAvversitaCarenza.TypeValidation = TypeValidation.Required();

                // -1 is the missing-number marker set by CaricaPagina.
                if (TxtProfonditaDellaLavorazione.Valore == -1)
                    TxtProfonditaDellaLavorazione.TypeValidation = TypeValidation.Required();

                if (String.IsNullOrWhiteSpace(DDlZollositaSuperficiale.ValoreCodice))
                    DDlZollositaSuperficiale.TypeValidation = TypeValidation.Required();

                // An unchecked box is treated as empty, so this box becomes required whenever it
                // is not ticked.
                if (!ChkRivoltamentoZolla.Valore)
                    ChkRivoltamentoZolla.TypeValidation = TypeValidation.Required();

                if (String.IsNullOrWhiteSpace(DDlEfficaciaDellaLavorazione.ValoreCodice))
                    DDlEfficaciaDellaLavorazione.TypeValidation = TypeValidation.Required();
                
                // Chain of dependent rules. Example: DDlStrutturaSuolo "2" makes DDlColoreSuolo
                // required. DDlColoreSuolo "3" then makes DDlPietrositaSuolo required, and
                // DDlPietrositaSuolo "2" then makes DDlRistagnoIdricoSuolo required.
                // DDlStrutturaSuolo "1", or any DDlColoreSuolo code other than "3", ends the
                // chain. Codes in DDlStrutturaSuolo and DDlPietrositaSuolo must parse as integers
                // here.
                if (String.IsNullOrWhiteSpace(DDlStrutturaSuolo.ValoreCodice))
                    DDlStrutturaSuolo.TypeValidation = TypeValidation.Required();
                else
                {
                    if (int.Parse(DDlStrutturaSuolo.ValoreCodice) > 1)
                    {
                        DDlColoreSuolo.TypeValidation = TypeValidation.Required();

                        if (DDlColoreSuolo.ValoreCodice == "3")
                        {
                            DDlPietrositaSuolo.TypeValidation = TypeValidation.Required();

                            if (String.IsNullOrWhiteSpace(DDlPietrositaSuolo.ValoreCodice))
                                DDlPietrositaSuolo.TypeValidation = TypeValidation.Required();
                            else if (int.Parse(DDlPietrositaSuolo.ValoreCodice) > 1)
                                DDlRistagnoIdricoSuolo.TypeValidation = TypeValidation.Required();
                        }
                    }
                }

                // Independently of the chain above, an empty DDlRistagnoIdricoSuolo is required
                // for every reason other than 5 and 7.
                if (String.IsNullOrWhiteSpace(DDlRistagnoIdricoSuolo.ValoreCodice))
                    DDlRistagnoIdricoSuolo.TypeValidation = TypeValidation.Required();

                if (String.IsNullOrWhiteSpace(DDlTessituraSuolo.ValoreCodice))
                    DDlTessituraSuolo.TypeValidation = TypeValidation.Required();

                if (String.IsNullOrWhiteSpace(DDlProfonditaSuolo.ValoreCodice))
                    DDlProfonditaSuolo.TypeValidation = TypeValidation.Required();

                // Required for these reasons whether it is ticked or not.
                ChkPresenzaDiCarreggiate.TypeValidation = TypeValidation.Required();

                if (String.IsNullOrWhiteSpace(DDlFertilitaComplessivaSuolo.ValoreCodice))
                    DDlFertilitaComplessivaSuolo.TypeValidation = TypeValidation.Required();

                if (String.IsNullOrWhiteSpace(DDlBiodiversitaMicrobiomaSuolo.ValoreCodice))
                    DDlBiodiversitaMicrobiomaSuolo.TypeValidation = TypeValidation.Required();
            }
        }

        /// <summary>
        /// Rebuilds the required-field rules of the grass-cover controls from the origin code. The
        /// 14 listed controls first get a new TypeValidation, which drops earlier rules. Only
        /// origin codes 1 and 3 add rules for the species, cover, height and flowering fields, and
        /// then act on DDlSpeciePresenti. The final TipoCampione check runs for every code that
        /// passes the early return. Example: origin "5" leaves all 14 reset, and only that final
        /// check can add a rule.
        /// </summary>
        private async Task ValidaInerbimento()
        {
            if (DDlOrigineInerbimento.ValoreCodice == "")
                return;

            int valore = int.Parse(DDlOrigineInerbimento.ValoreCodice);

            DDlSpeciePresenti.TypeValidation = new TypeValidation();
            DDlDiversitaDiSpecie.TypeValidation = new TypeValidation();
            TxtCoperturaDelSuolo.TypeValidation = new TypeValidation();
            TxtAltezzaCoticoErboso.TypeValidation = new TypeValidation();
            TxtPercSpecieInFioritura.TypeValidation = new TypeValidation();
            ChkAzoto.TypeValidation = new TypeValidation();
            ChkBoro.TypeValidation = new TypeValidation();
            ChkFerro.TypeValidation = new TypeValidation();
            ChkMagnesio.TypeValidation = new TypeValidation();
            ChkManganese.TypeValidation = new TypeValidation();
            ChkPotassio.TypeValidation = new TypeValidation();
            DDlTipoDiGestioneTraLeFile.TypeValidation = new TypeValidation();
            DDlTipoDiGestioneSottoLeFile.TypeValidation = new TypeValidation();
            DDlMotivoLavorazioni.TypeValidation = new TypeValidation();

            if (valore == 1 || valore == 3)
            {
                if (DDlSpeciePresenti.ValoreCodice == null)
                    DDlSpeciePresenti.TypeValidation = TypeValidation.Required();

                if (DDlDiversitaDiSpecie.ValoreCodice == null)
                    DDlDiversitaDiSpecie.TypeValidation = TypeValidation.Required();

                // -1 is the missing-number marker set by CaricaPagina.
                if (TxtCoperturaDelSuolo.Valore == -1)
                    TxtCoperturaDelSuolo.TypeValidation = TypeValidation.Required();

                if (TxtAltezzaCoticoErboso.Valore == -1)
                    TxtAltezzaCoticoErboso.TypeValidation = TypeValidation.Required();

                if (TxtPercSpecieInFioritura.Valore == -1)
                    TxtPercSpecieInFioritura.TypeValidation = TypeValidation.Required();

                // Branches on the Valore of DDlSpeciePresenti, which must parse as an integer when
                // not blank. A blank value enters neither branch.
                if (!String.IsNullOrWhiteSpace(DDlSpeciePresenti.Valore) && (int.Parse(DDlSpeciePresenti.Valore) > 1))
                {
                    // When the origin dropdown is disabled and the record holds an origin code,
                    // that stored code is put back into the dropdown instead of any rule being
                    // added.
                    if (!DDlOrigineInerbimento.Enabled && Rilievo.CodiceInerbimento != null)
                        DDlOrigineInerbimento.ValoreCodice = Rilievo.CodiceInerbimento;
                    else
                    {
                        if (DDlOrigineInerbimento.ValoreCodice == null)
                            DDlOrigineInerbimento.TypeValidation = TypeValidation.Required();

                        if (DDlOrigineInerbimento.Valore != null && (int.Parse(DDlOrigineInerbimento.ValoreCodice) == 4 || int.Parse(DDlOrigineInerbimento.ValoreCodice) == 5 || int.Parse(DDlOrigineInerbimento.ValoreCodice) == 6))
                        {
                            DDlTipoDiGestioneTraLeFile.TypeValidation = TypeValidation.Required();
                            DDlTipoDiGestioneSottoLeFile.TypeValidation = TypeValidation.Required();
                        }
                    }
                }
                else if (!String.IsNullOrWhiteSpace(DDlSpeciePresenti.Valore) && ((int.Parse(DDlSpeciePresenti.Valore) <= 1)))
                {
                    // A DDlSpeciePresenti value of 1 or less unticks all six deficiency boxes.
                    // These are changes to the controls only, and they reach Rilievo at the next
                    // save.
                    ChkAzoto.Valore = false;
                    ChkBoro.Valore = false;
                    ChkFerro.Valore = false;
                    ChkMagnesio.Valore = false;
                    ChkManganese.Valore = false;
                    ChkPotassio.Valore = false;

                    if (DDlOrigineInerbimento.ValoreCodice == null)
                        DDlOrigineInerbimento.TypeValidation = TypeValidation.Required();
                    if (DDlOrigineInerbimento.Valore != null && (int.Parse(DDlOrigineInerbimento.ValoreCodice) == 4 || int.Parse(DDlOrigineInerbimento.ValoreCodice) == 5 || int.Parse(DDlOrigineInerbimento.ValoreCodice) == 6))
                    {
                        DDlTipoDiGestioneTraLeFile.TypeValidation = TypeValidation.Required();
                        DDlTipoDiGestioneSottoLeFile.TypeValidation = TypeValidation.Required();
                    }
                }
            }

            // Uses the record's TipoCampione, not the DDlTipoCampione dropdown. When it is set and
            // its Codice is neither "IV" nor "MM", the tillage reason becomes required. A null
            // TipoCampione adds no rule.
            if (Rilievo.TipoCampione != null && (Rilievo.TipoCampione.Codice != "IV" && Rilievo.TipoCampione.Codice != "MM"))
                DDlMotivoLavorazioni.TypeValidation = TypeValidation.Required();
        }
    }
}
