/*
 * A lookup row keyed by the string Sigla rather than a numeric Id; ToString shows Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Lingua")]
    public class Lingua
    {
        [PrimaryKey]
        public string Sigla { get; set; }
        public string Descrizione { get; set; }
        public override string ToString() { return Descrizione; }
    }
}
