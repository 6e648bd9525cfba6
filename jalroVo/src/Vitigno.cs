using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace _jalroVo
{
    /// <summary>
    /// Classe che rappresenta il modello dei vitigni.
    /// Viene serializzato in JSON per essere salvato sul dispositivo.
    /// </summary>
    [Table("Vitigni")]
    public class Vitigno
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Nome { get; set; }
        public int? PesoMedioGrappoloBiblio { get; set; }
        /// <summary>
        /// The Biblio values are reference figures for the grape variety, separate from the values
        /// measured per vineyard on Vigneto.
        /// </summary>
        public decimal? FertilitaCaratteristicaBiblio { get; set; }

        /// <summary>
        /// Override della proprietà ToString.
        /// </summary>
        /// <returns>La stringa che contiene la descrizione del vitigno.</returns>
        public override string ToString()
        {
            // Returns Nome, since this class has no Descrizione; null when Nome is unset.
            return Nome;
        }
    }

}
