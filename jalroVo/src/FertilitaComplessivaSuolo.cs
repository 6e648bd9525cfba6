/*
 * A row of its own SQLite table, keyed by Id; ToString returns Descrizione for display.
 */
using SQLite;

namespace _jalroVo
{
    [Table("FertilitaComplessivaSuolo")]
    public class FertilitaComplessivaSuolo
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
