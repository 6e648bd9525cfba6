/*
 * Shows the documents attached to a survey and lets the user add photos from the camera or the
 * gallery, delete documents, or move on to the notes page. The constructor binds the display list
 * and wires every button. OnAppearing refills that list from the survey's Documenti each time the
 * page shows. Adding and deleting change both the survey's collection and the display list, so the
 * two stay in step between reloads.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using _jalroVo.Custom;
using _jalroVo.Lista;
using _jalroVo.Pagina.IA;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo {
    public partial class Documenti : Xamarin.Forms.ContentPage {

        /// <summary>
        /// This single instance is bound as the list's ItemsSource in the constructor. It is
        /// reloaded and edited in place rather than replaced, so the binding stays valid.
        /// </summary>
        private readonly ListaDocumenti ListaDocumenti = new ListaDocumenti();
        private _jalroVo.Rilievo Rilievo;

        public Documenti(_jalroVo.Rilievo rilievo) {

            InitializeComponent();

            Rilievo = rilievo;

            BtnPhoto.Text = Properties.Testo.foto;
            BtnGallery.Text = Properties.Testo.galleria;
            BtnAvanti.Text = Properties.Testo.avanti;

            ToolbarMid.Text = rilievo.TipoRilievo.Descrizione;

            ToolbarBottom.BtnLeftClick += ToolbarBottom_BtnLeftClick;

            Lista.ItemsSource = ListaDocumenti;
            Lista.ItemTapped += Lista_ItemTapped;
            ListaDocumenti.OnDeleteItem += ListaDocumenti_OnDeleteItem;

            BtnAvanti.Click += BtnAvanti_Click;
            BtnPhoto.Click += BtnPhoto_Click;
            BtnGallery.Click += BtnGallery_Click;

            ToolbarMid.Click += ToolbarMid_Click;
        }

        /// <summary>
        /// Asks for confirmation first. Only on a yes does it pop back to the root page, leaving
        /// the whole survey flow.
        /// </summary>
        private async Task ToolbarBottom_BtnLeftClick(object arg1, EventArgs arg2) {
            if (await this.DisplayAlert(Properties.Testo.conferma, Properties.Testo.dialog_torna_indietro_rilievo, Properties.Testo.SI, Properties.Testo.annulla))
                await Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Goes back one page only, with no confirmation.
        /// </summary>
        private async Task ToolbarMid_Click(object arg1, EventArgs arg2) => await this.Navigation.PopAsync();

        /// <summary>
        /// Runs on every appearance, including when the user returns from a pushed page, so
        /// documents changed elsewhere show up on return.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            // Ricarico dati
            ListaDocumenti.Reload(this.Rilievo.Documenti);
            ToolbarTop.RicaricaDati();
        }

        private async Task BtnFoto_Click(object sender, EventArgs e) {
            CatturaFoto pagina = new CatturaFoto(Rilievo);
            await Navigation.PushAsync(pagina);
        }

        /// <summary>
        /// Removes the document from the survey model and then from the display list, but only
        /// after the user confirms. Cancelling leaves both unchanged.
        /// </summary>
        private async void ListaDocumenti_OnDeleteItem(ItemDocumento item) {
            if (await this.DisplayAlert(Properties.Testo.conferma, Properties.Testo.conferma_eliminazione_documento, Properties.Testo.OK, Properties.Testo.annulla)) {
                Rilievo.Documenti.Remove(item.Model);
                ListaDocumenti.Remove(item);
            }
        }

        private async Task BtnGallery_Click(object sender, EventArgs e) {
            try {
                // Initialize is awaited before any pick or capture call.
                await CrossMedia.Current.Initialize();
                // The defaults are 80 percent of the original size and compression quality 92.
                // They are replaced only when the survey type sets both quality and resolution.
                // For example, RisoluzioneFoto 50 with QualitaFoto null keeps 80 and 92.
                PickMediaOptions opzioni = new PickMediaOptions {
                    CustomPhotoSize = 80,
                    CompressionQuality = 92,
                    PhotoSize = PhotoSize.Custom,
                };
                // risoluzione delle immagini è impostata in base al tipo di rilievo
                if (Rilievo.TipoRilievo != null)
                    if (Rilievo.TipoRilievo.QualitaFoto.HasValue)
                        if (Rilievo.TipoRilievo.RisoluzioneFoto.HasValue) {
                            opzioni.CustomPhotoSize = Rilievo.TipoRilievo.RisoluzioneFoto.Value;
                            opzioni.CompressionQuality = Rilievo.TipoRilievo.QualitaFoto.Value;
                        }
                MediaFile resultFile = await CrossMedia.Current.PickPhotoAsync(opzioni);
                // A null result means the user cancelled the pick, so nothing is added.
                if (resultFile == null) return;

                string path = Common.CopiaFileDocumento(resultFile);

                // Throwing here sends the failure to the catch below, which shows the message in
                // an alert instead of adding a document.
                if (path == null) throw new Exception("Errore path null nella funzione Aggiungi Foto");

                // The new document is wrapped for display and appended at once, so it appears
                // without waiting for the next reload.
                Documento doc = Rilievo.AddDocumento(path);
                ListaDocumenti.Add(new ItemDocumento(doc));
            } catch (Exception ex) {
                await this.DisplayAlert(Properties.Testo.errore, ex.Message, Properties.Testo.chiudi);
            }
        }

        private async Task BtnPhoto_Click(object sender, EventArgs e) {
            try {
                await CrossMedia.Current.Initialize();
                // Uses the same defaults and the same both-values-required override as the gallery
                // path, applied to the camera capture.
                StoreCameraMediaOptions opzioni = new StoreCameraMediaOptions {
                    CustomPhotoSize = 80,
                    CompressionQuality = 92,
                    PhotoSize = PhotoSize.Custom
                };
                // risoluzione delle immagini è impostata in base al tipo di rilievo
                if (Rilievo.TipoRilievo != null)
                    if (Rilievo.TipoRilievo.QualitaFoto.HasValue)
                        if (Rilievo.TipoRilievo.RisoluzioneFoto.HasValue) {
                            opzioni.CustomPhotoSize = Rilievo.TipoRilievo.RisoluzioneFoto.Value;
                            opzioni.CompressionQuality = Rilievo.TipoRilievo.QualitaFoto.Value;
                        }

                MediaFile resultFile = await CrossMedia.Current.TakePhotoAsync(opzioni);
                // A null result means the user cancelled the camera, so nothing is added.
                if (resultFile == null) return;

                string path = Common.CopiaFileDocumento(resultFile);

                if (path == null) throw new Exception("Errore path null nella funzione Scatta Foto");

                Documento doc = Rilievo.AddDocumento(path);
                ListaDocumenti.Add(new ItemDocumento(doc));

            } catch (Exception ex) {
                await this.DisplayAlert(Properties.Testo.errore, ex.Message, Properties.Testo.chiudi);
            }
        }

        // Prosegui
        private async Task BtnAvanti_Click(object sender, EventArgs e) {
            // lancio la pagina

            Note pag = new Note(Rilievo);
            // Pushes the notes page for the same survey, keeping this page on the stack so the
            // user can come back to it.
            await Navigation.PushAsync(pag);

        }

        private void Lista_ItemTapped(object sender, ItemTappedEventArgs e) {
        }
    }
}
