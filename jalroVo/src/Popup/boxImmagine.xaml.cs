/*
 * Shows a popup whose image is downloaded from Immagine.Url, with a download button that saves
 * Immagine.UrlOriginal to the gallery through the platform service. CrossHud reports the save's
 * progress, then its success or error message. Tapping ViewTop closes the popup.
 */
using _jalroVo.Dependency;
using _jalroVo.Properties;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxImmagine : _jalroVo.Custom.PopupPage
    {
        private Immagine Immagine;


        public event EventHandler<CheckedChangedEventArgs> OnCheckedChange;
        public BoxImmagine(Immagine immagine)
        {
            InitializeComponent();

            this.Immagine = immagine;


            BtnDownload.Text = Testo.download;

            ViewTop.OnTap(ViewTop_Tap);

            BtnDownload.Click += BtnDownload_Click;

            // The stream factory downloads all the bytes synchronously with WebClient and buffers
            // them in memory when the image source asks for the stream.
            Image.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(new System.Net.WebClient().DownloadData(this.Immagine.Url)));
        }

        private async Task BtnDownload_Click(object arg1, EventArgs arg2)
        {
            try
            {
                CrossHud.Current.Show(null);

                // Saves the full-size UrlOriginal, not the Url shown as the preview.
                await DependencyService.Get<IPlatform>().SalvaImmagineDaUrlInGalleria(this.Immagine.UrlOriginal);

                await Task.Delay(500);

                CrossHud.Current.ShowSuccess(null);
            }catch(Exception x)
            {
                // Any exception from the save replaces the spinner with its message.
                CrossHud.Current.ShowError(x.Message);
            }
        }

        private async Task ViewTop_Tap()
        {
            await PopPopupAsync();
        }

    }
}
