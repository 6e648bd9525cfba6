/*
 * Describes a vineyard sub-plot stored in the SubVigneti table. It holds measurements, optional
 * keys to lookup rows, and object fields for those rows once they are resolved. GenerateUniqueId
 * gives a new record a negative id below every negative id already stored.
 * CaricaSubVignetoCompleto reads one row through a single connection and fills its related
 * objects, including the Vigneto, Vigna and Ente chain above it. The related objects are marked
 * JsonIgnore, so serialized copies carry only the ids.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite;

namespace _jalroVo
{
    [Table("SubVigneti")]
    public class SubVigneto
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Nome { get; set; }
        public int IdVigneto { get; set; }
        public int? IdVitigno { get; set; }
        public int? IdConduzione { get; set; }
        public string Poligono { get; set; }
        public double? Latitudine { get; set; }
        public double? Longitudine { get; set; }
        public int? PrecisioneGPS { get; set; }
        public decimal? SuperficieMisurata { get; set; }
        public decimal? SuperficieDichiarata { get; set; }
        public decimal? SuperficieCalcolataDaGis { get; set; }
        public decimal? SuperficieCalcolataDaDB { get; set; }
        public int? IdGiacitura { get; set; }
        public int? IdFormaAllevamento { get; set; }
        public string IdPortainnesto { get; set; }
        public string IdClone { get; set; }
        public string IdPortainnestoClone { get; set; }
        public int? Filari { get; set; }
        public string Esposizione { get; set; }
        public int? QuotaSLM { get; set; }
        public int? Pendenza { get; set; }
        public string Note { get; set; }
        public DateTime DataUltimoAggiornamento { get; set; }
        public int StatoEntita { get; set; }
        public int? Orientamento { get; set; }
        public int? NumeroPianteContate { get; set; }
        public DateTime? DataUltimoRilievo { get; set; }
        public int? IdRischio { get; set; }
        public int? IdStatoVegetativo { get; set; }

        /// <summary>
        /// Every related object here is JsonIgnore and not a table column, so it is filled only by
        /// CaricaSubVignetoCompleto or other code that sets it directly.
        /// </summary>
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

        /// <summary>
        /// Typed Clone like the field above, so CaricaSubVignetoCompleto reads both from the Clone
        /// table using different keys.
        /// </summary>
        [JsonIgnore]
        public Clone PortainnestoClone;

        [JsonIgnore]
        public Denominazione Denominazione;

        [JsonIgnore]
        public Irrigazione Irrigazione;

        [JsonIgnore]
        public StatoVegetativo StatoVegetativo;

        [JsonIgnore]
        public Vigneto Vigneto;

        [JsonIgnore]
        public Vitigno Vitigno;

        public string SelezioniQualita { get; set; }
        public string NomeProva { get; set; }
        public string NomeTesi { get; set; }
        public string DescrizioneSuolo { get; set; }

        /// <summary>
        /// Finds the lowest stored negative Id and assigns one less, or -1 when none exists, so
        /// stored ids -1 and -3 lead to -4. Negative values cannot clash with positive keys. The id
        /// is only set on this object and nothing is inserted, so two objects given ids before
        /// either is saved receive the same value.
        /// </summary>
        public void GenerateUniqueId(SQLiteConnection db)
        {
            SubVigneto subVignetoIdMinimo = db.Table<SubVigneto>()
                .Where(x => x.Id < 0)
                .OrderBy(x => x.Id)
                .FirstOrDefault();

            if (subVignetoIdMinimo != null)
                this.Id = subVignetoIdMinimo.Id - 1;
            else
                this.Id = -1;
        }

        /// <summary>
        /// Opens a connection, reads the row by primary key and resolves each optional key only
        /// when it is set. Clone, Portainnesto and PortainnestoClone are found by string keys. The
        /// connection is disposed before returning, so the returned graph is detached from the
        /// database.
        /// </summary>
        public static SubVigneto CaricaSubVignetoCompleto(int id)
        {
            using (SQLiteConnection conn = App.DBConnect())
            {
                SubVigneto subVigneto = conn.Find<SubVigneto>(id);

                if (subVigneto.IdClone != null)
                    subVigneto.Clone = conn.Find<Clone>(subVigneto.IdClone);

                if (subVigneto.IdPortainnesto != null)
                    subVigneto.Portainnesto = conn.Find<Portainnesto>(subVigneto.IdPortainnesto);

                if (subVigneto.IdPortainnestoClone != null)
                    subVigneto.PortainnestoClone = conn.Find<Clone>(subVigneto.IdPortainnestoClone);

                if (subVigneto.IdConduzione != null)
                    subVigneto.Conduzione = conn.Find<Conduzione>(subVigneto.IdConduzione);

                if (subVigneto.IdFormaAllevamento != null)
                    subVigneto.FormaAllevamento = conn.Find<FormaAllevamento>(subVigneto.IdFormaAllevamento);

                if (subVigneto.IdGiacitura != null)
                    subVigneto.Giacitura = conn.Find<Giacitura>(subVigneto.IdGiacitura);

                if (subVigneto.IdStatoVegetativo != null)
                    subVigneto.StatoVegetativo = conn.Find<StatoVegetativo>(subVigneto.IdStatoVegetativo);

                // Vigneto, then its Vigna, then that Vigna's Ente are loaded in this order,
                // because each lookup needs a key read by the one before.
                subVigneto.Vigneto = conn.Find<Vigneto>(subVigneto.IdVigneto);
                subVigneto.Vigneto.Vigna = conn.Find<Vigna>(subVigneto.Vigneto.IdVigna);
                subVigneto.Vigneto.Vigna.Ente = conn.Find<Ente>(subVigneto.Vigneto.Vigna.IdEnte);

                subVigneto.Vitigno = conn.Find<Vitigno>(subVigneto.IdVitigno);

                return subVigneto;
            }
        }

    }
}
