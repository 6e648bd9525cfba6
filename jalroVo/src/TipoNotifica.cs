using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello dei tipi di notifiche.
    /// Viene serializzato in JSON per essere salvato sul dispositivo.
    /// </summary>
    [Table("TipoNotifica")]
    public class TipoNotifica
    {
        /// <summary>
        /// The key column is IdTipoNotifica, not Id, so lookups must use that name.
        /// </summary>
        [PrimaryKey]
        public int IdTipoNotifica { get; set; }
        /// <summary>
        /// Nullable: a notification type may have no icon id.
        /// </summary>
        public int? IdIconaNotifica { get; set; }
        public string Icona { get; set; }
    }
}
