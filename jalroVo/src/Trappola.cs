using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello delle trappole inerente ad una campagna.
    /// Viene serializzato in JSON per essere salvato sul dispositivo.
    /// </summary>
    [Table("Trappole")]
    public class Trappola
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign the Id on insert, unlike most tables here, whose Ids
        /// must be set beforehand.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string CodiceTrappola { get; set; }
        /// <summary>
        /// Links the trap to its vineyard through the vineyard's Id.
        /// </summary>
        public int IdVigneto { get; set; }


        /// <summary>
        /// Override della proprietà ToString.
        /// </summary>
        /// <returns>La stringa che contiene il codice della trappola.</returns>
        public override string ToString()
        {
            // Gives the text shown when the object is turned into a string; null when
            // CodiceTrappola is unset.
            return CodiceTrappola;
        }
    }
}
