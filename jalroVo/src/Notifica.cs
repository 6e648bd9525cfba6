/*
 * Maps a row of the Notifica table: a notification with a type, header, body, link, icon, and
 * nullable creation and read timestamps.
 */
using System;
using SQLite;

namespace _jalroVo
{
    [Table("Notifica")]
    public class Notifica
    {
        [PrimaryKey]
        public int IdNotifica { get; set; }
        public int IdTipoNotifica { get; set; }
        public string Testata { get; set; }
        public string Corpo { get; set; }
        public string Link { get; set; }
        public DateTime? DataCreazione { get; set; }
        public DateTime? DataLettura { get; set; }
        public string Icona { get; set; }

        /// <summary>
        /// Returns only the header, Testata, as the display text.
        /// </summary>
        public override string ToString()
        {
            return Testata;
        }

    }
}
