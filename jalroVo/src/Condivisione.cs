/*
 * A row of Condivisione linking a source user, an Ente and a destination user, with Id assigned by
 * SQLite on insert.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Condivisione")]
    public class Condivisione
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int IdUtenteSorgente { get; set; }
        public int IdEnte { get; set; }
        public int IdUtenteDestinatario { get; set; }
        public string NomeCompletoUtente { get; set; }
        public string RagioneSocialeEnte { get; set; }

        /// <summary>
        /// Deletes by primary key only, so the row whose key equals Id is removed whatever the
        /// other fields hold.
        /// </summary>
        public void Delete(SQLiteConnection db)
        {
            db.Delete<Condivisione>(Id);
        }
    }
}
