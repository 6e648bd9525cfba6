/*
 * Shows the logged-in user's sharing network, built from the local SQLite table of shares where
 * that user is the source and sorted by the other user's full name. The constructor wires the
 * toolbar button to go back, fills the list once, and subscribes to the list's delete request. A
 * delete must be confirmed by the user. It is then sent to the web API, and only after that
 * succeeds is the share removed from the local database and from the shown list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _jalroVo.Lista;
using _jalroVo.Properties;
using SQLite;
using Xamarin.Forms;

namespace _jalroVo.Pagina.Utente
{
    public partial class CondividoCon : ContentPage
    {
        /// <summary>
        /// Serves as the list view's item source and raises OnDeleteItem when the user asks to
        /// delete a row.
        /// </summary>
        private ListaCondivisione ListaCondivisione = new ListaCondivisione();

        public CondividoCon()
        {
            InitializeComponent();
            ToolbarMid.Text = Testo.la_mia_rete_di_condivisione;
            ToolbarMid.Click += ToolbarMid_Clicked;
            Lista.ItemsSource = ListaCondivisione;
            Lista.ItemTapped += Lista_ItemTapped;
            ListaCondivisione.OnDeleteItem += ListaCondivisione_OnDeleteItem;
            ReloadLista();
        }

        private async void ListaCondivisione_OnDeleteItem(ItemCondivisione item)
        {
            // DisplayAlert returns true only when OK is chosen, so cancelling leaves everything
            // untouched.
            if (await DisplayAlert(Testo.conferma, Testo.conferma_eliminazione_condivisione_con.FormatWith(item.Nome), Testo.OK, Testo.annulla))
            {
                try
                {
                    CrossHud.Current.Show(Testo.loading_);
                    // The server delete runs first: if it throws, the catch skips the local delete
                    // and the list removal, so the row stays both on screen and in the database.
                    await WebApi.DeleteCondivisioneCon(item.Model.IdUtenteDestinatario, item.Model.IdEnte);
                    CrossHud.Current.Dismiss();
                    using (SQLiteConnection connection = App.DBConnect())
                    {
                        item.Model.Delete(connection);
                    }
                    // Runs after the database delete, so the screen drops the item only once it is
                    // gone locally.
                    ListaCondivisione.Remove(item);
                }
                catch (Exception ex)
                {
                    CrossHud.Current.ShowError(ex.Message, 2);
                }
            }
        }

        private Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
        {
            return Navigation.PopAsync();
        }

        private void Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Lista.SelectedItem == null)
            {
                return;
            }
            var condivisione = (Lista.SelectedItem as ItemCondivisione).Model;
        }

        private void ReloadLista()
        {
            SQLiteConnection connection = App.DBConnect();
            int idUtente = App.User.Id;
            // Only shares the current user created are read, ordered by NomeCompletoUtente, and
            // they replace the list's contents.
            List<Condivisione> lista = connection.Table<Condivisione>()
                .Where(x => x.IdUtenteSorgente == idUtente)
                .OrderBy(x => x.NomeCompletoUtente)
                .ToList();
            ListaCondivisione.Reload(lista);
        }
    }
}
