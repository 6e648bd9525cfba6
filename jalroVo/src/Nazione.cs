/*
 * Plain country record: id, code, name, optional decimal latitude and longitude, and a coordinate
 * string.
 */
namespace _jalroVo
{
    public class Nazione
    {
        public int Id { get; set; }
        public string Codice { get; set; }
        public string Nome { get; set; }
        public decimal? Latitudine { get; set; }
        public decimal? Longitudine { get; set; }
        public string Coordinate { get; set; }
    }
}
