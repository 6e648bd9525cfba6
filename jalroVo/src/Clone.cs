/*
 * A lookup row keyed by a string Id rather than an int, carrying IdVitigno; ToString shows
 * Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Clone")]
    public class Clone
    {
        [PrimaryKey]
        public string Id { get; set; }
        public int IdVitigno { get; set; }
        public string Descrizione { get; set; }
        public override string ToString() { return Descrizione; }
    }
}
