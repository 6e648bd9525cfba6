/*
 * A lookup row of CategorieRilievo keyed by a caller-supplied Id; ToString shows Descrizione.
 */
using System;
using SQLite;

namespace _jalroVo
{
    [Table("CategorieRilievo")]
    public class CategoriaRilievo
    {
        /// <summary>
        /// FENOLOGIA = 1 makes the other members count on in order, so GESTIONE_SUOLO is 6 and
        /// VALUTAZIONE_GLOBALE is 9. Inserting or reordering members shifts every later value.
        /// </summary>
        public enum Enum { FENOLOGIA = 1, PARAMETRI_PRODUTTIVI, AMPELOPATIE_PRINCIPALI, BIODIVERSITA, MONITORAGGIO_TRAPPOLE, GESTIONE_SUOLO, AMPELOPATIE_SECONDARIE, AMPELOPATIE_RARE, VALUTAZIONE_GLOBALE }

        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }
        public string Icona { get; set; }
        public int Ordinamento { get; set; }
        public override string ToString() { return Descrizione; }
    }
}
