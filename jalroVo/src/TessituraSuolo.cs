using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello delle tessiture dei suoli.
    /// Viene serializzato in JSON per essere salvato sul dispositivo.
    /// </summary>
    [Table("TessituraSuolo")]
    public class TessituraSuolo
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
        /// <returns>La stringa che contiene la descrizione della tessitura del suolo.</returns>
        public override string ToString()
        {
            // Gives the text shown when the object is turned into a string; this is null when
            // Descrizione is unset.
            return Descrizione;
        }
    }

}
