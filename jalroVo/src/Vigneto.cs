/*
 * Defines the vineyard row stored in the Vigneti SQLite table, together with two lightweight
 * models used to place vineyards and sub-vineyards on a map. Vigneto keeps foreign-key ids as
 * columns and related objects as JsonIgnore fields that CaricaVignetoCompleto fills by reading the
 * row and then each referenced row on the same connection. Plant count and density are derived on
 * demand from row spacing and the first available surface value, and offline-created rows get
 * negative ids from GenerateUniqueId. VignetoMap copies a loaded vineyard's coordinates and
 * chooses a pin name from the age of its last survey.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using System.Linq;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello dei vigneti.
    /// Viene serializzato in JSON per essere salvato sul dispositivo.
    /// </summary>
    [Table("Vigneti")]
    public class Vigneto
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Codice { get; set; }
        public int IdVigna { get; set; }
        public int IdVitigno { get; set; }
        public int? IdConduzione { get; set; }
        public double? Latitudine { get; set; }
        public double? Longitudine { get; set; }
        public int? PrecisioneGPS { get; set; }
        public int? PesoMedioGrappolo { get; set; }
        public decimal? SuperficieMisurata { get; set; }
        public decimal? SuperficieDichiarata { get; set; }
        public decimal? SuperficieCalcolataDaGis { get; set; }
        public decimal? SuperficieCalcolataDaDB { get; set; }
        /// <summary>
        /// TraFila and SullaFila are the two spacing values used by NumeroPianteCalcolate and
        /// DensitaPerEttaro, both of which divide each one by 100 before use.
        /// </summary>
        public decimal? TraFila { get; set; }
        public decimal? SullaFila { get; set; }
        public string Poligono { get; set; }
        public int? IdDenominazione { get; set; }
        public int? IdIrrigazione { get; set; }
        public int? IdGiacitura { get; set; }
        public int? IdFormaAllevamento { get; set; }
        /// <summary>
        /// Unlike the other reference ids these are strings, and CaricaVignetoCompleto passes them
        /// to Find as the key of Portainnesto and Clone.
        /// </summary>
        public string IdPortainnesto { get; set; }
        public string IdClone { get; set; }
        public string Sottozona { get; set; }
        public string Cru { get; set; }
        public int? AnnoImpianto { get; set; }
        public int? Filari { get; set; }
        public string Esposizione { get; set; }
        public int? QuotaSLM { get; set; }
        public int? Pendenza { get; set; }
        public string Note { get; set; }
        public bool Estirpo { get; set; }
        public bool Carico { get; set; }
        public DateTime? DataInizioCarico { get; set; }
        public DateTime? DataFineCarico { get; set; }
        public DateTime? DataEstirpo { get; set; }
        public DateTime DataAggiornamentoStato { get; set; }
        public int StatoEntita { get; set; }
        public int? Orientamento { get; set; }
        public int? NumeroPianteContate { get; set; }
        public decimal? FertilitaCaratteristica { get; set; }
        public DateTime? DataUltimoRilievo { get; set; }

        /// <summary>
        /// These JsonIgnore fields stay null on a freshly read or deserialized row; within this
        /// class only CaricaVignetoCompleto populates them.
        /// </summary>
        [JsonIgnore]
        public Vigna Vigna;
        [JsonIgnore]
        public Conduzione Conduzione;
        [JsonIgnore]
        public FormaAllevamento FormaAllevamento;
        [JsonIgnore]
        public Giacitura Giacitura;
        [JsonIgnore]
        public Clone Clone;
        [JsonIgnore]
        public Portainnesto Portainnesto;
        [JsonIgnore]
        public Denominazione Denominazione;
        [JsonIgnore]
        public Irrigazione Irrigazione;
        [JsonIgnore]
        public Vitigno Vitigno;

        /// <summary>
        /// Metodo che genera l'id univoco nel database per la tabella Vigneto.
        /// Utilizzato per gestire gli inserimenti offline che hanno un id negativo,
        /// in modo che non si confondano con gli id positivi provenienti da PririLorWeb.
        /// </summary>
        /// <param name="db">Il database del DBConnect.</param>
        public void GenerateUniqueId(SQLiteConnection db)
        {
            // Takes the smallest negative id already stored, so new ids keep going down: with -1
            // and -4 present the next is -5, and with no negative rows it starts at -1. It only
            // sets Id, so it must run on the same connection right before the insert.
            var vignetoIdMinimo = db.Table<Vigneto>().Where(x => x.Id < 0).OrderBy(x => x.Id).FirstOrDefault();
            this.Id = vignetoIdMinimo != null ? vignetoIdMinimo.Id - 1 : -1;
        }

        public int? NumeroPiante()
        {
            if (NumeroPianteContate != null)
            {
                // A counted value wins even when it is 0, because only null triggers the
                // calculation.
                return NumeroPianteContate;
            }
            else
            {
                return NumeroPianteCalcolate();
            }
        }

        public int? NumeroPianteCalcolate()
        {
            // Zero or missing spacing returns null instead of dividing by zero.
            if (TraFila == null || SullaFila == null || TraFila == 0 || SullaFila == 0)
            {
                return null;
            }

            // Surfaces are tried in priority order: SuperficieMisurata, SuperficieDichiarata,
            // SuperficieCalcolataDaGis, then SuperficieCalcolataDaDB; the first non-null one is
            // used even if it is 0, which gives 0 plants.
            decimal? mq = SuperficieMisurata ?? SuperficieDichiarata ?? SuperficieCalcolataDaGis ?? SuperficieCalcolataDaDB;
            if (mq == null)
            {
                return null;
            }

            // Worked example: mq 5000, SullaFila 100 and TraFila 250 give 5000 / 1 / 2.5 = 2000.
            // The int cast truncates any fraction and throws OverflowException if the quotient
            // exceeds the int range.
            return (int)((mq / (SullaFila / 100)) / (TraFila / 100));
        }


        public decimal? DensitaPerEttaro()
        {
            if (TraFila == null || SullaFila == null || TraFila == 0 || SullaFila == 0)
            {
                return null;
            }
            // Same spacing rule with 10000 in place of the surface: SullaFila 100 and TraFila 250
            // give 10000 / 1 / 2.5 = 4000; there is no rounding, so the decimal may carry a
            // fraction.
            return 10000 / (SullaFila / 100) / (TraFila / 100);
        }

        /// <summary>
        /// Metodo che ricava le informazioni di un vigneto completo, cioè con tutti i dati da parte delle tabelle figlie.
        /// </summary>
        /// <param name="id">L'id del vigneto selezionato.</param>
        /// <returns>Il modello completo del viginito scelto.</returns>
        public static Vigneto CaricaVignetoCompleto(int id)
        {
            using (var db = App.DBConnect())
            {
                // The id must exist in Vigneti, because Find returns null for a missing row and
                // the next line dereferences the result.
                Vigneto vigneto = db.Find<Vigneto>(id);
                // Each optional reference is looked up only when its id is set; if the referenced
                // row is missing, Find leaves that field null.
                if (vigneto.IdClone != null)
                {
                    vigneto.Clone = db.Find<Clone>(vigneto.IdClone);
                }
                if (vigneto.IdPortainnesto != null)
                {
                    vigneto.Portainnesto = db.Find<Portainnesto>(vigneto.IdPortainnesto);
                }
                if (vigneto.IdConduzione != null)
                {
                    vigneto.Conduzione = db.Find<Conduzione>(vigneto.IdConduzione);
                }
                if (vigneto.IdDenominazione != null)
                {
                    vigneto.Denominazione = db.Find<Denominazione>(vigneto.IdDenominazione);
                }
                if (vigneto.IdFormaAllevamento != null)
                {
                    vigneto.FormaAllevamento = db.Find<FormaAllevamento>(vigneto.IdFormaAllevamento);
                }
                if (vigneto.IdGiacitura != null)
                {
                    vigneto.Giacitura = db.Find<Giacitura>(vigneto.IdGiacitura);
                }
                if (vigneto.IdIrrigazione != null)
                {
                    vigneto.Irrigazione = db.Find<Irrigazione>(vigneto.IdIrrigazione);
                }
                // Vigna, its Ente and Vitigno have non-nullable ids and are always looked up; the
                // order matters because the Ente lookup reads the Vigna loaded just before it.
                vigneto.Vigna = db.Find<Vigna>(vigneto.IdVigna);
                vigneto.Vigna.Ente = db.Find<Ente>(vigneto.Vigna.IdEnte);
                vigneto.Vitigno = db.Find<Vitigno>(vigneto.IdVitigno);
                return vigneto;
            }
        }

        public int NumeroSubVigneti()
        {
            using (var db = App.DBConnect())
            {
                // Opens its own connection per call and counts SubVigneto rows whose IdVigneto
                // equals this Id, negative offline ids included, so calling it for many vineyards
                // opens one connection each.
                return db.Table<SubVigneto>().Where(x => x.IdVigneto == Id).Count();
            }
        }
    }

    /// <summary>
    /// Classe modello di vigneto per poterlo rappresentare in mappa con il dll di Xamarin.GoogleMaps
    /// </summary>
    public class VignetoMap
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public double Latitudine { get; set; }
        public double Longitudine { get; set; }
        public string Poligono { get; set; }
        public string Pin { get; set; }
        public bool VisualizzaPin { get; set; } = true;
        public DateTime? DataUltimoRilievo { get; set; }

        /// <summary>
        /// Leaves Pin null and the coordinates at 0 until set, unlike the converting constructor.
        /// </summary>
        public VignetoMap()
        {

        }

        public VignetoMap(Vigneto vigneto)
        {
            this.Id = vigneto.Id;
            this.Nome = vigneto.Nome;
            // Explicitly converting a null double? throws InvalidOperationException, so the
            // vineyard must have both Latitudine and Longitudine.
            this.Latitudine = (double)vigneto.Latitudine;
            this.Longitudine = (double)vigneto.Longitudine;
            this.Poligono = vigneto.Poligono;
            // GetPin reads DataUltimoRilievo, which this constructor copies from the vineyard.
            this.DataUltimoRilievo = vigneto.DataUltimoRilievo;
            this.Pin = GetPin();
        }

        /// <summary>
        /// Pin is computed once in the constructor, so it does not change as time passes unless
        /// GetPin is called again.
        /// </summary>
        public string GetPin()
        {
            if (!this.DataUltimoRilievo.HasValue)
            {
                return "pin_black";
            }

            // Fractional days since the last survey; a date in the future gives a negative value
            // and lands in the first band.
            double days = (DateTime.Now - this.DataUltimoRilievo.Value).TotalDays;
            // Bands are inclusive upper bounds checked in order: exactly 3.0 days gives green_1,
            // 10 days gives green_3, 45 days gives green_5.
            if (days <= 3)
            {
                return "pin_noicn_green_1";
            }
            if (days <= 7)
            {
                return "pin_noicn_green_2";
            }
            if (days <= 14)
            {
                return "pin_noicn_green_3";
            }
            if (days <= 28)
            {
                return "pin_noicn_green_4";
            }
            if (days <= 60)
            {
                return "pin_noicn_green_5";
            }
            // Past 60 days the calendar year decides: 100 days old within the current year gives
            // pin_yellow, while 61 days old across a year boundary gives pin_white.
            if (this.DataUltimoRilievo.Value.Year == DateTime.Now.Year)
            {
                return "pin_yellow";
            }

            return "pin_white";
        }
    }

    /// <summary>
    /// Classe modello di subvigneto per poterlo rappresentare in mappa con il dll di Xamarin.GoogleMaps
    /// </summary>
    public class SubVignetoMap
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public double Latitudine { get; set; }
        public double Longitudine { get; set; }
        public string Poligono { get; set; }
        public string Pin { get; set; }
        public int IdVigneto { get; set; }
        public bool VisualizzaPin { get; set; } = true;

        public SubVignetoMap()
        {

        }

        public SubVignetoMap(SubVigneto subvigneto)
        {
            this.Id = subvigneto.Id;
            this.Nome = subvigneto.Nome;
            // Same null-coordinate rule as VignetoMap; the pin is always pin_black because no
            // survey date is read here.
            this.Latitudine = (double)subvigneto.Latitudine;
            this.Longitudine = (double)subvigneto.Longitudine;
            this.Poligono = subvigneto.Poligono;
            this.Pin = "pin_black";
        }
    }

}
