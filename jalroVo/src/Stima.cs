/*
 * Id and description row of the Stima table, with no ToString override.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Stima")]
    public class Stima
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }
    }
}
