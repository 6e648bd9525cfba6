/*
 * Fills the page's input controls from the record held in Rilievo, so that a stored record can be
 * shown and edited. For each drop-down, it searches the matching list of Lista.Riga rows for the
 * row whose Model.Id equals the id stored on the record, and makes that row the selection. After
 * that, it copies flags into check boxes, values into text boxes and dates into the two date
 * pickers. The method only reads Rilievo and the lists and writes to controls. Rilievo must
 * therefore be set and every list filled before it is called; a list filled later leaves its
 * drop-down with no selection.
 */
using System.Linq;

using Xamarin.Forms;

using _jalroVo.Lista;
using System.Net.Http;

namespace _jalroVo.Pagina.Rilievo
{
    public partial class Dati : ContentPage
    {
        #region "GRAPHIC FUNCTION"

        /// <summary>
        /// Each assignment overwrites whatever the control showed, so calling this again after
        /// Rilievo changes refreshes the whole form. A null Rilievo throws a NullReferenceException
        /// at the first point it is read. That point can be inside a lookup lambda or, if the lists
        /// are empty, at the check box assignments, and any controls set before it stay changed.
        /// </summary>
        public void CaricaDatiRilievo()
        {
            // FirstOrDefault returns the first row whose id matches, so with duplicate ids the
            // earlier row wins; it returns null when none matches. The ?. handles rows without a
            // Model: such a row yields a null id, and under C# lifted equality null equals only
            // null, so that row is picked only when the record's id is itself null. Example: with
            // rows of ids 3 and 7, a record id of 7 selects the second row, while a record id of 9
            // selects nothing.
            Lista.Riga<_jalroVo.AvversitaCarenza> numAvversitaCarenza = ListaAvversitaCarenze.FirstOrDefault(x => x.Model?.Id == Rilievo.IdAvversitaCarenza);
            // Assigning the null result of a failed lookup clears the drop-down instead of keeping
            // its previous choice. Every block below repeats this lookup-then-select pattern with
            // its own list and id field.
            DDlAvversitaCarenza.SelectedItem = numAvversitaCarenza;

            Lista.Riga<_jalroVo.StatoVegetativo> numStatoVegetativo = ListaStatoVegetativo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdStatoVegetativo);
            DDlStatoVegetativo.SelectedItem = numStatoVegetativo;

            Lista.Riga<_jalroVo.BBCH> numBBCH = ListaBBCH.FirstOrDefault(x => x.Model?.Id == Rilievo.IdBBCH);
            DDlBBCH.SelectedItem = numBBCH;

            Lista.Riga<_jalroVo.Organo> numOrganoRilevato = ListaOrgano.FirstOrDefault(x => x.Model?.Id == Rilievo.IdOrgano);
            DDlOrganoRilevato.SelectedItem = numOrganoRilevato;

            Lista.Riga<_jalroVo.EtaEpocaGenerazione> numEtaEpocaGenerazione = ListaEtaEpocaGenerazione.FirstOrDefault(x => x.Model?.Id == Rilievo.IdEtaEpocaGenerazione);
            DDlEtaEpocaGenerazione.SelectedItem = numEtaEpocaGenerazione;

            Lista.Riga<_jalroVo.Sporulazione> numSporulazione = ListaSporulazione.FirstOrDefault(x => x.Model?.Id == Rilievo.IdSporulazione);
            DDlSporulazione.SelectedItem = numSporulazione;

            Lista.Riga<_jalroVo.DistribuzioneVigneto> numDistribuzioneVigneto = ListaDistribuzioneVigneto.FirstOrDefault(x => x.Model?.Id == Rilievo.IdDistribuzioneVigneto);
            DDlDistribuzioneVigneto.SelectedItem = numDistribuzioneVigneto;

            Lista.Riga<_jalroVo.DistribuzioneVite> numDistribuzioneVite = ListaDistribuzioneVite.FirstOrDefault(x => x.Model?.Id == Rilievo.IdDistribuuzioneVite);
            DDlDistribuzioneVite.SelectedItem = numDistribuzioneVite;

