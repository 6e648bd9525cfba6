/*
 * Walks the AI photo flow from Home through the camera, the organ choice and the result pages. It
 * uses pictures the test generates until the server gives the kind of answer it needs. Each test
 * gets its own temporary folder for those pictures. The tutorial preference is reset on
 * construction and on disposal, so each test starts with the tutorial popup enabled. Dispose also
 * brings the phone back online and discards any survey left in progress.
 */
using System;
using System.IO;
using System.Linq;
using _jalroVo;
using _jalroVo.Pagina.IA;
using _jalroVo.Properties;
using JalroVoDevice;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace jalroVo.Tests
{
    // AI photo recognition from Home's camera button, against the server stand-in.
    [Collection("app")]
    public class PhotoJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so every test gets a folder with a fresh
        /// Guid, and Dispose deletes it together with its contents.
        /// </summary>
        readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "jalroVo-photos-" + Guid.NewGuid().ToString("N"))).FullName;

        public PhotoJobsTests() => Preferences.Set("nascondi_tutorial_foto_IA", false);

        public void Dispose()
        {
            Phone.Online(true);
            SurveyDataPageTests.Discard();
            Preferences.Set("nascondi_tutorial_foto_IA", false);
            Directory.Delete(Dir, true);
        }

        // A generated picture whose photo, as the camera makes it, the server answers for organ `organo` with a result or with none.
        (string, EsitoFotoIA) Picture(int organo, bool positive)
        {
            // The seed shifts every pixel's colour, so each pass uploads a different image; the
            // byte casts wrap the channel values modulo 256. The loop has no limit of its own and
            // keeps trying seeds until the answer matches.
            for (int seed = 0; ; seed++)
            {
                var file = Path.Combine(Dir, $"{organo}-{seed}.png");
                using (var bitmap = new SKBitmap(64, 48))
                {
                    for (int x = 0; x < 64; x++)
                        for (int y = 0; y < 48; y++)
                            bitmap.SetPixel(x, y, new SKColor((byte)(x * 7 + seed * 31), (byte)(x * y + seed), (byte)(y * 13 + seed * 17)));
                    File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
                }
                Phone.Photo(file);
                // The file is captured through the media plugin with fixed size and quality
                // options, so the upload is the processed photo rather than the raw PNG.
                var shot = CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { PhotoSize = PhotoSize.Medium, CustomPhotoSize = 80, CompressionQuality = 92 }).Result;
                var esito = WebApi.UploadFotoIA(shot.Path, new Organo { Id = organo }).GetAwaiter().GetResult();
                File.Delete(shot.Path);
                // An answer counts as positive when it names a survey type. The capture is deleted
                // either way, and only the path of the generated PNG is returned.
                if ((esito.IdTipoRilievo != null) == positive)
                    return (file, esito);
            }
        }

        /// <summary>
        /// Both helpers cast directly, so a name that points at a different kind of view throws
        /// instead of returning null.
        /// </summary>
        static string Text(string name) => ((Label)Phone.Get(name)).Text;

        static string Photo(string name) => ((FileImageSource)((Image)Phone.Get(name)).Source).File;

        [Fact]
        public void PositiveResultStartsASurveyOfItsTypeWithThePhotoOrAddsItToTheSurveyInProgress()
        {
            App.Luogo = new Luogo();
            AppHost.StartSignedIn();
            var (leaf, esito) = Picture(1, true);

            // ⚠ The tutorial closes, the camera opens by itself and is cancelled: the page stays.
            Phone.Photo(null);
            Phone.Tap("BtnFoto");
            Assert.IsType<_jalroVo.Popup.TutorialFotoIA>(PopupNavigation.Instance.PopupStack.Single());
            Phone.Tap("BtnConferma");
            Assert.IsType<CatturaFoto>(HeadlessPlatform.TopPage);

            Phone.Photo(leaf);
            Phone.Tap("BtnGalleria");
            // BtnFoglia sends the photo for organ 1, the organ Picture searched with, so the
            // positive answer found there is expected again.
            Phone.Tap("BtnFoglia");
            Assert.IsType<EsitoPositivo>(HeadlessPlatform.TopPage);
            Assert.Equal($"{esito.Valore:0}% {esito.Risultato} {Testo.rileva}", $"{Text("LblValore")} {Text("LblRisultato")} {((_jalroVo.Custom.ColoredButton)Phone.Get("BtnRileva")).Text}");
            var photo = Photo("ImgFoto");
            Phone.Tap("BtnChiudi");
            // Closing asks for confirmation, and answering annulla keeps the result page open.
            Phone.Answer(Testo.annulla);
            Assert.IsType<EsitoPositivo>(HeadlessPlatform.TopPage);

            // RILEVA: a survey of the recognised type on the leaf, with the photo, through the place pickers to Dati.
            Phone.Tap("BtnRileva");
            // Choosing the first row on four lists in a row walks the place pickers down to Dati.
            for (int i = 0; i < 4; i++)
                Phone.Row("Lista", 0);
            Assert.IsType<_jalroVo.Pagina.Rilievo.Dati>(HeadlessPlatform.TopPage);
            var r = App.RilievoInCorso;
            // The survey takes its type from the result and organ 1 from the leaf button, and its
            // only document is the photo the result page showed.
            Assert.Equal($"{esito.IdTipoRilievo} 1 {photo}", $"{r.IdTipoRilievo} {r.IdOrgano} {r.Documenti.Single().Filename}");
            Assert.NotNull(r.IdVigneto);

            // The camera on Dati: the result's AGGIUNGI AL RILIEVO adds the photo and returns to Dati.
            Phone.Tap("BtnFoto");
            Phone.Check("Check");
            Phone.Tap("BtnConferma");
            Phone.Tap("BtnFoglia");
            Assert.Equal(Testo.aggiungi_a_rilievo, ((_jalroVo.Custom.ColoredButton)Phone.Get("BtnRileva")).Text);
            photo = Photo("ImgFoto");
            Phone.Tap("BtnRileva");
            Assert.IsType<_jalroVo.Pagina.Rilievo.Dati>(HeadlessPlatform.TopPage);
            // The same survey object stays in progress and gains a second document.
            Assert.Same(r, App.RilievoInCorso);
            Assert.Equal(photo, r.Documenti.Last().Filename);
            Assert.Equal(2, r.Documenti.Count);
        }

        [Fact]
        public void NegativeResultOffersAnotherPhotoOrClosesToHome()
        {
            AppHost.StartSignedIn();
            // A picture for organ 2 that the server answers with no result.
            var (bunch, _) = Picture(2, false);
            Phone.Photo(bunch);
            Phone.Tap("BtnFoto");
            Phone.Check("Check");
            Phone.Tap("BtnConferma");
            var first = Photo("ImgImmagine");

            // No answer from the server: the HUD error, and the organ page stays.
            Phone.Online(false);
            Phone.Tap("BtnGrappolo");
            Assert.Equal(Testo.errore_invio_dati, AndroidHUD.AndHUD.Shared.Status);
            Assert.IsType<SelezionaOrgano>(HeadlessPlatform.TopPage);
            Phone.Online(true);

            Phone.Tap("BtnGrappolo");
            Assert.IsType<EsitoNegativo>(HeadlessPlatform.TopPage);
            Assert.Equal(Testo.errore_IA_nessun_risultato, Text("LblMotivo"));

            // FAI ALTRA FOTO: the camera opens at once (the tutorial was ticked away) for a new photo.
            Phone.Tap("BtnNuovaFoto");
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.IsType<SelezionaOrgano>(HeadlessPlatform.TopPage);
            // The page now shows a new capture, whose path differs from the first one.
            Assert.NotEqual(first, Photo("ImgImmagine"));
            Phone.Tap("BtnGrappolo");
            Phone.Tap("BtnChiudi");
            Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);
        }
    }
}
