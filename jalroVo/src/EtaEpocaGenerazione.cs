/*
 * A lookup row of EtaEpocheGenerazione with a caller-supplied Id and an IdTipoRilievo; ToString
 * shows Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("EtaEpocheGenerazione")]
    public class EtaEpocaGenerazione
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }
        public int IdTipoRilievo { get; set; }
        public override string ToString() { return Descrizione; }
    }
}
