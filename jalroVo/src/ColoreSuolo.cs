/*
 * A row of the ColoreSuolo table, keyed by Id, shown through its Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("ColoreSuolo")]
    public class ColoreSuolo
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
