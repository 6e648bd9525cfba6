/*
 * Holds the current selection, from ente down to vitigno. Both methods write to the shared
 * App.Luogo rather than to this object, so calling them on any instance changes that global
 * selection.
 */
namespace _jalroVo
{
    public class Luogo
    {
        public Ente Ente;
        public Vigna Vigna;
        public Vigneto Vigneto;
        public SubVigneto SubVigneto;
        public Vitigno Vitigno;

        public Luogo()
        {
        }

        public void Clear()
        {
            App.Luogo.Ente = null;
            App.Luogo.Vigna = null;
            App.Luogo.Vigneto = null;
            App.Luogo.SubVigneto = null;
            App.Luogo.Vitigno = null;
        }

        /// <summary>
        /// Loads the chain from the database: the vigneto by id, its vitigno and vigna through its
        /// keys, then the ente through the vigna; the subvigneto comes from the optional id.
        /// </summary>
        public void SelezionaVigneto(int idVigneto, int? idSubVigneto = null)
        {
            using (SQLite.SQLiteConnection db = App.DBConnect())
            {
                var vigneto = db.Find<Vigneto>(idVigneto);
                var subvigneto = db.Find<SubVigneto>(idSubVigneto);
                var vitigno = db.Find<Vitigno>(vigneto.IdVitigno);
                var vigna = db.Find<Vigna>(vigneto.IdVigna);
                var ente = db.Find<Ente>(vigna.IdEnte);
                // Every lookup finishes before Clear, so if one of them throws, the previous
                // selection in App.Luogo stays as it was.
                Clear();
                App.Luogo.Ente = ente;
                App.Luogo.Vigna = vigna;
                App.Luogo.Vigneto = vigneto;
                App.Luogo.SubVigneto = subvigneto;
                App.Luogo.Vitigno = vitigno;
            }
        }
    }
}
