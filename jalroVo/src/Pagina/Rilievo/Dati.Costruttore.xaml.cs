/*
 * Code-behind for the page where the data of one survey (Rilievo) are entered. The constructor
 * copies the place's vineyard, vine, variety and body onto the survey, publishes the survey as
 * App.RilievoInCorso, wires every control event and then loads the survey's data. The handlers
 * write parsed values straight into the shared Rilievo, recompute the derived figures (SFE per
 * vine, estimated clusters and production), and show or hide field groups from the dropdown
 * choices. Calculator buttons open one of several modal calculator pages, chosen from the survey
 * type and the visible fields; each page receives this page and the same Rilievo.
 */
using _jalroVo.Lista;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;


namespace _jalroVo.Pagina.Rilievo
{
    public partial class Dati : ContentPage
    {
        #region FIELDS

        /// <summary>
        /// Set once in the constructor. TipoRilievo is read from the survey passed in, so that
        /// survey must already carry its type. Rilievo is the record that every handler below reads
        /// from and writes into.
        /// </summary>
        private TipoRilievo TipoRilievo;
        private Luogo Luogo;
        private _jalroVo.Rilievo Rilievo;

        /// <summary>
        /// The grassed-soil fields and the tilled-soil fields, shown or hidden as a group by the
        /// soil-management selection (VisibilitaCampiInerbito, VisibilitaCampiLavorato).
        /// </summary>
        private List<View> CampiInerbito;
        private List<View> CampiLavorato;

