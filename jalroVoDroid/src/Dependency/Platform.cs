/*
 * Android side of IPlatform, resolved through the Forms DependencyService. Most methods read
 * device state from MainActivity.Instance: the screen density bucket name, the app's version name
 * and whether an active network is connected. SalvaImmagineDaUrlInGalleria asks for storage write
 * permission, downloads a URL into the public Downloads folder and then broadcasts a media scan so
 * the file becomes visible to other apps. GetLauncherClassName is static and works from whatever
 * Context is passed in.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using _jalroVo.Dependency;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(_jalroVo.Droid.Dependency.Platform))]

namespace _jalroVo.Droid.Dependency
{
	public class Platform : IPlatform
	{
        public string GetDensity()
        {
            // Exact dpi values known to the platform map straight to a bucket name; any other
            // value leaves the switch and uses the ratio checks below.
            switch (MainActivity.Instance.Resources.DisplayMetrics.DensityDpi)
            {
                case Android.Util.DisplayMetricsDensity.Low: // 120
                    return "ldpi";

                case Android.Util.DisplayMetricsDensity.Medium: // 160
                    return "mdpi";

                case Android.Util.DisplayMetricsDensity.Tv: // 213
                case Android.Util.DisplayMetricsDensity.High: // 240
                    return "hdpi";

                case Android.Util.DisplayMetricsDensity.D260: // 260
                case Android.Util.DisplayMetricsDensity.D280: // 280
                case Android.Util.DisplayMetricsDensity.D300: // 300
                case Android.Util.DisplayMetricsDensity.Xhigh: // 320
                    return "xhdpi";

                case Android.Util.DisplayMetricsDensity.D340: // 340
                case Android.Util.DisplayMetricsDensity.D360: // 360
                case Android.Util.DisplayMetricsDensity.D400: // 400
                case Android.Util.DisplayMetricsDensity.D420: // 420
                case Android.Util.DisplayMetricsDensity.Xxhigh: // 480
                    return "xxhdpi";

                case Android.Util.DisplayMetricsDensity.D560: // 560
                case Android.Util.DisplayMetricsDensity.Xxxhigh: // 640
                    return "xxxhdpi";
            }

            // Density is the dpi divided by 160. Example: an unlisted 440 dpi gives 2.75, which
            // fails the checks up to 2 and returns xxhdpi at the 3 test; anything above 3 gives
            // xxxhdpi.
            var densityRatio = MainActivity.Instance.Resources.DisplayMetrics.Density;

            if (densityRatio <= 0.7) //ldpi   0.75
                return "ldpi";

            if (densityRatio <= 1) //mdpi
                return "mdpi";

            if (densityRatio <= 1.5) // hdpi
                return "hdpi";

            if (densityRatio <= 2) // xhdpi
                return "xhdpi";

            if (densityRatio <= 3) // xxhdpi
                return "xxhdpi";

            return "xxxhdpi";
        }

        public void RegisterNotification()
        {
        }

        public string GetVersion()
        {
            return (MainActivity.Instance.PackageManager.GetPackageInfo(MainActivity.Instance.PackageName, 0).VersionName);
        }

        public double GetStatusBarHeight()
        {
            return 0;
        }

        public bool IsOnline()
        {
            // ActiveNetworkInfo is null when there is no default network, which counts as offline.
            var connectivityManager = (ConnectivityManager)MainActivity.Instance.GetSystemService(Android.Content.Context.ConnectivityService);
            var activeConnection = connectivityManager.ActiveNetworkInfo;
            return (activeConnection != null) && activeConnection.IsConnected;
        }

        public static string GetLauncherClassName(Android.Content.Context context)
        {
            var pm = context.PackageManager;

            var intent = new Android.Content.Intent(Android.Content.Intent.ActionMain);
            intent.AddCategory(Android.Content.Intent.CategoryLauncher);

            // Lists every activity that answers the MAIN action with the LAUNCHER category; the
            // first one whose package name matches this app's, ignoring case, has its class name
            // returned, or null if none match.
            var resolveInfoActivities = pm.QueryIntentActivities(intent, 0);

            foreach (var launcher in resolveInfoActivities)
            {
                var packageName = launcher.ActivityInfo.ApplicationInfo.PackageName;

                if (packageName.ToLower() == context.PackageName.ToLower())
                    return launcher.ActivityInfo.Name;
            }

            return null;
        }

        public async Task SalvaImmagineDaUrlInGalleria(string url)
        {
            // Only a Granted status continues; Unknown ends silently and any other status throws
            // below.
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.StorageWrite>();


            if (status == PermissionStatus.Granted)
            {
                string localPath = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath);
                System.IO.Directory.CreateDirectory(localPath);

                System.Uri uri = new System.Uri(url);
                // The file keeps the URL's last path segment as its name, so a URL ending in
                // /images/photo.jpg is saved as photo.jpg in Downloads.
                string filePath = System.IO.Path.Combine(localPath, uri.Segments.Last());

                WebClient client = new WebClient();
                await client.DownloadFileTaskAsync(url, filePath);


                // The scan broadcast asks the media scanner to index the new file so galleries can
                // list it; it is sent through the current activity from CrossCurrentActivity.
                Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                Java.IO.File f = new Java.IO.File(filePath);
                var contentUri = Android.Net.Uri.FromFile(f);
                mediaScanIntent.SetData(contentUri);
                CrossCurrentActivity.Current.Activity.SendBroadcast(mediaScanIntent);
            }
            else if (status != PermissionStatus.Unknown)
            {
                throw new Exception("Unable to write on external storage. Please add permission from android settings.");
            }
        }
	}
}
