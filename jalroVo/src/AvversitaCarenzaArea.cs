/*
 * A link row pairing IdAvversitaCarenza with IdArea; its own Id is assigned by SQLite on insert.
 */
using SQLite;

namespace _jalroVo
{
    [Table("AvversitaCarenzaArea")]
    public class AvversitaCarenzaArea
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int IdAvversitaCarenza { get; set; }
        public int IdArea { get; set; }
    }
}
