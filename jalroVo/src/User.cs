/*
 * Holds a user's profile as one row of the User SQLite table: identity, access token, language and
 * GPS settings, a set of permission flags and location fields. NomeCompleto joins first and last
 * name for display without being serialized, and Save writes the whole object back through
 * App.DBConnect, replacing any row with the same Id.
 */
using SQLite;
using System;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello dell'utente.
    /// Viene serializzato in JSON per essere salvato sul dispositivo.
    /// </summary>
    [Table("User")]
    public class User
    {
        /// <summary>
        /// Save matches rows on this key, so two users with the same Id cannot coexist; the later
        /// save wins.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Email { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Cellulare { get; set; }
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        public string Lingua { get; set; }
        public bool IsGuest { get; set; }
        public bool IsSysAdmin { get; set; }
        public bool IsMasterUser { get; set; }
        public int? PrecisioneGPS { get; set; }
        public int? SistemaMetrico { get; set; }
        public int IdArea { get; set; }
        public bool AbilitatoRilievi { get; set; }
        public bool AbilitatoVendemmia { get; set; }
        public bool CheckNfc { get; set; }
        public bool CreaViaggi { get; set; }
        public bool ScaricoUva { get; set; }
        public bool AggiornaMatricola { get; set; }
        public bool CheckIn { get; set; }
        public bool CheckOut { get; set; }
        public bool AbilitaCancellazioneViaggi { get; set; }
        public int NumBadge { get; set; }
        public DateTime? LastActivity { get; set; }
        public string NomeAzienda { get; set; }
        public string TipoAzienda { get; set; }
        public string Ruolo { get; set; }
        public bool AbilitatoIntornoAMe { get; set; }

        public string Nazione { get; set; }
        public string Regione { get; set; }
        public string Provincia { get; set; }
        public string Comune { get; set; }

        /// <summary>
        /// Proprietà che contiene il nome ed il cognome dell'utente.
        /// Viene ignorata durante la serializzazione.
        /// </summary>
        [JsonIgnore]
        public string NomeCompleto
        {
            get
            {
                // string.Format renders a null argument as empty, so a missing Cognome yields Nome
                // followed by a trailing space.
                return string.Format("{0} {1}", Nome, Cognome);
            }
        }

        /// <summary>
        /// Metodo che salva l'utente in tabella User.
        /// </summary>
        public void Save()
        {
            using (var db = App.DBConnect())
            {
                // InsertOrReplace rewrites every column, so properties left null or false
                // overwrite the stored values; the using block disposes the connection even if the
                // write throws.
                db.InsertOrReplace(this);
            }
        }
    }
}
