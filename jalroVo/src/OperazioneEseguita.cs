/*
 * Maps the OperazioneEseguita table, with an integer key, a description and the related tipo
 * rilievo id; ToString returns the description.
 */
using SQLite;

namespace _jalroVo
{
    [Table("OperazioneEseguita")]
    public class OperazioneEseguita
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
