using System;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello delle gestioni dei suoli.
    /// Viene serializzato in JSON per essere salvato sul dispositivo.
    /// </summary>
    [Table("TipoGestioneSuolo")]
    public class TipoGestioneSuolo
    {
        /// <summary>
        /// Enum values match the Id column of this table, so a row's Id can be cast to this enum.
        /// </summary>
        public enum Enum
        {
            LAVORATO = 1,
            INERBITO = 2
        }


        /// <summary>
        /// Primary key without AutoIncrement; rows whose Id is 1 or 2 correspond to the enum values
        /// above.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }

        /// <summary>
        /// Override della proprietà ToString.
        /// </summary>
        /// <returns>La stringa che contiene la descrizione della gestione del suolo.</returns>
        public override string ToString()
        {
            // Gives the text shown when the object is turned into a string; null when Descrizione
            // is unset.
            return Descrizione;
        }
    }

}