            Lista.Riga<_jalroVo.TipoCampione> numTipoCampione = ListaTipoCampione.FirstOrDefault(x => x.Model?.Id == Rilievo.IdTipoCampione);
            DDlTipoCampione.SelectedItem = numTipoCampione;

            Lista.Riga<_jalroVo.MotivoCampione> numMotivazioneCampione = ListaMotivoCampione.FirstOrDefault(x => x.Model?.Id == Rilievo.IdMotivoCampione);
            DDlMotivoCampione.SelectedItem = numMotivazioneCampione;

            Lista.Riga<_jalroVo.FaseDiSviluppo> numFaseSviluppo = ListaFaseDiSviluppo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdFaseDiSviluppo);
            DDlFaseDiSviluppo.SelectedItem = numFaseSviluppo;

            // This list and the one below hold the same row type but are searched separately, each
            // with its own id field, so the two drop-downs can show different choices.
            Lista.Riga<_jalroVo.TipoGestioneSuolo> numTipoGestioneFileTraLeVigne = ListaTipoDiGestioneTraLeFile.FirstOrDefault(x => x.Model?.Id == Rilievo.IdTipoDiGestioneTraLeFile);
            DDlTipoDiGestioneTraLeFile.SelectedItem = numTipoGestioneFileTraLeVigne;

            Lista.Riga<_jalroVo.TipoGestioneSuolo> numTipoGestioneFileSottovigne = ListaTipoDiGestioneSottoLeFile.FirstOrDefault(x => x.Model?.Id == Rilievo.IdTipoDiGestioneSottoLeFile);
            DDlTipoDiGestioneSottoLeFile.SelectedItem = numTipoGestioneFileSottovigne;

            Lista.Riga<_jalroVo.OrigineInerbimento> numOriginInervimento = ListaOrigineInerbimento.FirstOrDefault(x => x.Model?.Id == Rilievo.IdOrigineInerbimento);
            DDlOrigineInerbimento.SelectedItem = numOriginInervimento;

            Lista.Riga<_jalroVo.MotivoLavorazione> numMotivoLavorazione = ListaMotivoLavorazione.FirstOrDefault(x => x.Model?.Id == Rilievo.IdMotivoLavorazione);
            DDlMotivoLavorazioni.SelectedItem = numMotivoLavorazione;

