using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello delle tipologie degli organismi utili.
    /// Viene serializzato in JSON per essere salvato sul dispositivo.
    /// </summary>
    [Table("TipoOrganismoUtile")]
    public class TipoOrganismoUtile
    {
        /// <summary>
        /// Primary key without AutoIncrement, so the Id has to be set before the row is saved.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }

        /// <summary>
        /// Override della proprietà ToString.
        /// </summary>
        /// <returns>La stringa che contiene la descrizione della tipologia dell'organismo utile.</returns>
        public override string ToString()
        {
            // Gives the text shown when the object is turned into a string; null when Descrizione
            // is unset.
            return Descrizione;
        }
    }
}
