/*
 * A lookup row keyed by a caller-supplied Id and tied to IdOrgano; ToString shows Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("FaseDiSviluppo")]
    public class FaseDiSviluppo
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }
        public int IdOrgano { get; set; }
        public override string ToString() { return Descrizione; }
    }
}
