using SQLite;

namespace _jalroVo
{
    /// <summary>
    /// Classe dei tipi di feromoni
    /// </summary>
    [Table("TipoFeromone")]
    public class TipoFeromone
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
        /// <returns>La stringa che contiene la descrizione del tipo di feromone.</returns>
        public override string ToString()
        {
            // Gives the text shown when the object is turned into a string; null when Descrizione
            // is unset.
            return Descrizione;
        }
    }
}
