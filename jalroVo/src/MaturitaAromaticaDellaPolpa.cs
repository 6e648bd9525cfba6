/*
 * A row of its own SQLite table, keyed by Id; ToString returns Descrizione for display.
 */
using SQLite;

namespace _jalroVo
{
    [Table("MaturitaAromaticaDellaPolpa")]
    public class MaturitaAromaticaDellaPolpa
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
