/*
 * Area is a sqlite-net row for the Area table, and its Id is supplied by the caller because it is
 * a PrimaryKey without AutoIncrement. The three AreaLivelloAmministrativo classes carry no table
 * attributes and repeat the same fields, each level adding one more AdministrativeAreaLevel
 * string; all of them show Nome through ToString. The IntornoameLivello types in Anagrafiche
 * derive from them and add only Pin.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Area")]
    public class Area
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Descrizione { get; set; }

        public override string ToString()
        {
            return Descrizione;
        }
    }

    public class AreaLivelloAmministrativo1
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Country { get; set; }
        public string AdministrativeAreaLevel1 { get; set; }        
        /// <summary>
        /// Latitudine and Longitudine are nullable decimals stored beside a separate Coordinate
        /// string, and nothing here keeps the two forms consistent.
        /// </summary>
        public decimal? Latitudine { get; set; }
        public decimal? Longitudine { get; set; }
        public string Coordinate { get; set; }

        public override string ToString() { return Nome; }

    }
    public class AreaLivelloAmministrativo2
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Country { get; set; }
        public string AdministrativeAreaLevel1 { get; set; }
        public string AdministrativeAreaLevel2 { get; set; }
        public decimal? Latitudine { get; set; }
        public decimal? Longitudine { get; set; }
        public string Coordinate { get; set; }
        public override string ToString() { return Nome; }
    }
    public class AreaLivelloAmministrativo3
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Country { get; set; }
        public string AdministrativeAreaLevel1 { get; set; }
        public string AdministrativeAreaLevel2 { get; set; }
        public string AdministrativeAreaLevel3 { get; set; }
        public decimal? Latitudine { get; set; }
        public decimal? Longitudine { get; set; }
        public string Coordinate { get; set; }
        public override string ToString() { return Nome; }
    }
}
