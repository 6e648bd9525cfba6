/*
 * A row of Gruppi keyed by a caller-supplied Id, with a Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Gruppi")]
    public class Gruppo
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }
    }
}
