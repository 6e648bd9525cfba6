/*
 * Lookup row of the SistemaMetrico table keyed by a fixed Id, and ToString returns Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("SistemaMetrico")]
    public class SistemaMetrico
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
