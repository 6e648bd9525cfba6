/*
 * Shows the shares whose recipient is the logged-in user, read from the local SQLite database and
 * sorted by the sharer's full name. The constructor sets up the toolbar back button and binds the
 * list to one ListaCondivisione instance, then fills it once through ReloadLista.
 */
using _jalroVo.Lista;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using _jalroVo.Custom;

namespace _jalroVo.Pagina.Utente
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SonoCondivisoCon : Xamarin.Forms.ContentPage
    {
        #region ListaCondivisione
        ListaCondivisione ListaCondivisione = new ListaCondivisione();
        #endregion

        public SonoCondivisoCon()
        {
            InitializeComponent();
            ToolbarMid.Text = Properties.Testo.chi_condivide_con_me;
            ToolbarMid.Click += ToolbarMid_Clicked;
            Lista.ItemsSource = ListaCondivisione;
            Lista.ItemTapped += Lista_ItemTapped;

            // Runs after ItemsSource is bound, so loading goes into the collection the list
            // already shows.
            ReloadLista();
        }

        private Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
        {
            return Navigation.PopAsync();
        }

        private void Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap with no current selection is ignored.
            if (Lista.SelectedItem == null)
                return;

            Condivisione condivisione = (Lista.SelectedItem as ItemCondivisione).Model;
        }

        #region GetData
        private void ReloadLista()
        {
            SQLiteConnection db = App.DBConnect();
            int idUtente = App.User.Id;
            // Only rows whose recipient id matches the current user are kept.
            List<Condivisione> lista = db.Table<Condivisione>().Where(x => x.IdUtenteDestinatario == idUtente).OrderBy(x => x.NomeCompletoUtente).ToList();
            ListaCondivisione.Reload(lista);
        }
        #endregion
    }
}