        //***************************************************************************** indici
        Lista.Righe<AvversitaCarenza>               ListaAvversitaCarenze               = new Lista.Righe<AvversitaCarenza>();
        Lista.Righe<EtaEpocaGenerazione>            ListaEtaEpocaGenerazione            = new Lista.Righe<EtaEpocaGenerazione>();
        /// <summary>
        /// Reloaded from Common.GetBBCH whenever a development phase is chosen, so it only ever
        /// holds the stages of the current phase.
        /// </summary>
        Lista.Righe<BBCH>                           ListaBBCH                           = new Lista.Righe<BBCH>();
        Lista.Righe<StatoVegetativo>                ListaStatoVegetativo                = new Lista.Righe<StatoVegetativo>();
        /// <summary>
        /// Searched by model Id when a development phase is picked, to preselect the organ that the
        /// phase points to.
        /// </summary>
        Lista.Righe<Organo>                         ListaOrgano                         = new Lista.Righe<Organo>();
        Lista.Righe<Sporulazione>                   ListaSporulazione                   = new Lista.Righe<Sporulazione>();
        Lista.Righe<DistribuzioneVigneto>           ListaDistribuzioneVigneto           = new Lista.Righe<DistribuzioneVigneto>();
        Lista.Righe<DistribuzioneVite>              ListaDistribuzioneVite              = new Lista.Righe<DistribuzioneVite>();
        Lista.Righe<TipoCampione>                   ListaTipoCampione                   = new Lista.Righe<TipoCampione>();
        Lista.Righe<MotivoCampione>                 ListaMotivoCampione                 = new Lista.Righe<MotivoCampione>();
        Lista.ListaAutocomplete<string>             ListaCodiciTrappole                 = new Lista.ListaAutocomplete<string>();
        Lista.Righe<FaseDiSviluppo>                 ListaFaseDiSviluppo                 = new Lista.Righe<FaseDiSviluppo>();
        Lista.Righe<ValutazioneStatoIdrico>         ListaValutazioneStatoIdrico         = new Lista.Righe<ValutazioneStatoIdrico>();
        Lista.Righe<BiodiversitaMicrobiomaSuolo>    ListaBiodiversitaMicrobiomaSuolo    = new Lista.Righe<BiodiversitaMicrobiomaSuolo>();
        Lista.Righe<ColoreSuolo>                    ListaColoreSuolo                    = new Lista.Righe<ColoreSuolo>();
        Lista.Righe<CoperturaVegetaleSuolo>         ListaCoperturaVegetaleSuolo         = new Lista.Righe<CoperturaVegetaleSuolo>();
        Lista.Righe<FertilitaComplessivaSuolo>      ListaFertilitaComplessivaSuolo      = new Lista.Righe<FertilitaComplessivaSuolo>();
        Lista.Righe<PietrositaSuolo>                ListaPietrositaSuolo                = new Lista.Righe<PietrositaSuolo>();
        Lista.Righe<ProfonditaSuolo>                ListaProfonditaSuolo                = new Lista.Righe<ProfonditaSuolo>();
        Lista.Righe<RistagnoIdricoSuolo>            ListaRistagnoIdricoSuolo            = new Lista.Righe<RistagnoIdricoSuolo>();
        Lista.Righe<SpecieIndicatriciSuolo>         ListaSpecieIndicatriciSuolo         = new Lista.Righe<SpecieIndicatriciSuolo>();
        Lista.Righe<StrutturaSuolo>                 ListaStrutturaSuolo                 = new Lista.Righe<StrutturaSuolo>();
        Lista.Righe<TessituraSuolo>                 ListaTessituraSuolo                 = new Lista.Righe<TessituraSuolo>();
        Lista.Righe<SpeciePresenti>                 ListaSpeciePresenti                 = new Lista.Righe<SpeciePresenti>();
        Lista.Righe<TipoGestioneSuolo>              ListaTipoDiGestioneTraLeFile        = new Lista.Righe<TipoGestioneSuolo>();
        Lista.Righe<TipoGestioneSuolo>              ListaTipoDiGestioneSottoLeFile      = new Lista.Righe<TipoGestioneSuolo>();
        Lista.Righe<MotivoLavorazione>              ListaMotivoLavorazione              = new Lista.Righe<MotivoLavorazione>();
        Lista.Righe<OrigineInerbimento>             ListaOrigineInerbimento             = new Lista.Righe<OrigineInerbimento>();
        Lista.Righe<UltimaOperazioneEseguita>       ListaUltimaOperazioneEseguita       = new Lista.Righe<UltimaOperazioneEseguita>();
        Lista.Righe<DiversitaDiSpecie>              ListaDiversitaDiSpecie              = new Lista.Righe<DiversitaDiSpecie>();
        Lista.Righe<ZollositaPercentuale>           ListaZollositaSuperficiale          = new Lista.Righe<ZollositaPercentuale>();
        Lista.Righe<EfficaciaDellaLavorazione>      ListaEfficaciaDellaLavorazione      = new Lista.Righe<EfficaciaDellaLavorazione>();
        Lista.Righe<MaturitaTecnologicaDellaBacca>  ListaMaturitaTecnologicaDellaBacca  = new Lista.Righe<MaturitaTecnologicaDellaBacca>();
        Lista.Righe<MaturitaAromaticaDellaPolpa>    ListaMaturitaAromaticaDellaPolpa    = new Lista.Righe<MaturitaAromaticaDellaPolpa>();
        Lista.Righe<MaturitaDellaBuccia>            ListaMaturitaDellaBuccia            = new Lista.Righe<MaturitaDellaBuccia>();
        Lista.Righe<MaturitaDeiVinaccioli>          ListaMaturitaDeiVinaccioli          = new Lista.Righe<MaturitaDeiVinaccioli>();
        Lista.Righe<Sensore>                        ListaSensore                        = new Lista.Righe<Sensore>();
        Lista.Righe<TipoOrganismoUtile>             ListaTipoOrganismoUtile             = new Lista.Righe<TipoOrganismoUtile>();
        Lista.Righe<OperazioneEseguita>             ListaOperazioneEseguita             = new Lista.Righe<OperazioneEseguita>();
        Lista.Righe<TipoFeromone>                   ListaTipoFeromone                   = new Lista.Righe<TipoFeromone>();
        Lista.Righe<MorfologiaGrappolo>             ListaMorfologiaGrappolo             = new Lista.Righe<MorfologiaGrappolo>();

        bool FirstAppearing = true;

        #endregion

