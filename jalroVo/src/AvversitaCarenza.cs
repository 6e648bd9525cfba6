/*
 * A sqlite-net row keyed by a caller-supplied Id. It holds a description, IdTipoRilievo, a
 * nullable CalcolatriceClassi flag and nine nullable estimate bounds: a Min, Med and Max for each
 * of the Bassa, Media and Alta bands.
 */
using SQLite;

namespace _jalroVo
{
    /// <summary>
    /// The table name differs from the class name, so raw SQL must use SpecificheAvversita.
    /// </summary>
    [Table("SpecificheAvversita")]
    public class AvversitaCarenza
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }
        public int IdTipoRilievo { get; set; }
        public bool? CalcolatriceClassi { get; set; }
        public decimal? StimaBassaMin { get; set; }
        public decimal? StimaBassaMed { get; set; }
        public decimal? StimaBassaMax { get; set; }
        public decimal? StimaMediaMin { get; set; }
        public decimal? StimaMediaMed { get; set; }
        public decimal? StimaMediaMax { get; set; }
        public decimal? StimaAltaMin { get; set; }
        public decimal? StimaAltaMed { get; set; }
        public decimal? StimaAltaMax { get; set; }
        public override string ToString() { return Descrizione; }
    }
}
