/*
 * Pairs a code with a description, without table or key attributes, and ToString returns
 * Descrizione.
 */
namespace _jalroVo
{
    public class Ruolo
    {
        public string Codice { get; set; }
        public string Descrizione { get; set; }

        public override string ToString()
        {
            return Descrizione;
        }
    }
}
