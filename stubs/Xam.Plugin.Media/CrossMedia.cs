// Stands in for Xam.Plugin.Media's CrossMedia.Current: taking or picking a photo gives a new JPEG in the
// app's files folder, made from the phone's picture (DeviceState.PictureFile) scaled by the photo size
// (Small 25%, Medium 50%, Large 75%, Custom the given percent) and encoded at the given quality; with no
// picture the user has cancelled and the answer is null.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        /// <summary>
        /// Returns true at once and does no platform setup, so leaving this call out changes
        /// nothing here, unlike with the real plugin.
        /// </summary>
        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// No camera screen opens; the photo is made at once from DeviceState.PictureFile, where
        /// the real plugin waits for the user to shoot or cancel.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            return Task.FromResult(Save(options.PhotoSize, options.CustomPhotoSize, options.CompressionQuality));
        }

        /// <summary>
        /// No gallery opens either; the same picture and scaling as for the camera give the answer.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            options = options ?? new PickMediaOptions();
            return Task.FromResult(Save(options.PhotoSize, options.CustomPhotoSize, options.CompressionQuality));
        }

        static MediaFile Save(PhotoSize size, int customPercent, int quality)
        {
            var picture = DeviceState.PictureFile;
            if (string.IsNullOrEmpty(picture))
                return null;

            int percent;
            switch (size)
            {
                case PhotoSize.Small: percent = 25; break;
                case PhotoSize.Medium: percent = 50; break;
                case PhotoSize.Large: percent = 75; break;
                case PhotoSize.Custom: percent = Math.Max(1, Math.Min(100, customPercent)); break;
                default: percent = 100; break;
            }

            using (var original = SKBitmap.Decode(picture) ?? throw new InvalidDataException("The picture " + picture + " is not an image."))
            {
                var info = new SKImageInfo(Math.Max(1, original.Width * percent / 100), Math.Max(1, original.Height * percent / 100));
                using (var resized = percent < 100 ? original.Resize(info, SKFilterQuality.High) : original.Copy())
                using (var image = SKImage.FromBitmap(resized))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, Math.Max(0, Math.Min(100, quality))))
                {
                    var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "Pictures");
                    Directory.CreateDirectory(folder);
                    var path = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".jpg");
                    using (var file = File.Create(path))
                        data.SaveTo(file);
                    return new MediaFile(path);
                }
            }
        }
    }
}
