namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello dei tipi di aziende.
    /// Utilizzato durante il salvataggio dell'utente per ricavare la descrizione della relativa azienda.
    /// </summary>
    public class TipoAzienda
    {
        public string Codice { get; set; }
        public string Descrizione { get; set; }

        /// <summary>
        /// Override della proprietà ToString.
        /// </summary>
        /// <returns>La stringa che contiene la descrizione del tipo azienda </returns>
        public override string ToString()
        {
            // Gives the text shown when the object is turned into a string; null when Descrizione
            // is unset.
            return Descrizione;
        }
    }
}
