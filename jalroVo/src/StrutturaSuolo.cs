/*
 * Lookup row of the StrutturaSuolo table with a fixed Id, and ToString returns Descrizione for
 * display.
 */
using SQLite;
using Xamarin.Forms;

namespace _jalroVo
{
    [Table("StrutturaSuolo")]
    public class StrutturaSuolo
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
