/*
 * Lookup row of the Sensore table keyed by a fixed Id, and ToString returns Descrizione.
 */
using SQLite;
using Newtonsoft.Json;

namespace _jalroVo
{
    [Table("Sensore")]
    public class Sensore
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
