/*
 * Lookup row of the RistagnoIdricoSuolo table with a fixed Id, and ToString returns Descrizione
 * for display.
 */
using SQLite;

namespace _jalroVo
{
    [Table("RistagnoIdricoSuolo")]
    public class RistagnoIdricoSuolo
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }

        public override string ToString()
        {
            return Descrizione;
        }
    }
}
