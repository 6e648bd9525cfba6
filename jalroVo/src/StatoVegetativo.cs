/*
 * Lookup row of the StatiVegetativi table with a fixed Id, and ToString returns Descrizione for
 * display.
 */
using SQLite;
using Newtonsoft.Json;

namespace _jalroVo
{
    [Table("StatiVegetativi")]
    public class StatoVegetativo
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
