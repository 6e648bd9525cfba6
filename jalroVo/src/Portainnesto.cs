/*
 * Maps the Portainnesto table, keyed by a string id rather than an integer; ToString returns the
 * description.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Portainnesto")]
    public class Portainnesto
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Descrizione { get; set; }

        public override string ToString()
        {
            return Descrizione;
        }

    }
}
