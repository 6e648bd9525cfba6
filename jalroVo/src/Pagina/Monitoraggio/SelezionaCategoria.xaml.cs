/*
 * Lists the survey categories read from the database, ordered by Ordinamento, with an extra "all"
 * entry at the top, and passes the user's choice upward through events. Tapping "all" raises
 * CategoriaRilievoSelezionata with a null category. Tapping a real category pushes a
 * SelezionaTipoRilievo page for it and re-raises that page's selections through this page's own
 * events.
 */
using _jalroVo.Lista;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace _jalroVo.Pagina.Monitoraggio
{
    public partial class SelezionaCategoria : ContentPage
    {
        /// <summary>
        /// Re-raised from the child page, so sender is that page, not this one.
        /// </summary>
        public event EventHandler<TipoRilievo> TipoRilievoSelezionato;
        public event EventHandler<CategoriaRilievo> CategoriaRilievoSelezionata;
        private bool FirstAppearing = true;

        private ListaCategorieRilievo ListaCategorieRilievo = new ListaCategorieRilievo();

        public SelezionaCategoria()
        {
            InitializeComponent();

            ToolbarMid.Text = Properties.Testo.seleziona_categoria;
            // The source is bound once; ReloadLista refreshes its contents through Reload instead
            // of replacing it.
            Lista.ItemsSource = ListaCategorieRilievo;
            Lista.ItemTapped += Lista_ItemTapped;
            ReloadLista();

        }

        async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Lista.SelectedItem == null)
            {
                return;
            }

            CategoriaRilievo categoria = (Lista.SelectedItem as ItemCategoriaRilievo).Model;

            // Id -1 marks the entry built in ReloadLista, which is reported to subscribers as a
            // null category.
            if (categoria.Id == -1)
            {
                CategoriaRilievoSelezionata?.Invoke(sender, null);
                return;
            }


            SelezionaTipoRilievo pagina = new SelezionaTipoRilievo(categoria);
            await Navigation.PushAsync(pagina);
            // Handlers are attached only after PushAsync completes, once the child page is on the
            // navigation stack.
            pagina.TipoRilievoSelezionato += Pagina_TipoRilievoSelezionato;
            pagina.CategoriaRilievoSelezionata += Pagina_CategoriaRilievoSelezionata;
        }

        private void Pagina_CategoriaRilievoSelezionata(object sender, CategoriaRilievo e)
        {
            CategoriaRilievoSelezionata?.Invoke(sender, e);
        }

        private void Pagina_TipoRilievoSelezionato(object sender, TipoRilievo e)
        {
            TipoRilievoSelezionato?.Invoke(sender, e);
        }

        void ReloadLista()
        {
            using (var conn = App.DBConnect())
            {
                List<CategoriaRilievo> categorie = conn.Table<CategoriaRilievo>().OrderBy(x => x.Ordinamento).ToList();

                // This entry exists only in the list, not in the database; inserting it at index 0
                // keeps it first whatever the Ordinamento values.
                CategoriaRilievo categoriaTutti = new CategoriaRilievo() {  Id= -1, Descrizione = Properties.Testo._tutti_}; 

                categorie.Insert(0, categoriaTutti); 

                ListaCategorieRilievo.Reload(categorie);

            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (FirstAppearing == true)
            {
                FirstAppearing = false;
            }
        }

    }
}
