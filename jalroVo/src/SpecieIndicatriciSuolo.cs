/*
 * Lookup row of the SpecieIndicatriciSuolo table with a fixed Id, and ToString returns Descrizione
 * for display.
 */
using SQLite;

namespace _jalroVo
{
    [Table("SpecieIndicatriciSuolo")]
    public class SpecieIndicatriciSuolo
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
