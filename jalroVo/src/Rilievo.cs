/*
 * Holds one field survey record stored in the Rilievi table through sqlite-net. It has optional
 * lookup keys, measured values and fields for the related objects those keys point to. Derived
 * figures are computed on demand and never touch the database. Collezione entries give shares of
 * plants by ValoreConteggiato, which are scaled by the linked Vigneto's plant count. Bunch counts
 * times average bunch weight give yields per plant, per hectare and per vineyard. Threshold
 * lookups prefer AvversitaCarenza and fall back to TipoRilievo, so those objects and Vigneto must
 * be filled in before the derived methods are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.IO;
using Newtonsoft.Json;

namespace _jalroVo
{
    /// <summary>
    /// sqlite-net maps only public properties to columns, so the public fields further down
    /// (Collezione, Documenti and the lookup objects) are not stored and come back empty or null
    /// after a read.
    /// </summary>
    [Table("Rilievi")]
    public class Rilievo
    {
        // Attributi interni
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Optional foreign keys where null means the relation is unset; resolved rows live in
        /// object fields further down, for example IdVigneto and Vigneto.
        /// </summary>
        public int? IdAvversitaCarenza { get; set; }
        public int? IdEnte { get; set; }
        public int? IdVigna { get; set; }
        public int? IdVigneto { get; set; }
        public int? IdSubVigneto { get; set; }
        public int? IdVitigno { get; set; }
        public bool PuntoRilievoSpot { get; set; }
        public bool NecessariAggiornamentiPuntoRilievo { get; set; }
        public string NoteIdentificazionePuntoRilievo { get; set; }

        public bool Offline { get; set; }
        public double? Latitudine { get; set; }
        public double? Longitudine { get; set; }
        public int? PrecisioneGPS { get; set; }
        /// <summary>
        /// Unlike the keys above this one is required, and the threshold methods fall back to the
        /// TipoRilievo object when AvversitaCarenza gives no value.
        /// </summary>
        public int IdTipoRilievo { get; set; }

        //Avversità o carenze rilevate?
        public bool PresenzaAvversitaCarenza { get; set; }

        //Note
        public string NoteRilievo { get; set; }

        //Parametri da notificare ad Ente dopo modifica del rilievo
        public bool NotificareAdEnte { get; set; }

        //DATA DI RILIEVO
        public DateTime InizioRilievo { get; set; }
        public DateTime FineRilievo { get; set; }

        // Rilievo fenologico
        public int? IdStatoVegetativo { get; set; }
        public int? IdBBCHFoglia { get; set; } = null;
        public int? IdBBCHGrappolo { get; set; } = null;
        public int? IdBBCH { get; set; }
        public int? IdOrgano { get; set; }
        public int? IdEtaEpocaGenerazione { get; set; }
        public int? IdSporulazione { get; set; }

        // Avversità
        public int? NrOrganiControllati { get; set; }
        public decimal? PercDiffusione { get; set; }
        public decimal? PercIntensita { get; set; }
        public decimal? NrFormeMobiliNidi { get; set; }

        // Rilievo entomologico
        public string CodTrappolaStrumento { get; set; }
        public decimal? CatturePerTrappola { get; set; }

        public int? IdDistribuzioneVigneto { get; set; }
        public int? IdDistribuuzioneVite { get; set; }

        // DATI SU VITIGNO

        public decimal? NrGemmePerVite { get; set; }
        public decimal? NrGermogliPerVite { get; set; }
        public decimal? NrGrappoliPerVite { get; set; }
        public decimal? LungMediaGermogliPerVite { get; set; }
        public decimal? PesoLegnoPotaturaPerVite { get; set; }
        public decimal? PesoMedioGrappolo { get; set; }
        public decimal? SFEPerVite { get; set; }
        public decimal? PercGrappoliEspostiPerVite { get; set; }
        public decimal? PotenzialeIdricoPerVite { get; set; }

        public bool? Azoto { get; set; }
        public bool? Boro { get; set; }
        public bool? Ferro { get; set; }
        public bool? Magnesio { get; set; }

        public bool? Manganese { get; set; }
        public bool? Potassio { get; set; }
        public bool? AltraCarenza { get; set; }
        public string NoteCarenza { get; set; }
        public bool RichiestoCampione { get; set; }
        public string CodCampione { get; set; }
        public int? IdTipoCampione { get; set; }
        public int? IdMotivoCampione { get; set; }
        public string NoteCampione { get; set; }

        // Gestione della vite
        public decimal? PercFallanze { get; set; }
        public int? IdConduzione { get; set; }
        /// <summary>
        /// Non-nullable with a default of 0, so an unset variation reads as zero rather than as
        /// missing.
        /// </summary>
        public decimal VariazionePesoMedioGrappolo { get; set; } = 0;

        // DATI SU VIGNETO
        public int? SistemaMetrico { get; set; }
        public int? IdTipoDiGestioneTraLeFile { get; set; }
        public int? IdTipoDiGestioneSottoLeFile { get; set; }
        public int? IdOrigineInerbimento { get; set; }
        public int? IdMotivoLavorazione { get; set; }
        public int? IdCoperturaVegetaleSuolo { get; set; }
        public int? IdUltimaOperazioneEseguita { get; set; }
        public DateTime? DataOperazione { get; set; }
        public int? IdSpeciePresenti { get; set; }
        public int? IdDiversitaDiSpecie { get; set; }
        public decimal? CoperturaDelSuolo { get; set; }
        public decimal? AltezzaCoticoErboso { get; set; }
        public decimal? PercSpecieInFioritura { get; set; }
        public decimal? ProfonditaDellaLavorazione { get; set; }
        public int? IdZollositaPercentuale { get; set; }
        public bool? RivoltamentoZolla { get; set; }
        public int? IdEfficaciaDellaLavorazione { get; set; }
        public int? IdStrutturaSuolo { get; set; }
        public int? IdColoreSuolo { get; set; }
        public int? IdPietrositaSuolo { get; set; }
        public int? IdRistagnoIdricoSuolo { get; set; }
        public string SpecieIndicatriciSuolo { get; set; }
        public int? IdTessituraSuolo { get; set; }
        public int? IdProfonditaSuolo { get; set; }
        public bool? PresenzaDiCarreggiate { get; set; }
        public int? IdFertilitaComplessivaSuolo { get; set; }
        public int? IdBiodiversitaMicrobiomaSuolo { get; set; }

        // Maturazione delle uve
        public int? IdMaturitaTecnologicaDellaBacca { get; set; }
        public int? IdMaturitaAromaticaDellaPolpa { get; set; }
        public int? IdMaturitaDellaBuccia { get; set; }
        public int? IdMaturitaDeiVinaccioli { get; set; }
        public int? IdFaseDiSviluppo { get; set; }
        public int? IdValutazioneStatoIdrico { get; set; }

        // Vendemmia
        public decimal? Zuccheri { get; set; }
        public decimal? AciditaTotale { get; set; }
        public decimal? PH { get; set; }
        public decimal? AcMalico { get; set; }
        public decimal? Tinta { get; set; }

        // Inizio vendemmia
        public decimal? AltezzaChioma { get; set; }
        public decimal? LarghezzaChioma { get; set; }
        public decimal? DistanzaPianteSullaFila { get; set; }
        public decimal? SpaziVuoti { get; set; }
        public decimal? FormaAllevamento { get; set; }
        public int? ValutazioneGlobaleVigneto { get; set; }
        public int? NrPianteControllate { get; set; }
        public DateTime? DataDiVendemmia { get; set; }
        public decimal? ProduzioneTotaleDelVigneto { get; set; }

        //Trappole
        public int? IdSensore { get; set; }

        //LANCIO INSETTI UTILI
        public int? IdTipoOrganismoUtile { get; set; }
        public int? IdOperazioneEseguita { get; set; }

        //CARTELLI CONFUSIONE SESSUALE
        public int? IdTipoFeromone { get; set; }

        // Morfologia grappolo
        public int? IdMorfologiaGrappolo { get; set; }

        // Per calcolo produzione per ceppo
        public decimal? ProduzioneStimataPerCeppo { get; set; }

        // Collezione
        public List<Collezione> Collezione = new List<Collezione>();

        // Parametri di carico
        public decimal? FertilitaCaratteristica { get; set; }

        //Documenti
        public List<Documento> Documenti = new List<Documento>();

        public decimal? PesoMedioGrappoloPesato { get; set; }

        /// <summary>
        /// Percentage of Collezione entries whose ValoreConteggiato is 0, with an empty list giving
        /// 0 instead of a division by zero. For example, 3 of 12 entries at 0 give 3 × 100 / 12 =
        /// 25. The 100.0m literal keeps the arithmetic in decimal so the share is not cut to whole
        /// numbers.
        /// </summary>
        public decimal PercCollezioneAssente()
        {
            if (Collezione.Count == 0)
                return 0;
            else
                return Collezione.Count(x => x.ValoreConteggiato == 0) * 100.0m / Collezione.Count;
        }

        /// <summary>
        /// Same calculation for entries valued 1; the three percentages add up to 100 only when
        /// every entry holds 0, 1 or 2.
        /// </summary>
        public decimal PercCollezioneInProduzione()
        {
            if (Collezione.Count == 0)
                return 0;
            else
                return Collezione.Count(x => x.ValoreConteggiato == 1) * 100.0m / Collezione.Count;
        }

        /// <summary>
        /// Same calculation for entries valued 2.
        /// </summary>
        public decimal PercCollezioneInAllevamento()
        {
            if (Collezione.Count == 0)
                return 0;
            else
                return Collezione.Count(x => x.ValoreConteggiato == 2) * 100.0m / Collezione.Count;
        }

        /// <summary>
        /// Scales the Vigneto's plant count by the share of entries valued 0, and returns null when
        /// Vigneto is not loaded or its NumeroPiante is null. The int cast truncates, so 1234
        /// plants at 25% give 308.5, returned as 308.
        /// </summary>
        public int? NumeroVitiMancanti()
        {

            decimal? npiante = Vigneto?.NumeroPiante();
            decimal perc = PercCollezioneAssente();

            if (npiante == null)
                return null;

            var np = (int)(npiante * perc / 100);
            return np;
        }

        /// <summary>
        /// As NumeroVitiMancanti but with the share valued 1; since each count is truncated on its
        /// own, the three counts can add up to less than the plant count.
        /// </summary>
        public int? NumeroVitiInProduzione()
        {
            decimal? npiante = Vigneto?.NumeroPiante();
            decimal perc = PercCollezioneInProduzione();
            if (npiante == null)
                return null;

            var np = (int)(npiante * perc / 100);
            return np;
        }

        /// <summary>
        /// As above with the share valued 2.
        /// </summary>
        public int? NumeroVitiInAllevamento()
        {
            decimal? npiante = Vigneto?.NumeroPiante();
            decimal perc = PercCollezioneInAllevamento();

            if (npiante == null)
                return null;

            var np = (int)(npiante * perc / 100);
            return np;
        }

        /// <summary>
        /// Yield per plant, using the entered NrGrappoliPerVite when present and otherwise the
        /// bud-based estimate from GrappoliStimati. The bunch count times PesoMedioGrappolo is
        /// divided by 1000 and rounded to two decimals, and any null operand makes the result null.
        /// For example, 12 bunches × 150 / 1000 = 1.8.
        /// </summary>
        public decimal? ProduzioneStimataPerCeppoCalcolata()
        {
            decimal? ngrappoli = NrGrappoliPerVite ?? GrappoliStimati();

            decimal? pmgrappolo = PesoMedioGrappolo;
            var res = ngrappoli * pmgrappolo / 1000;
            // Math.Round on decimal rounds midpoints to even by default, so 0.125 becomes 0.12.
            res = res.HasValue ? Math.Round(res.Value, 2) : res;
            return res;
        }

        /// <summary>
        /// Per-plant yield times the Vigneto's DensitaPerEttaro, rounded to a whole number, for
        /// example 1.8 × 4000 = 7200. The two-decimal rounding of the per-plant value carries into
        /// this total, and a null factor gives null.
        /// </summary>
        public decimal? ProduzioneStimataPerHaCalcolata()
        {
            decimal? pc = ProduzioneStimataPerCeppoCalcolata();
            decimal? densita = Vigneto?.DensitaPerEttaro();
            var res = pc * densita;

            res = res.HasValue ? Math.Round(res.Value) : res;
            return res;
        }

        /// <summary>
        /// Same as the per-hectare figure but multiplied by NumeroPiante, for example 1.8 × 1234 =
        /// 2221.2, returned as 2221.
        /// </summary>
        public decimal? ProduzioneStimataPerVignetoCalcolata()
        {
            decimal? pc = ProduzioneStimataPerCeppoCalcolata();
            decimal? nviti = Vigneto?.NumeroPiante();
            var res = pc * nviti;

            res = res.HasValue ? Math.Round(res.Value) : res;
            return res;
        }

        /// <summary>
        /// Bunches per plant estimated as buds per plant times FertilitaCaratteristica, for example
        /// 20 × 0.6 = 12. Returns null when either input is missing.
        /// </summary>
        public decimal? GrappoliStimati()
        {
            decimal? gemme = NrGemmePerVite;
            decimal? fc = FertilitaCaratteristica;
            if (gemme == null || fc == null)
            {
                return null;
            }
            else
            {
                return gemme * fc;
            }
        }

        //Funzioni calcolatrice a classi
        public bool CalcolatriceClassi()
        {
            // The AvversitaCarenza value wins when that object is loaded and its value is
            // non-null; otherwise TipoRilievo is read, so it must be loaded whenever
            // AvversitaCarenza is absent.
            return (bool)(AvversitaCarenza?.CalcolatriceClassi ?? TipoRilievo.CalcolatriceClassi);
        }
        /// <summary>
        /// Each Stima method resolves one threshold in the same order: AvversitaCarenza, then
        /// TipoRilievo, then 0. For example, a null AvversitaCarenza and a TipoRilievo value of 5
        /// give 5, and both values null give 0.
        /// </summary>
        public decimal StimaBassaMin()
        {
            return AvversitaCarenza?.StimaBassaMin ?? TipoRilievo.StimaBassaMin ?? 0;
        }

        public decimal StimaBassaMed()
        {
            return AvversitaCarenza?.StimaBassaMed ?? TipoRilievo.StimaBassaMed ?? 0;
        }

        public decimal StimaBassaMax()
        {
            return AvversitaCarenza?.StimaBassaMax ?? TipoRilievo.StimaBassaMax ?? 0;
        }

        public decimal StimaMediaMin()
        {
            return AvversitaCarenza?.StimaMediaMin ?? TipoRilievo.StimaMediaMin ?? 0;
        }

        public decimal StimaMediaMed()
        {
            return AvversitaCarenza?.StimaMediaMed ?? TipoRilievo.StimaMediaMed ?? 0;
        }

        public decimal StimaMediaMax()
        {
            return AvversitaCarenza?.StimaMediaMax ?? TipoRilievo.StimaMediaMax ?? 0;
        }

        public decimal StimaAltaMin()
        {
            return AvversitaCarenza?.StimaAltaMin ?? TipoRilievo.StimaAltaMin ?? 0;
        }

        public decimal StimaAltaMed()
        {
            return AvversitaCarenza?.StimaAltaMed ?? TipoRilievo.StimaAltaMed ?? 0;
        }

        public decimal StimaAltaMax()
        {
            return AvversitaCarenza?.StimaAltaMax ?? TipoRilievo.StimaAltaMax ?? 0;
        }

        // Attributi di stato

        public bool RilievoParzialmenteCaricato { get; set; }

        // Altri attributi

        public TipoRilievo TipoRilievo;

        /// <summary>
        /// Json.NET writes public fields by default, so these lookup objects travel with a
        /// serialized Rilievo even though they are not table columns.
        /// </summary>
        public AvversitaCarenza AvversitaCarenza;

        public EtaEpocaGenerazione EtaEpocaGenerazione;

        /// <summary>
        /// JsonIgnore keeps Ente, Vigna, Vigneto and Vitigno out of JSON in both directions, so
        /// after deserializing, Vigneto is null and the plant-count and yield methods that use it
        /// return null.
        /// </summary>
        [JsonIgnore]
        public Ente Ente;

        public BBCH BBCH;

        [JsonIgnore]
        public Vigna Vigna;

        [JsonIgnore]
        public Vigneto Vigneto;

        [JsonIgnore]
        public Vitigno Vitigno;

        public StatoVegetativo StatoVegetativo;

        public Organo Organo;

        public Sporulazione Sporulazione;

        public DistribuzioneVigneto DistribuzioneVigneto;

        public DistribuzioneVite DistribuzioneVite;

        public TipoCampione TipoCampione;

        public MotivoCampione MotivoCampione;

        public FaseDiSviluppo FaseDiSviluppo;

        public TipoGestioneSuolo TipoDiGestioneTraLeFile;

        public TipoGestioneSuolo TipoDiGestioneSottoLeFile;

        public OrigineInerbimento OrigineInerbimento;

        public MotivoLavorazione MotivoLavorazione;

        public CoperturaVegetaleSuolo CoperturaVegetaleSuolo;

        public UltimaOperazioneEseguita UltimaOperazioneEseguita;

        public SpeciePresenti SpeciePresenti;

        public DiversitaDiSpecie DiversitaDiSpecie;

        public ZollositaPercentuale ZollositaPercentuale;

        public EfficaciaDellaLavorazione EfficaciaDellaLavorazione;

        public StrutturaSuolo StrutturaSuolo;

        public ColoreSuolo ColoreSuolo;

        public PietrositaSuolo PietrositaSuolo;

        public RistagnoIdricoSuolo RistagnoIdricoSuolo;

        public TessituraSuolo TessituraSuolo;

        public ProfonditaSuolo ProfonditaSuolo;

        public FertilitaComplessivaSuolo FertilitaComplessivaSuolo;

        public BiodiversitaMicrobiomaSuolo BiodiversitaMicrobiomaSuolo;

        public MaturitaTecnologicaDellaBacca MaturitaTecnologicaDellaBacca;

        public MaturitaAromaticaDellaPolpa MaturitaAromaticaDellaPolpa;

        public MaturitaDellaBuccia MaturitaDellaBuccia;

        public MaturitaDeiVinaccioli MaturitaDeiVinaccioli;

        public ValutazioneStatoIdrico ValutazioneStatoIdrico;

        public Sensore Sensore;

        public TipoOrganismoUtile TipoOrganismoUtile;

        public OperazioneEseguita OperazioneEseguita;

        public TipoFeromone TipoFeromone;

        public MorfologiaGrappolo MorfologiaGrappolo;

        /// <summary>
        /// Removes the Rilievo row by primary key, then each Documento held in the in-memory
        /// Documenti list, both its row and its file at Filename. Errors are caught for each
        /// document and dropped, so one failure does not stop the others and the caller never sees
        /// it. Documents not loaded into the list are left alone, and the caller owns db.
        /// </summary>
        public void Delete(SQLiteConnection db)
        {
            db.Delete<Rilievo>(this.Id);

            if (Documenti != null)
            {
                foreach (Documento d in Documenti)
                {
                    try
                    {
                        // The row is deleted first; if that throws, File.Delete is skipped for
                        // that document.
                        db.Delete(d);
                        File.Delete(d.Filename);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        // Crea documento e lo aggiunge alla collezione (in + aggiunge a DB)
        public Documento AddDocumento(string path)
        {
            // IdRilievo is copied from Id at this point, so the Rilievo should already be inserted
            // and hold its generated key. Info comes from Common.GetInfoDocumento for the path,
            // and the timestamp is local time.
            Documento doc = new Documento { Filename = path, IdRilievo = this.Id, DataOraInserimento = DateTime.Now, Info = Common.GetInfoDocumento(path) };
            this.Documenti.Add(doc);
            // Uses its own short-lived connection from App.DBConnect instead of one from the
            // caller. The document is added to the list before the insert, so a failed insert
            // still leaves it in Documenti.
            using (SQLiteConnection conn = App.DBConnect())
                conn.Insert(doc);

            return doc;
        }

    }
}
