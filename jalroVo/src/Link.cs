/*
 * A row of Link whose primary key is IdLink, supplied by the caller. Lingua here is a plain
 * string, not a Lingua object, and ToString shows Titolo.
 */
using SQLite;

namespace _jalroVo
{
    [Table("Link")]
    public class Link
    {
		[PrimaryKey]
        public int IdLink { get; set; }
        public string Lingua { get; set; }
        public string Titolo { get; set; }
		public string Url { get; set; }
		public int Ordinamento { get; set; }
		public string Note { get; set; }
		public int IdTipo { get; set; }
        public override string ToString() { return Titolo; }
    }
}