            Lista.Riga<_jalroVo.CoperturaVegetaleSuolo> numCopertureVegetaleSuolo = ListaCoperturaVegetaleSuolo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdCoperturaVegetaleSuolo);
            DDlCoperturaVegetaleSuolo.SelectedItem = numCopertureVegetaleSuolo;

            Lista.Riga<_jalroVo.UltimaOperazioneEseguita> numUltimaOperazioneEseguita = ListaUltimaOperazioneEseguita.FirstOrDefault(x => x.Model?.Id == Rilievo.IdUltimaOperazioneEseguita);
            DDlUltimaOperazioneEseguita.SelectedItem = numUltimaOperazioneEseguita;

            Lista.Riga<_jalroVo.SpeciePresenti> numSpeciePresenti = ListaSpeciePresenti.FirstOrDefault(x => x.Model?.Id == Rilievo.IdSpeciePresenti);
            DDlSpeciePresenti.SelectedItem = numSpeciePresenti;

            Lista.Riga<_jalroVo.DiversitaDiSpecie> numDiversitaSpecie = ListaDiversitaDiSpecie.FirstOrDefault(x => x.Model?.Id == Rilievo.IdDiversitaDiSpecie);
            DDlDiversitaDiSpecie.SelectedItem = numDiversitaSpecie;

            Lista.Riga<_jalroVo.ZollositaPercentuale> numZollositaSuperficiale = ListaZollositaSuperficiale.FirstOrDefault(x => x.Model?.Id == Rilievo.IdZollositaPercentuale);
            DDlZollositaSuperficiale.SelectedItem = numZollositaSuperficiale;

            Lista.Riga<_jalroVo.EfficaciaDellaLavorazione> numEfficaciaLavorazione = ListaEfficaciaDellaLavorazione.FirstOrDefault(x => x.Model?.Id == Rilievo.IdEfficaciaDellaLavorazione);
            DDlEfficaciaDellaLavorazione.SelectedItem = numEfficaciaLavorazione;

            Lista.Riga<_jalroVo.StrutturaSuolo> numStrutturaSuolo = ListaStrutturaSuolo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdStrutturaSuolo);
            DDlStrutturaSuolo.SelectedItem = numStrutturaSuolo;

            Lista.Riga<_jalroVo.ColoreSuolo> numColoreSuolo = ListaColoreSuolo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdColoreSuolo);
            DDlColoreSuolo.SelectedItem = numColoreSuolo;

            Lista.Riga<_jalroVo.PietrositaSuolo> numPietrositaSuolo = ListaPietrositaSuolo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdPietrositaSuolo);
            DDlPietrositaSuolo.SelectedItem = numPietrositaSuolo;

            Lista.Riga<_jalroVo.RistagnoIdricoSuolo> numRistagnoIdricoSuolo = ListaRistagnoIdricoSuolo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdRistagnoIdricoSuolo);
            DDlRistagnoIdricoSuolo.SelectedItem = numRistagnoIdricoSuolo;

            Lista.Riga<_jalroVo.TessituraSuolo> numTessituraSuolo = ListaTessituraSuolo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdTessituraSuolo);
            DDlTessituraSuolo.SelectedItem = numTessituraSuolo;

            Lista.Riga<_jalroVo.ProfonditaSuolo> numProfonditaSuolo = ListaProfonditaSuolo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdProfonditaSuolo);
            DDlProfonditaSuolo.SelectedItem = numProfonditaSuolo;

            Lista.Riga<_jalroVo.FertilitaComplessivaSuolo> numFertilitaComplessivaSuolo = ListaFertilitaComplessivaSuolo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdFertilitaComplessivaSuolo);
            DDlFertilitaComplessivaSuolo.SelectedItem = numFertilitaComplessivaSuolo;

            Lista.Riga<_jalroVo.BiodiversitaMicrobiomaSuolo> numBiodiversitaMicrobiomaSuolo = ListaBiodiversitaMicrobiomaSuolo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdBiodiversitaMicrobiomaSuolo);
            DDlBiodiversitaMicrobiomaSuolo.SelectedItem = numBiodiversitaMicrobiomaSuolo;

            Lista.Riga<_jalroVo.MaturitaTecnologicaDellaBacca> numMaturitaTecnologicaDellaBacca = ListaMaturitaTecnologicaDellaBacca.FirstOrDefault(x => x.Model?.Id == Rilievo.IdMaturitaTecnologicaDellaBacca);
            DDlMaturitaTecnologicaDellaBacca.SelectedItem = numMaturitaTecnologicaDellaBacca;

            Lista.Riga<_jalroVo.MaturitaAromaticaDellaPolpa> numMaturitaAromaticaDellaPolpa = ListaMaturitaAromaticaDellaPolpa.FirstOrDefault(x => x.Model?.Id == Rilievo.IdMaturitaAromaticaDellaPolpa);
            DDlMaturitaAromaticaDellaPolpa.SelectedItem = numMaturitaAromaticaDellaPolpa;

            Lista.Riga<_jalroVo.MaturitaDellaBuccia> numMaturitaDellaBuccia = ListaMaturitaDellaBuccia.FirstOrDefault(x => x.Model?.Id == Rilievo.IdMaturitaDellaBuccia);
            DDlMaturitaDellaBuccia.SelectedItem = numMaturitaDellaBuccia;

            Lista.Riga<_jalroVo.MaturitaDeiVinaccioli> numMaturitaDeiVinaccioli = ListaMaturitaDeiVinaccioli.FirstOrDefault(x => x.Model?.Id == Rilievo.IdMaturitaDeiVinaccioli);
            DDlMaturitaDeiVinaccioli.SelectedItem = numMaturitaDeiVinaccioli;

            Lista.Riga<_jalroVo.ValutazioneStatoIdrico> numValutazioneStatoIdrico = ListaValutazioneStatoIdrico.FirstOrDefault(x => x.Model?.Id == Rilievo.IdValutazioneStatoIdrico);
            DDlValutazioneStatoIdrico.SelectedItem = numValutazioneStatoIdrico;

            Lista.Riga<_jalroVo.Sensore> numSensore = ListaSensore.FirstOrDefault(x => x.Model?.Id == Rilievo.IdSensore);
            DDlSensore.SelectedItem = numSensore;

            Lista.Riga<_jalroVo.TipoOrganismoUtile> numTipoOrganismoUtile = ListaTipoOrganismoUtile.FirstOrDefault(x => x.Model?.Id == Rilievo.IdTipoOrganismoUtile);
            DDlTipoOrganismoUtile.SelectedItem = numTipoOrganismoUtile;

            Lista.Riga<_jalroVo.OperazioneEseguita> numOperazioneEseguita = ListaOperazioneEseguita.FirstOrDefault(x => x.Model?.Id == Rilievo.IdOperazioneEseguita);
            DDlOperazioneEseguita.SelectedItem = numOperazioneEseguita;

             Lista.Riga<_jalroVo.TipoFeromone> numTipoFeromone = ListaTipoFeromone.FirstOrDefault(x => x.Model?.Id == Rilievo.IdTipoFeromone);
            DDlTipoFeromone.SelectedItem = numTipoFeromone;

            Lista.Riga<_jalroVo.MorfologiaGrappolo> numMorfologiaGrappolo = ListaMorfologiaGrappolo.FirstOrDefault(x => x.Model?.Id == Rilievo.IdMorfologiaGrappolo);
            DDlMorfologiaGrappolo.SelectedItem = numMorfologiaGrappolo;

            // These two check boxes take the record's flags by direct assignment, unlike the later
            // ones that are compared with true, so the flags are used as they are with no null
            // handling.
            ChkAvversitaCarenzaAssente.IsChecked = Rilievo.PresenzaAvversitaCarenza;
            // The ?. operator leaves the text box null, and so empty, when the value is missing,
            // instead of throwing. Where a value is numeric, ToString() with no format uses the
            // current culture, so 12.5 appears as 12,5 under an Italian culture.
            TxtNrOrganiControllati.Text = Rilievo.NrOrganiControllati?.ToString();
            TxtDiffusionePerc.Text = Rilievo.PercDiffusione?.ToString();
            TxtIntensitaPerc.Text = Rilievo.PercIntensita?.ToString();
            TxtMediaFormeMobiliONidi.Text = Rilievo.NrFormeMobiliNidi?.ToString();
            // Values that are already strings pass through ToString() unchanged; the ?. only
            // avoids calling it on null.
            TxtCodiceTrappolaStrumento.Text = Rilievo.CodTrappolaStrumento?.ToString();
            TxtCattureTrappola.Text = Rilievo.CatturePerTrappola?.ToString();
            ChkCampione.IsChecked = Rilievo.RichiestoCampione;
            TxtCodiceCampione.Text = Rilievo.CodCampione?.ToString();
            TxtNoteCampione.Text = Rilievo.NoteCampione?.ToString();

            // The per-vine counts and measures follow the same rule: a missing value empties its
            // box, and the text shown is whatever ToString() produces, with no rounding or unit
            // added here.
            TxtNrGemmeVite.Text = Rilievo.NrGemmePerVite?.ToString();
            TxtNrGermogliVite.Text = Rilievo.NrGermogliPerVite?.ToString();
            TxtNrGrappoliVite.Text = Rilievo.NrGrappoliPerVite?.ToString();
            TxtLunghezzaGermogliMediaPerVite.Text = Rilievo.LungMediaGermogliPerVite?.ToString();
            TxtPesoMedioDiPotaturaPerVite.Text = Rilievo.PesoLegnoPotaturaPerVite?.ToString();
            TxtSFEPerVite.Text = Rilievo.SFEPerVite?.ToString();
            TxtPercGrappoliEspostiPerVite.Text = Rilievo.PercGrappoliEspostiPerVite?.ToString();
            TxtPotenzialeIdricoMpaPerVite.Text = Rilievo.PotenzialeIdricoPerVite?.ToString();
            TxtPesoMedioGrappoli.Text = Rilievo.PesoMedioGrappolo?.ToString();
            // If these properties are nullable bools, comparing with true turns both false and
            // null into an unchecked box, so the form shows an unrecorded nutrient the same way as
            // one recorded as false.
            ChkAzoto.IsChecked = Rilievo.Azoto == true;
            ChkBoro.IsChecked = Rilievo.Boro== true;
            ChkFerro.IsChecked = Rilievo.Ferro == true;
            ChkMagnesio.IsChecked = Rilievo.Magnesio == true;
            ChkManganese.IsChecked = Rilievo.Manganese == true;
            ChkPotassio.IsChecked = Rilievo.Potassio == true;
            ChkAltraAvversita.IsChecked = Rilievo.AltraCarenza == true;
            TxtNoteAvversitaCarenza.Text = Rilievo.NoteCarenza?.ToString();
                   
            // Nothing here checks ranges, so a percentage above 100 or a negative pH is displayed
            // exactly as stored.
            TxtPercFallanze.Text = Rilievo.PercFallanze?.ToString();
            TxtZuccheri.Text = Rilievo.Zuccheri?.ToString();
            TxtAciditaTotale.Text = Rilievo.AciditaTotale?.ToString();
            TxtPH.Text = Rilievo.PH?.ToString();
            TxtAcMalico.Text = Rilievo.AcMalico?.ToString();
            TxtTinta.Text = Rilievo.Tinta?.ToString();
            TxtAltezzaChioma.Text = Rilievo.AltezzaChioma?.ToString();
            TxtLarghezzaChioma.Text = Rilievo.LarghezzaChioma?.ToString();
            TxtDistanzaPianteSullaFila.Text = Rilievo.DistanzaPianteSullaFila?.ToString();
            TxtSpaziVuoti.Text = Rilievo.SpaziVuoti?.ToString();
            TxtFormaAllevamento.Text = Rilievo.FormaAllevamento?.ToString();
            TxtValutazioneGlobaleVigneto.Text = Rilievo.ValutazioneGlobaleVigneto?.ToString();
            TxtProduzioneStimataPerCeppo.Text = Rilievo.ProduzioneStimataPerCeppo?.ToString();

            // The dates go straight into the pickers' Data property with no conversion, so
            // whatever the record holds is handed to the picker to display.
            PikDataOperazione.Data = Rilievo.DataOperazione;
            PikDataDiVendemmia.Data = Rilievo.DataDiVendemmia;
            TxtProfonditaDellaLavorazione.Text = Rilievo.ProfonditaDellaLavorazione?.ToString();
            // The same == true rule applies to this flag and to the later carriageway flag.
            ChkRivoltamentoZolla.IsChecked = Rilievo.RivoltamentoZolla == true;

            TxtCoperturaDelSuolo.Text = Rilievo.CoperturaDelSuolo?.ToString();
            TxtAltezzaCoticoErboso.Text = Rilievo.AltezzaCoticoErboso?.ToString();
            TxtPercSpecieInFioritura.Text = Rilievo.PercSpecieInFioritura?.ToString();
            TxtSpecieIndicatriciSuolo.Text = Rilievo.SpecieIndicatriciSuolo?.ToString();
            ChkPresenzaDiCarreggiate.IsChecked = Rilievo.PresenzaDiCarreggiate == true;

            // These last values close the form. The method returns nothing and reports no
            // unmatched ids, so a caller learns of an id with no matching row only from an empty
            // drop-down.
            TxtProduzioneTotaleDelVigneto.Text = Rilievo.ProduzioneTotaleDelVigneto?.ToString();
            TxtFertilitaCaratteristica.Text = Rilievo.FertilitaCaratteristica?.ToString();
            TxtPesoMedioGrappoloPesato.Text = Rilievo.PesoMedioGrappoloPesato?.ToString();
        }

        #endregion
    }
}
