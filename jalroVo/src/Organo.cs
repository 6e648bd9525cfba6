/*
 * An Organo table row keyed by Id; ToString gives Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Organo")]
    public class Organo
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
