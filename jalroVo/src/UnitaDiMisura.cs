using Newtonsoft.Json;
using SQLite;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello delle unità di misura.
    /// Viene serializzato in JSON per essere salvato sul dispositivo.
    /// </summary>
    [Table("UnitaDiMisura")]
    public class UnitaDiMisura
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }
        /// <summary>
        /// Conversion factor relating this unit to the unit named by IdUnitaDiMisuraBase.
        /// </summary>
        public decimal ValoreDiConversione { get; set; }
        public int SistemaMetrico { get; set; }
        /// <summary>
        /// Refers to the base unit in this same table.
        /// </summary>
        public int IdUnitaDiMisuraBase { get; set; }

        /// <summary>
        /// Override della proprietà ToString.
        /// </summary>
        /// <returns>La stringa che contiene la descrizione dell'unità di misura.</returns>
        public override string ToString()
        {
            // Gives the text shown when the object is turned into a string; null when Descrizione
            // is unset.
            return Descrizione;
        }
    }
}
