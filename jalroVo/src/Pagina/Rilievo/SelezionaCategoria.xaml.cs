/*
 * Shows the survey categories from the database, sorted by their ordering field, and opens the
 * type-selection page for the tapped category. The constructor binds the list and loads it once.
 * On the first appearance only, a tutorial popup opens unless the user preference hides it. The
 * top toolbar refreshes on every appearance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;

using _jalroVo.Lista;
using _jalroVo.Custom;
using _jalroVo.Popup;
using _jalroVo.Pagina.IA;

namespace _jalroVo.Pagina.Rilievo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaCategoria : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Set to false after the first OnAppearing, so returning from pushed pages does not check
        /// the tutorial again.
        /// </summary>
        private bool FirstAppearing = true;

        /// <summary>
        /// Bound once as ItemsSource, then refilled in place by Reload, so the binding stays valid.
        /// </summary>
        private ListaCategorieRilievo ListaCategorieRilievo = new ListaCategorieRilievo();



        public SelezionaCategoria()
        {
            InitializeComponent();

            // titolo pagina
            ToolbarMid.Text = Properties.Testo.seleziona_categoria;

            // elenco categorie
            Lista.ItemsSource = ListaCategorieRilievo;
            Lista.ItemTapped += Lista_ItemTapped;
            // Categories load only here, so returning from sub-pages shows the list as first
            // loaded.
            ReloadLista();
        }



        #region Events

        private async Task BtnFoto_Click(object sender, EventArgs e)
        {
            var Sottopagina = new CatturaFoto(null);
            await Navigation.PushAsync(Sottopagina);
        }



        // clic su un riga
        private async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Ignores taps that leave no row selected.
            if (Lista.SelectedItem == null)
                return;

            // vai nella pagina successiva, tipo rilievo
            var Model = (Lista.SelectedItem as ItemCategoriaRilievo).Model;
            // Passes the tapped row's model to the next page.
            var Pagina = new SelezionaTipoRilievo(Model);
            await Navigation.PushAsync(Pagina);
        }
        #endregion



        #region Functions

        // ricarica la lista con i dati del db
        private void ReloadLista()
        {
            // The using block disposes the connection as soon as the query and reload finish.
            using (var Conn = App.DBConnect())
            {
                // elenco categorie
                var Categorie = Conn.Table<CategoriaRilievo>().OrderBy(x => x.Ordinamento).ToList();
                ListaCategorieRilievo.Reload(Categorie);
            }
        }
        #endregion



        #region Override
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // mostra popup tutorial all'apertura della pagina
            if (FirstAppearing)
            {
                var nascondiTutorial = Preferences.Get(Pref.NASCONDI_TUTORIAL_RILEVA, false);
                if (nascondiTutorial == false)
                {
                    var Sottopagina = new TutorialRileva();
                    // Not awaited, so the rest of OnAppearing runs while the popup opens.
                    Navigation.PushPopupAsync(Sottopagina, true);
                }

                // Cleared whether or not the tutorial was shown.
                FirstAppearing = false;
            }


            // aggiorna toolbar controllando se ci sono rilievi da sincronizzare
            ToolbarTop.RicaricaDati();
        }
        #endregion
    }
}
