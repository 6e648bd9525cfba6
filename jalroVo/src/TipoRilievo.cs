/*
 * Maps one row of the TipiRilievo SQLite table describing a kind of survey: its category id,
 * display text, template string, photo settings, evaluation flags and three bands (Bassa, Media,
 * Alta) of optional Min, Med and Max estimates. The nested Enum gives symbolic names to numeric
 * ids, and IsAmpelopatia classifies the record by comparing its category id with three values of
 * CategoriaRilievo.Enum. The CategoriaRilievo field is excluded from JSON and nothing in this
 * class fills it, so code that needs the category object must load it separately.
 */
using System;
using SQLite;
using Newtonsoft.Json;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello dei tipi di rilievi.
    /// Viene serializzata in JSON per essere salvata sul dispositivo.
    /// </summary>
    [Table("TipiRilievo")]
    public class TipoRilievo
    {
        /// <summary>
        /// Every member has an explicit value, so converting between an int id and a member depends
        /// only on these literals, and reordering or inserting members never renumbers the others.
        /// </summary>
        public enum Enum
        {
            ACARI_DANNOSI = 1,
            ALTRE_AVVERSITA = 2,
            ALTRI_FUNGHI = 3,
            ALTRI_INSETTI = 4,
            BOTRITE = 5,
            CICALINE = 6,
            COCCINIGLIE = 7,
            ESCORIOSI = 8,
            MAL_DELL_ESCA = 9,
            MARCIUMI_SECONDARI = 10,
            OIDIO = 11,
            PERONOSPORA = 12,
            TIGNOLE = 13,
            TRIPIDI = 14,
            VIROSI_E_FITOPLASMI = 15,
            STATO_NUTRIZIONALE_E_CARENZE = 16,
            PARAMETRI_PRODUTTIVI = 17,
            PARAMETRI_VEGETATIVI = 18,
            MONITORAGGIO_CON_TRAPPOLE = 19,
            ORGANISMI_UTILI = 20,
            STADIO_FENOLOGICO = 21,
            ERIOFIDE_ACARIOSI = 22,
            ERIOFIDE_ERINOSI = 23,
            RAGNETTO_ROSSO = 24,
            ERINEUM_MITE = 25,
            WILLAMETTE_MITE = 26,
            PACIFIC_MITE = 27,
            DANNI_DA_GELO = 28,
            DANNI_DA_GRANDINE = 29,
            AGENTE_DI_FITOTOSSICITA = 30,
            MELATA = 31,
            SCOTTATURA = 32,
            /// <summary>
            /// Three members share the ALTRO label, at 33, 59 and 104; because enum member names
            /// must be unique in C#, each one carries its own numeric value as a suffix.
            /// </summary>
            ALTRO_33 = 33,
            BERRY_SHRIVEL = 34,
            DISSECCAMENTO_RACHIDE = 35,
            TUMORE_BATTERICO = 36,
            DANNO_DA_VENTO = 37,
            DANNO_DA_CICALINA_VERDE = 38,
            APPASSIMENTO = 39,
            ESTRUSIONE = 40,
            DANNO_DA_UCCELLI = 41,
            DANNO_DA_UNGULATI = 42,
            DANNO_MECCANICO = 43,
            DANNO_DA_DISERBO = 44,
            BATTERIOSI = 45,
            CARIE_BIANCA = 46,
            EUTIPIOSI = 47,
            ARMILLARIA_SPP = 48,
            NOTTUE = 49,
            CIMICE_VERDE_DELLA_VITE = 50,
            OZIORRINCO = 51,
            BOSTRICO_DELLA_VITE = 52,
            SIGARAIO_DELLA_VITE = 53,
            FILLOSSERA_DELLA_VITE = 54,
            METCALFA = 55,
            EULIA = 56,
            MINATORE_FOGLIARE_PHYLLOCNISTIS_VITEGENELLA = 57,
            MAGGIOLINO = 58,
            ALTRO_59 = 59,
            TROPINOTA_HIRTA = 60,
            TORTRICE_DELLA_VITE = 61,
            MINATORE_FOGLIARE_HOLOCACISTA_RIVILLEI = 62,
            MINATORE_FOGLIARE_ANTISPILA_OINOPHYLLA = 63,
            CIMICE_MARMORATA_asiatica = 64,
            DANNO_DA_APOIDEI = 65,
            IFANTRIA = 66,
            FORMICHE = 67,
            LACNAIA = 68,
            AFIDI = 69,
            CRYPTOBLABES_GNIDIELLA = 70,
            ZIGENA_DELLA_VITE = 71,
            CICADELLA_BUFALO = 72,
            MUFFA_GRIGIA_O_BOTRITE = 73,
            CICALINA_VERDE = 74,
            CICALINA_GIALLA = 75,
            SCAFOIDEO = 76,
            ERYTHRONEURA_VULNERATA = 77,
            COCCINIGLIA_DEL_CORNIOLO = 78,
            COCCINIGLIA_FARINOSA = 79,
            COCCINIGLIA_COTONOSA = 80,
            COCCINIGLIA_DELLA_VITE = 81,
            PARTHENOLECANIUM_PERSICAE = 82,
            ELIOCOCCO_DI_BOEMIA = 83,
            MARCIUME_NERO = 84,
            ASPERGILLUS_SUPP = 85,
            MARCIUME_ACIDO = 86,
            TRIPIDE_DELLA_VITE = 87,
            APLOTRIPS = 88,
            VIROSI_DEL_PINOT_GRIGIO = 89,
            GIALLUME_DELLA_VITE = 90,
            LEGNO_NERO_FLAVESCENZA_DORATA = 91,
            MOSAICO_GIALLO = 92,
            ACCARTOCCIAMENTO_FOGLIARE_GLRV = 93,
            ARRICCIAMENTO_FOGLIARE = 94,
            TRIPIDI_PREDATORI = 95,
            FITOSEIDI = 96,
            COCCINELLIDI = 97,
            CRISOPIDI = 98,
            ICNEUMONIDI = 99,
            RAGNI = 100,
            ORIUS = 101,
            CANTARIDI = 102,
            ANAGYRUS = 103,
            ALTRO_104 = 104,
            TROMBIDIDI = 105,
            GEMME_VITE = 106,
            GERMOGLI_VITE = 107,
            GRAPPOLI_VITE = 108,
            FALLANZE = 109,
            MATURAZIONE_UVE = 110,
            ANALISI_SENSORIALE_ACINI = 111,
            MORFOLOGIA_GRAPPOLO = 112,
            LUNGHEZZA_GERMOGLIO = 113,
            STATO_IDRICO_PIANTA_MPA = 114,
            PESO_MEDIO_LEGNO_DI_POTATURA = 115,
            GRAPPOLI_ESPOSTI_AL_SOLE = 116,
            SUPERFICIE_FOGLIARIA_ESPOSTA = 117,
            VIGORIA_DEL_VIGNETO = 118,
            FASI_FENOLOGICHE_BBCH = 119,
            IMMISSIONE_UTILI = 120,
            MONITORAGGIO_CON_SENSORI = 121,
            APPLICAZIONE_CONFUSIONE_SESSUALE = 122,
            /// <summary>
            /// Numbering jumps from 122 to 128 here, so no member is named for 123 through 127;
            /// casting one of those ints still yields an Enum value, but its ToString prints the
            /// bare number and Enum.IsDefined returns false.
            /// </summary>
            VALUTAZIONE_GLOBALE_DEL_VIGNETO = 128,
            STORY_TELLING = 129,
            ANTRACNOSI = 130,
            MARCIUMI_SECONDARI_DEL_GRAPPOLO = 131,
            MARCIUME_RADICALE_FIBROSO = 132,
            MARCIUME_RADICALE_LANOSO = 133,
            MELANOSI = 134,
            PIEDE_NERO = 135,
            ROSSORE_PARASSITARIO = 136,
            RUGGINE = 137,
            VERTICILLIOSI = 138,
            MALATTIA_DI_PIERCE = 139,
            GESTIONE_DEL_SUOLO = 140,
            DESCRIZIONE_DEL_INTERFILA = 141,
            DESCRIZIONE_DEL_SOTTOFILA = 142,
            BIODIVERSITA_DEL_SUOLO = 143,
            DESCRIZIONE_DEL_SUOLO = 144
        }

        [PrimaryKey]
        public int Id { get; set; }
        /// <summary>
        /// Holds the raw category id; IsAmpelopatia reads only this value, so it works even when
        /// the CategoriaRilievo field below is null.
        /// </summary>
        public int IdCategoriaRilievo { get; set; }
        /// <summary>
        /// JsonIgnore keeps the linked category object out of serialized JSON, so after
        /// deserialization it is null until some caller assigns it.
        /// </summary>
        [JsonIgnore]
        public CategoriaRilievo CategoriaRilievo;
        public string Descrizione { get; set; }
        public string TemplateRilievo { get; set; }
        public int Ordinamento { get; set; }
        /// <summary>
        /// RisoluzioneFoto and QualitaFoto are nullable, so a record can leave either photo setting
        /// unset, and null stays distinct from zero.
        /// </summary>
        public int? RisoluzioneFoto { get; set; }
        public int? QualitaFoto { get; set; }
        public bool DaMonitorare { get; set; }
        public bool ValutazioneAnalitica { get; set; }
        public bool ValutazioneSintetica { get; set; }
        /// <summary>
        /// Nine nullable estimates form three bands, each with a Min, Med and Max; this class
        /// neither fills nor checks them, so any ordering between them rests on whoever writes the
        /// row.
        /// </summary>
        public decimal? StimaBassaMin { get; set; }
        public decimal? StimaBassaMed { get; set; }
        public decimal? StimaBassaMax { get; set; }
        public decimal? StimaMediaMin { get; set; }
        public decimal? StimaMediaMed { get; set; }
        public decimal? StimaMediaMax { get; set; }
        public decimal? StimaAltaMin { get; set; }
        public decimal? StimaAltaMed { get; set; }
        public decimal? StimaAltaMax { get; set; }
        public bool CalcolatriceClassi { get; set; }

        /// <summary>
        /// Override della proprietà ToString.
        /// </summary>
        /// <returns>La stringa che contiene la descrizione della tipologia del rilievo</returns>
        public override string ToString()
        {
            // Returns null when Descrizione is unset, so a control that lists these records
            // through ToString shows nothing for such an entry.
            return Descrizione;
        }

        /// <summary>
        /// Metodo che determina se la tipologia è ampelopatia o no.
        /// </summary>
        /// <returns>True se la tipologia è ampelopatia, false al contrario.</returns>
        internal bool IsAmpelopatia()
        {
            // CategoriaRilievo names both the field above and its type; because Enum is a nested
            // type, C# resolves CategoriaRilievo.Enum to the type, so this never touches the
            // possibly null field. The result is true only for the three AMPELOPATIE categories:
            // an IdCategoriaRilievo equal to (int)AMPELOPATIE_RARE returns true, any other id
            // returns false.
            return this.IdCategoriaRilievo == (int)CategoriaRilievo.Enum.AMPELOPATIE_PRINCIPALI
                || this.IdCategoriaRilievo == (int)CategoriaRilievo.Enum.AMPELOPATIE_SECONDARIE
                || this.IdCategoriaRilievo == (int)CategoriaRilievo.Enum.AMPELOPATIE_RARE;
        }
    }
}
