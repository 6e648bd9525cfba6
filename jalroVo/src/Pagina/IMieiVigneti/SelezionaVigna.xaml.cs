/*
 * Shows a searchable list of the Vigna rows belonging to one Ente, read from the local SQLite
 * table, with a placeholder entry appended last for creating a new one. The ListaVigne instance is
 * bound once in the constructor and then refilled in place by RicaricaLista, which runs on every
 * appearance and on every change of the search text. Tapping a real row pushes SelezionaVigneto
 * for it. Tapping the placeholder asks for a name, saves the new Vigna through WebApi, stores the
 * returned record locally and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IMieiVigneti {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaVigna : ContentPage {
        private Ente Ente;

        private _jalroVo.Lista.ListaVigne ListaVigne = new _jalroVo.Lista.ListaVigne();

        public SelezionaVigna(Ente ente) {
            InitializeComponent();

            ToolbarMid.Text = Properties.Testo.seleziona_vigna;

            Ente = ente;
            ToolbarMid.Click += ToolbarMid_Clicked;

            TxtCerca.TextChanged += TxtCerca_TextChanged;

            Lista.ItemsSource = ListaVigne;
            Lista.ItemTapped += Lista_ItemTapped;

            ToolbarTop.RicaricaDati(Ente, null, null, null);
        }

        private void TxtCerca_TextChanged(object sender, TextChangedEventArgs e) {
            RicaricaLista(false);
        }

        private Task ToolbarMid_Clicked(object arg1, System.EventArgs arg2) {
            return Navigation.PopAsync();
        }

        private async Task Lista_ItemTapped(object sender, ItemTappedEventArgs e) {
            if(Lista.SelectedItem == null) {
                return;
            }

            Vigna vigna = (Lista.SelectedItem as _jalroVo.Lista.ItemVigna).Model;
            // Id 0 marks the placeholder appended by RicaricaLista.
            if(vigna.Id == 0) {
                await AggiungiVigna();
            } else {
                SelezionaVigneto mieiVigneti = new SelezionaVigneto(Ente, vigna);
                await Navigation.PushAsync(mieiVigneti);
            }
        }

        private async Task AggiungiVigna() {
            try {
                using(SQLiteConnection db = App.DBConnect()) {
                    string nome = await DisplayPromptAsync(Properties.Testo.nuova_vigna, Properties.Testo.dialog_inserisci_nome_vigna, Properties.Testo.crea, Properties.Testo.annulla);
                    // DisplayPromptAsync returns null when the prompt is cancelled, so nothing is
                    // saved.
                    if(nome == null) { return; }

                    Vigna item = new Vigna() {
                        IdEnte = Ente.Id,
                        Nome = nome
                    };

                    CrossHud.Current.Show(Properties.Testo.loading_);

                    // The row inserted locally is the one WebApi returns, not the one built here.
                    // A null reply becomes an exception so that the catch block shows the error.
                    item = await WebApi.SalvaVigna(item);
                    if(item == null) {
                        throw new Exception(Properties.Testo.Errore_ErroreComunicazioneServer);
                    }

                    db.InsertOrReplace(item);
                    RicaricaLista(false);

                    CrossHud.Current.Dismiss();
                }
            } catch(Exception ex) {
                CrossHud.Current.ShowError(ex.Message, 2);
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            RicaricaLista(true);
        }

        private void RicaricaLista(bool first) {
            using var conn = App.DBConnect();
            // The query is restricted to the current Ente and sorted by Nome before the optional
            // search filter is added.
            var query = conn.Table<Vigna>().Where(x => x.IdEnte == Ente.Id).OrderBy(x => x.Nome);
            if(TxtCerca.Text.IsNotEmpty()) {
                string search = TxtCerca.Text.ToLower();
                // Both sides are lower-cased, so the match ignores case: "ros" matches "Rosso".
                query = query.Where(x => x.Nome.ToLower().Contains(search));
            }

            List<Vigna> dati = query.ToList();
            // The search box is collapsed to zero height only on the first load with empty text
            // and fewer than 10 rows. No later reload restores it.
            if(first && TxtCerca.Text.IsEmpty() && dati.Count < 10) {
                TxtCerca.HeightRequest = 0;
            }

            // The placeholder is added after filtering, so it still shows when the search matches
            // nothing.
            dati.Add(new Vigna() {
                Id = 0,
                Nome = "- {0} -".FormatWith(Properties.Testo.nuova_vigna.ToUpper())
            });

            ListaVigne.Reload(dati);
        }
    }
}