        /// <summary>
        /// The order of steps matters. The survey fields are filled first, the two field groups are
        /// built before ImpostaCampi runs, and every handler is attached and App.RilievoInCorso set
        /// before CaricaDatiRilievo loads the data.
        /// </summary>
        public Dati(_jalroVo.Rilievo rilievo, Luogo luogo)
        {
            InitializeComponent();

            Rilievo = rilievo;
            TipoRilievo = rilievo.TipoRilievo;
            Luogo = luogo;

			//aggiorno con nuove info
            Rilievo.IdTipoRilievo = TipoRilievo.Id;
            Rilievo.TipoRilievo = TipoRilievo;

            // Each id is taken with ?. so that a place without a vineyard, vine, variety or body
            // leaves both the id and the object null instead of throwing.
            Rilievo.IdVigna = Luogo.Vigna?.Id;
            Rilievo.Vigna = Luogo.Vigna;

            Rilievo.IdVigneto = Luogo.Vigneto?.Id;
            Rilievo.Vigneto = Luogo.Vigneto;

            Rilievo.IdVitigno = Luogo.Vitigno?.Id;
            Rilievo.Vitigno = Luogo.Vitigno;

            Rilievo.IdEnte = Luogo.Ente?.Id;
            Rilievo.Ente = Luogo.Ente;
            
            ToolbarMid.Text = TipoRilievo.Descrizione;
            ToolbarMid.Click += ToolbarMid_Clicked;
            ToolbarBottom.BtnLeftClick += ToolbarBottom_BtnLeftClick;

            // Dropdown and entry views that are toggled together when the between-row or under-row
            // management is set to grassed or to tilled.
            CampiInerbito = new List<View>
            {
                DDlSpeciePresenti, DDlDiversitaDiSpecie, TxtCoperturaDelSuolo, TxtAltezzaCoticoErboso, TxtPercSpecieInFioritura
            };

            CampiLavorato = new List<View>
            {
                TxtProfonditaDellaLavorazione, DDlZollositaSuperficiale, ChkRivoltamentoZolla, DDlEfficaciaDellaLavorazione
            };
            ImpostaCampi();
            
            BtnAvanti.Click += BtnAvanti_Click;
            BtnFoto.Click += BtnFoto_Click;
            ChkCampione.CheckedChanged += ChkCampione_CheckedChanged;
            DDlAvversitaCarenza.SelelectedItemChanged += DDlAvversitaCarenza_SelelectedItemChanged;
            DDlOrganoRilevato.SelelectedItemChanged += DDlOrganoRilevato_SelelectedItemChanged;

            TxtNrGrappoliVite.TextChanged += TxtNrGrappoliVite_TextChanged;
            TxtPesoMedioGrappoli.TextChanged += TxtPesoMedioGrappoli_TextChanged;
            TxtFertilitaCaratteristica.TextChanged += TxtFertilitaCaratteristica_TextChanged;

            DDlBBCH.SelelectedItemChanged += DDlBBCH_SelelectedItemChanged;
            // Both management dropdowns share one handler, so whichever of them changes last
            // decides which field group is shown.
            DDlTipoDiGestioneTraLeFile.SelelectedItemChanged += DDlTipoDiGestioneFile_SelelectedItemChanged;
            DDlTipoDiGestioneSottoLeFile.SelelectedItemChanged += DDlTipoDiGestioneFile_SelelectedItemChanged;
            DDlFaseDiSviluppo.SelelectedItemChanged += DDlFaseDiSviluppo_SelelectedItemChanged;

            TxtPesoMedioGrappoli.PlusClicked += TxtPesoMedioGrappoli_PlusClicked;
            TxtPesoMedioGrappoli.MinusClicked += TxtPesoMedioGrappoli_MinusClicked;

            BtnValutazioneAnalitica.Click += BtnValutazioneAnalitica_Click;
            BtnValutazioneSintetica.Click += BtnValutazioneSintetica_Click;

            TxtNrOrganiControllati.CalcClicked += TxtNrOrganiControllati_CalcClicked;
            DDlMorfologiaGrappolo.CalcClicked += DDlMorfologiaGrappolo_CalcClicked;

            TxtAltezzaChioma.TextChanged += TxtAltezzaChioma_TextChanged;
            TxtLarghezzaChioma.TextChanged += TxtLarghezzaChioma_TextChanged;
            TxtDistanzaPianteSullaFila.TextChanged += TxtDistanzaPianteSullaFila_TextChanged;
            TxtSpaziVuoti.TextChanged += TxtSpaziVuoti_TextChanged;
            TxtFormaAllevamento.TextChanged += TxtFormaAllevamento_TextChanged;

            ChkAvversitaCarenzaAssente.CheckedChanged += ChkAvversitaCarenzaAssente_CheckedChanged;
            TxtCodiceTrappolaStrumento.QRCodeClicked += TxtCodiceTrappolaStrumento_QRCodeClicked;

            TxtNrGemmeVite.TextChanged += TxtNrGemmeVite_TextChanged;


            App.RilievoInCorso = Rilievo;
            CaricaDatiRilievo();
        }

