/*
 * A plain holder of the registration fields, which App.Registrazione passes on to
 * WebApi.Registrazione. It has no checks of its own, so empty or null fields are not caught here.
 */
namespace _jalroVo
{
    /// <summary>
    /// Request sent by WebApi.Registrazione; the member names are the JSON keys.
    /// </summary>
    public class RichiestaRegistrazione
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Cellulare { get; set; }
        public string Lingua { get; set; }
        public string NomeAzienda { get; set; }
        public string TipoAzienda { get; set; }
        public string Ruolo { get; set; }
        public string Nazione { get; set; }
        public string Regione { get; set; }
        public string Provincia { get; set; }
        public string Comune { get; set; }
        public string Token { get; set; }
    }
}
