using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using System.Linq;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello delle vigne.
    /// Viene serializzato in JSON per essere salvato sul dispositivo.
    /// </summary>
    [Table("Vigne")]
    public class Vigna
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Nome { get; set; }
        public int IdEnte { get; set; }
        /// <summary>
        /// This is a field, so it is not stored as a column or serialized; it is filled in by
        /// CaricaVignetoCompleto.
        /// </summary>
        [JsonIgnore]
        public Ente Ente;

        /// <summary>
        /// Metodo che genera l'id univoco nel database per la tabella Vigna.
        /// Utilizzato per gestire gli inserimenti offline che hanno un id negativo,
        /// in modo che non si confondano con gli id positivi provenienti da PririLorWeb.
        /// </summary>
        /// <param name="db">Il database del DBConnect.</param>
        public void GenerateUniqueId(SQLiteConnection db)
        {
            // The negative Ids are sorted in ascending order, so the first one is the lowest. For
            // example, with -1 and -3 already present, the new Id is -4.
            var vignaIdMinimo = db.Table<Vigna>().Where(x => x.Id < 0).OrderBy(x => x.Id).FirstOrDefault();
            // When no negative Id exists yet, the sequence starts at -1. Positive Ids are never
            // touched.
            this.Id = vignaIdMinimo != null ? vignaIdMinimo.Id - 1 : -1;
        }
    }

}
