/*
 * Lookup row of the Sporulazione table whose IdTipoRilievo ties each entry to a survey type, and
 * ToString returns Descrizione.
 */
using SQLite;
using Newtonsoft.Json;

namespace _jalroVo
{
    [Table("Sporulazione")]
    public class Sporulazione
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }
        public int IdTipoRilievo { get; set; }

        public override string ToString()
        {
            return Descrizione;
        }
    }

}
