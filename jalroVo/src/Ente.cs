/*
 * A row of Enti keyed by a caller-supplied Id, with nullable coordinates; ToString shows
 * RagioneSociale.
 */
using System;
using SQLite;

namespace _jalroVo
{
    [Table("Enti")]
    public class Ente
    {
        public enum Enum { AZIENDA_TEST = 1 }

        [PrimaryKey]
        public int Id { get; set; }
        public string RagioneSociale { get; set; }
        public string Descrizione { get; set; }
        /// <summary>
        /// Coordinates here are nullable double, whereas the administrative area levels use
        /// decimal.
        /// </summary>
        public double? Latitudine { get; set; }
        public double? Longitudine { get; set; }
        public string ReferenteTelefono { get; set; }
        public string ReferenteCellulare { get; set; }
        public bool AggiornamentiAbilitati { get; set; }
        public override string ToString() { return RagioneSociale; }
    }
}
