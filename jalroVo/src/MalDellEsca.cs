/*
 * Maps a row of the MalDellEsca table, with an integer key, a description and a decimal value;
 * ToString shows the description.
 */
using SQLite;

namespace _jalroVo
{
    [Table("MalDellEsca")]
    public class MalDellEsca
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }
        public decimal Valore { get; set; }

        public override string ToString()
        {
            return Descrizione;
        }


    }
}
