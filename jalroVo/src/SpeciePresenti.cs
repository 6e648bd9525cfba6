/*
 * Lookup row of the SpeciePresenti table keyed by a fixed Id, and ToString returns Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("SpeciePresenti")]
    public class SpeciePresenti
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