        /// <summary>
        /// Stores the parsed bud count, then recomputes estimated clusters and estimated
        /// production, in the same order as the fertility handler below.
        /// </summary>
        private void TxtNrGemmeVite_TextChanged(object sender, TextChangedEventArgs e)
        {
            Rilievo.NrGemmePerVite = TxtNrGemmeVite.Text.ToDecimal();
            RicalcolaGrappoliStimati();
            RicalcolaProduzioniStimate();
        }

        private void TxtFertilitaCaratteristica_TextChanged(object sender, TextChangedEventArgs e)
        {
            Rilievo.FertilitaCaratteristica = TxtFertilitaCaratteristica.Text.ToDecimal();
            RicalcolaGrappoliStimati();
            RicalcolaProduzioniStimate();
        }

        /// <summary>
        /// Only a confirmed dialog discards the survey: App.RilievoInCorso is cleared,
        /// Common.CancellaRilievoInCorso is called, and the stack is popped to the root. Cancelling
        /// leaves everything as it was.
        /// </summary>
        private async Task ToolbarBottom_BtnLeftClick(object arg1, EventArgs arg2)
        {
            if (await DisplayAlert(Properties.Testo.conferma, Properties.Testo.dialog_torna_indietro_rilievo, Properties.Testo.SI, Properties.Testo.annulla))
            {
                App.RilievoInCorso = null;
                Common.CancellaRilievoInCorso();
                await Navigation.PopToRootAsync(true);
            }
        }

