/*
 * A link row of Componenti pairing IdEnte with IdGruppo; SQLite assigns Id on insert.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Componenti")]
    public class Componente
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int IdEnte { get; set; }        
        public int IdGruppo { get; set; }        
    }
}
