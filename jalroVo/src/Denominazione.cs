/*
 * A Denominazione table row keyed by Id; ToString gives its Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Denominazione")]
    public class Denominazione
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