        /// <summary>
        /// Fills the trap or instrument code from a scanned QR code. A null result, as when the
        /// scan is dismissed, returns early, and any exception is caught, so in both cases the
        /// typed code stays unchanged.
        /// </summary>
        private async Task TxtCodiceTrappolaStrumento_QRCodeClicked(object arg1, EventArgs arg2)
        {
            try
            {
                var options = new MobileBarcodeScanningOptions();
                var scanner = new ZXing.Mobile.MobileBarcodeScanner() { TopText = "QR Code" };
                var result = await scanner.Scan(options);
                if (result == null)
                    return;

                TxtCodiceTrappolaStrumento.Text = result.Text;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Acts only when the box becomes checked; unchecking does nothing. If DatiValidi fails the
        /// page stays as it is. Otherwise SalvaDatiRilievo runs before the Note page is built on
        /// the same Rilievo.
        /// </summary>
        private async void ChkAvversitaCarenzaAssente_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if(e.Value)
            {
                if (!DatiValidi())
                    return;

                SalvaDatiRilievo();
                Note pag = new Note(Rilievo);
                await Navigation.PushAsync(pag);
            }
        }

        /// <summary>
        /// Opens the cluster-morphology calculator modally, handing it this page and the shared
        /// survey.
        /// </summary>
        private async Task DDlMorfologiaGrappolo_CalcClicked(object arg1, EventArgs arg2)
        {
            var page = new CalcolatriceMorfologiaGrappolo(this, Rilievo);
            await Navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Each of the five canopy and row entries triggers a full SFE recompute from all five
        /// values, so editing any one of them refreshes the result.
        /// </summary>
        private void TxtFormaAllevamento_TextChanged(object sender, TextChangedEventArgs e)
        {
            RicalcolaSFE();
        }

        private void TxtSpaziVuoti_TextChanged(object sender, TextChangedEventArgs e)
        {
            RicalcolaSFE();
        }

        private void TxtDistanzaPianteSullaFila_TextChanged(object sender, TextChangedEventArgs e)
        {
            RicalcolaSFE();
        }

        private void TxtLarghezzaChioma_TextChanged(object sender, TextChangedEventArgs e)
        {
            RicalcolaSFE();
        }

        private void TxtAltezzaChioma_TextChanged(object sender, TextChangedEventArgs e)
        {
            RicalcolaSFE();
        }

        /// <summary>
        /// Returns without touching TxtSFEPerVite while any of the five values is missing, so the
        /// last shown result stays. For example, height 2, width 1, spacing 1, gaps 1 and form 1
        /// give walls 2*1*2=4, top 1*1=1, sum 5, then 5/10000=0.0005 times 1 times 1. The result is
        /// written with at most two decimals.
        /// </summary>
        private void RicalcolaSFE()
        {
            // Both walls of the canopy count, so the height times the row spacing is doubled; the
            // top is added and, once the total is divided by 10000, the other factors are
            // multiplied in.
            const int latiParete = 2;
            const int mqPerHa = 10000;

            var altezzaChioma = TxtAltezzaChioma.Text.ToDecimal();
            var larghezzaChioma = TxtLarghezzaChioma.Text.ToDecimal();
            var distanzaSullaFila = TxtDistanzaPianteSullaFila.Text.ToDecimal();
            var spaziVuoti = TxtSpaziVuoti.Text.ToDecimal();
            var formaAllevamento = TxtFormaAllevamento.Text.ToDecimal();

            if (!altezzaChioma.HasValue || !larghezzaChioma.HasValue || !distanzaSullaFila.HasValue || !spaziVuoti.HasValue || !formaAllevamento.HasValue)
                return;

            var mqSuperfice = altezzaChioma * distanzaSullaFila;
            var mqPareti = mqSuperfice * latiParete;
            var mqPianta = larghezzaChioma * distanzaSullaFila;
            var somma = mqPareti + mqPianta;
            var perHa = somma / mqPerHa;
            var conSpaziVuoti = perHa * spaziVuoti;
            var result = conSpaziVuoti * formaAllevamento;

            TxtSFEPerVite.Text = result?.ToString("0.##");
        }

        /// <summary>
        /// A selection without a model (such as a cleared dropdown) is ignored. Otherwise the phase
        /// is stored both as an object and as an id on the survey.
        /// </summary>
        private async Task DDlFaseDiSviluppo_SelelectedItemChanged(object arg1, RigaSelezionataEventArgs arg2)
        {
            var model = (arg2.SelectedItem as Riga<FaseDiSviluppo>)?.Model;
            if (model == null)
                return;

            Rilievo.FaseDiSviluppo = model;
            Rilievo.IdFaseDiSviluppo = model.Id;

            // FirstOrDefault yields null when no organ has the phase's IdOrgano, and that null is
            // then selected. The organ handler is awaited directly with the same row and its
            // index.
            var organo = ListaOrgano.FirstOrDefault(x => x.Model.Id == model.IdOrgano);
            DDlOrganoRilevato.SelectedItem = organo;

            await DDlOrganoRilevato_SelelectedItemChanged(this, new RigaSelezionataEventArgs(organo, ListaOrgano.IndexOf(organo)));

            // The BBCH rows are rebuilt for the new phase and the selection is cleared, so a stage
            // from the previous phase cannot stay selected.
            var lista = Common.GetBBCH(Rilievo.FaseDiSviluppo);
            ListaBBCH.Reload(lista);
            DDlBBCH.SelectedItem = null;
        }

        /// <summary>
        /// The survey type is tested first, so FALLANZE, MORFOLOGIA_GRAPPOLO, OIDIO and
        /// MAL_DELL_ESCA always get their own calculator, even with BBCH visible. For other types,
        /// the BBCH calculator needs a visible BBCH dropdown and a chosen phase. Next comes the
        /// class calculator when Rilievo.CalcolatriceClassi() is true, and the numeric calculator
        /// otherwise.
        /// </summary>
        private async Task TxtNrOrganiControllati_CalcClicked(object arg1, EventArgs arg2)
        {
            if (TipoRilievo.Id == (int)TipoRilievo.Enum.FALLANZE)
            {
                //malattie fallanze
                var page = new CalcolatriceFallanze(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
            else if (TipoRilievo.Id == (int)TipoRilievo.Enum.MORFOLOGIA_GRAPPOLO)
            {
                //caratteristiche produttive
                var page = new CalcolatriceMorfologiaGrappolo(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
            else if (TipoRilievo.Id == (int)TipoRilievo.Enum.OIDIO)
            {
                //stima legno
                var page = new CalcolatriceStima(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
            else if (TipoRilievo.Id == (int)TipoRilievo.Enum.MAL_DELL_ESCA)
            {
                //mal dell'esca
                var page = new CalcolatriceMalDellEsca(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
            else if (DDlBBCH.IsVisible && Rilievo.FaseDiSviluppo != null)
            {
                var page = new CalcolatriceBBCH(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
            else if(Rilievo.CalcolatriceClassi())
            {
                var page = new CalcolatriceClassi(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
            else
            {
                var page = new CalcolatriceNumerica(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
        }

        /// <summary>
        /// Soil-management surveys keep their field visibility as it is. For other types, a cleared
        /// selection hides both groups. LAVORATO shows only the tilled group, INERBITO shows only
        /// the grassed group, and any other type hides both. Example: choosing LAVORATO between
        /// rows and then INERBITO under rows leaves only the grassed fields visible.
        /// </summary>
        private async Task DDlTipoDiGestioneFile_SelelectedItemChanged(object arg1, RigaSelezionataEventArgs arg2)
        {
            if (TipoRilievo.Id == (int)TipoRilievo.Enum.GESTIONE_DEL_SUOLO)
                return;

            if (arg2.SelectedItem == null)
            {
                VisibilitaCampiInerbito(false);
                VisibilitaCampiLavorato(false);
                return;
            }

            var tipo = (arg2.SelectedItem as Riga<TipoGestioneSuolo>).Model;
            if(tipo.Id == (int)TipoGestioneSuolo.Enum.LAVORATO)
            {
                VisibilitaCampiInerbito(false);
                VisibilitaCampiLavorato(true);
            }                
            else if(tipo.Id == (int)TipoGestioneSuolo.Enum.INERBITO)
            {
                VisibilitaCampiInerbito(true);
                VisibilitaCampiLavorato(false);
            }
            else
            {
                VisibilitaCampiInerbito(false);
                VisibilitaCampiLavorato(false);
            }
        }

        /// <summary>
        /// A selection without a model is ignored. Only the stage with Id 89 shows the harvest
        /// date, total vineyard production and weighed cluster weight fields; every other stage
        /// hides them.
        /// </summary>
        private async Task DDlBBCH_SelelectedItemChanged(object arg1, RigaSelezionataEventArgs arg2)
        {
            var model = (arg2.SelectedItem as Riga<BBCH>)?.Model;
            if (model == null)
                return;
            
            if (model.Id == 89)
            {
                PikDataDiVendemmia.IsVisible = true;
                TxtProduzioneTotaleDelVigneto.IsVisible = true;
                TxtPesoMedioGrappoloPesato.IsVisible = true;
            }
            else
            {
                PikDataDiVendemmia.IsVisible = false;
                TxtProduzioneTotaleDelVigneto.IsVisible = false;
                TxtPesoMedioGrappoloPesato.IsVisible = false;
            }

            // An empty organ count is set to 1 on both the survey and the entry; a count already
            // typed is kept.
            if (TxtNrOrganiControllati.Text.IsEmpty())
            {
                Rilievo.NrOrganiControllati = 1;
                TxtNrOrganiControllati.Text = Rilievo.NrOrganiControllati.ToString();
            }
        }

        /// <summary>
        /// MAL_DELL_ESCA gets its own calculator; every other survey type gets the estimate
        /// calculator.
        /// </summary>
        private async Task BtnValutazioneSintetica_Click(object arg1, EventArgs arg2)
        {
            if (TipoRilievo.Id == (int)TipoRilievo.Enum.MAL_DELL_ESCA)
            {
                //mal dell'esca
                var page = new CalcolatriceMalDellEsca(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
            else
            {
                var page = new CalcolatriceStima(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
        }

        /// <summary>
        /// Unlike the organ-count calculator button, this one checks the class calculator before
        /// BBCH, and it opens the insect calculator when the organ count, diffusion percentage and
        /// mobile-forms-or-nests fields are all visible. So a survey that satisfies both
        /// CalcolatriceClassi() and the BBCH test gets the class calculator here but the BBCH one
        /// from the organ-count button.
        /// </summary>
        private async Task BtnValutazioneAnalitica_Click(object arg1, EventArgs arg2)
        {
            if(TipoRilievo.Id == (int)TipoRilievo.Enum.MAL_DELL_ESCA)
            {             
                //mal dell'esca
                var page = new CalcolatriceMalDellEsca(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
            else if(Rilievo.CalcolatriceClassi())
            {
                var page = new CalcolatriceClassi(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
            else if (TxtNrOrganiControllati.IsVisible && TxtDiffusionePerc.IsVisible && TxtMediaFormeMobiliONidi.IsVisible)
            {
                var page = new CalcolatriceInsetti(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }                
            else if (DDlBBCH.IsVisible && Rilievo.FaseDiSviluppo != null)
            {
                var page = new CalcolatriceBBCH(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
            else
            {
                var page = new CalcolatriceNumerica(this, Rilievo);
                await Navigation.PushModalAsync(page);
            }
        }

        private async Task ToolbarMid_Clicked(object sender, EventArgs e)
        {
            await GotoBack();
        }

        /// <summary>
        /// Works only when the vineyard has a mean cluster weight. The variation is cumulative on
        /// the survey and always applied to the vineyard's base weight, so it does not compound.
        /// Example: base 200, variation 0 to 0.05, giving 200*1.05=210; a second click gives 0.10
        /// and 220.
        /// </summary>
        private void TxtPesoMedioGrappoli_PlusClicked(object sender, EventArgs e)
        {
            if (Luogo.Vigneto?.PesoMedioGrappolo != null)
            {
                Rilievo.VariazionePesoMedioGrappolo += 0.05m;
                var pesoMedioGrappoloVigneto = Utils.ConvertBack(Luogo.Vigneto.PesoMedioGrappolo, UnitaDiMisuraBase.GRAMMI);
                TxtPesoMedioGrappoli.Text = (pesoMedioGrappoloVigneto * (1m + Rilievo.VariazionePesoMedioGrappolo)).ToString();
            }
        }

        /// <summary>
        /// The mirror of the plus button: 0.05 is subtracted from the same cumulative variation.
        /// Example: base 200 with variation 0.05 goes to 0, giving 200*1=200.
        /// </summary>
        private void TxtPesoMedioGrappoli_MinusClicked(object sender, EventArgs e)
        {
            if (Luogo.Vigneto?.PesoMedioGrappolo != null)
            {
                Rilievo.VariazionePesoMedioGrappolo -= 0.05m;
                var pesoMedioGrappoloVigneto = Utils.ConvertBack(Luogo.Vigneto.PesoMedioGrappolo, UnitaDiMisuraBase.GRAMMI);
                TxtPesoMedioGrappoli.Text = (pesoMedioGrappoloVigneto * (1m + Rilievo.VariazionePesoMedioGrappolo)).ToString();
            }
        }

        /// <summary>
        /// Stores the parsed weight and recomputes only estimated production; the estimated cluster
        /// count is not affected by the weight.
        /// </summary>
        private void TxtPesoMedioGrappoli_TextChanged(object sender, TextChangedEventArgs e)
        {
            Rilievo.PesoMedioGrappolo = TxtPesoMedioGrappoli.Text.ToDecimal();
            RicalcolaProduzioniStimate();
        }
    }
}
