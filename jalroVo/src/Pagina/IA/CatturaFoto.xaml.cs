/*
 * Gets one image, either from the camera or from the gallery, copies it with
 * Common.CopiaFileDocumento and opens SelezionaOrgano with the copied path and the survey passed
 * in. On the first appearance the camera opens by itself, after a tutorial popup unless a
 * preference hides it. Both capture methods store the path in SelectedImagePath before calling
 * ImmagineSelezionata, which reads it. Failures are shown as an alert with the exception message.
 */
using _jalroVo.Custom;
using _jalroVo.Popup;
using _jalroVo.Properties;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatturaFoto : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Null until a capture succeeds; ScattaFoto and SelezionaFotoDaGalleria set it just before
        /// ImmagineSelezionata reads it.
        /// </summary>
        private String SelectedImagePath;
        /// <summary>
        /// Stops the camera from opening again when the page reappears, for example after going
        /// back from SelezionaOrgano.
        /// </summary>
        private bool FirstAppearing = true;
        private _jalroVo.Rilievo RilievoInCorso;
        public CatturaFoto(_jalroVo.Rilievo rilievoInCorso)
        {
            InitializeComponent();

            //Testo
            ToolbarMid.Text = Testo.foto;
            LblScattaFoto.Text = Testo.scatta_una_foto;
            LblScegliDallaGalleria.Text = Testo.o_scegli_dalla_galleria;
            BtnGalleria.Text = Testo.galleria;

            // Held only to pass on to SelezionaOrgano.
            RilievoInCorso = rilievoInCorso;



            BtnFoto.OnTap(BtnFoto_Tap);
            BtnGalleria.Click += BtnGalleria_Click;
            // The bottom toolbar's right button opens the gallery, like BtnGalleria.
            ToolbarBottom.BtnRightClick += ToolbarBottom_BtnRightClick;
            ToolbarMid.Click += ToolbarMid_Click;


        }

        //controlli
        private async Task BtnGalleria_Click(object arg1, EventArgs arg2)
        {
            await SelezionaFotoDaGalleria();
        }
        private async Task ToolbarBottom_BtnRightClick(object arg1, EventArgs arg2)
        {
            await SelezionaFotoDaGalleria();
        }
        private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await Navigation.PopAsync();
        }

        private async Task BtnFoto_Tap()
        {
            await ScattaFoto();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (FirstAppearing)
            {
                // The tutorial is shown unless the Pref.NASCONDI_TUTORIAL_FOTO_IA preference is true;
                // a missing key counts as false, so new installs see it.
                if (!Preferences.Get(Pref.NASCONDI_TUTORIAL_FOTO_IA, false))
                {
                    TutorialFotoIA p = new TutorialFotoIA();
                    // The push is not awaited. The camera is started from the popup's Disappearing
                    // handler instead, so it opens only once the tutorial closes.
                    Navigation.PushPopupAsync(p);
                    p.Disappearing += (sender, args) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Not awaited; ScattaFoto catches its own exceptions and shows them as
                            // alerts.
                            ScattaFoto();
                        });
                    };
                }
                else ScattaFoto();

                // Cleared on both branches, so later appearances start no capture.
                FirstAppearing = false;
            }


        }

        private async Task SelezionaFotoDaGalleria()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                var options = new Plugin.Media.Abstractions.PickMediaOptions
                {
                    CustomPhotoSize = 80,
                    CompressionQuality = 92,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                };

                // The HUD stays up while the picker is open, so each exit path (cancel, success,
                // exception) dismisses it.
                CrossHud.Current.Show(null);
                var file = await CrossMedia.Current.PickPhotoAsync(options);

                // A null file means the user cancelled the picker. The method returns without an
                // alert.
                if (file == null)
                {
                    CrossHud.Current.Dismiss();
                    return;
                }

                // Save the file path to the member variable
                string copiedfilepath = Common.CopiaFileDocumento(file);
                // A null copied path is turned into an exception, so the catch below reports it
                // like any other failure.
                SelectedImagePath = copiedfilepath ?? throw new Exception("Errore path null nella funzione Galleria Foto");

                CrossHud.Current.Dismiss();
                ImmagineSelezionata();
            }
            catch (Exception ex)
            {
                CrossHud.Current.Dismiss();
                await DisplayAlert("Errore", ex.Message, "Close");
            }
        }
        private async Task ScattaFoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();


                var options = new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    CustomPhotoSize = 80,
                    CompressionQuality = 92,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                };

                var file = await CrossMedia.Current.TakePhotoAsync(options);

                // Cancelling the camera returns null. No HUD was shown on this path, so there is
                // nothing to dismiss.
                if (file == null)
                {
                    return;
                }

                // Save the file path to the member variable
                string copiedfilepath = Common.CopiaFileDocumento(file);
                SelectedImagePath = copiedfilepath ?? throw new Exception("Errore path null nella funzione Scatta Foto");

                ImmagineSelezionata();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Errore", ex.Message, "Close");
            }
        }
        public void ImmagineSelezionata()
        {
            SelezionaOrgano p = new SelezionaOrgano(SelectedImagePath, RilievoInCorso);
            // The navigation is not awaited. SelezionaOrgano gets whatever SelectedImagePath holds
            // at this moment.
            Navigation.PushAsync(p);
        }

    }
}
