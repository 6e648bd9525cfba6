/*
 * A lookup row with a caller-supplied Id, an IdOrgano and a nullable IdFaseDiSviluppo; ToString
 * shows Descrizione.
 */
using SQLite;

namespace _jalroVo
{
    [Table("BBCH")]
    public class BBCH
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }
        public int IdOrgano { get; set; }
        public int? IdFaseDiSviluppo { get; set; }
        public override string ToString() { return Descrizione; }
    }
}
