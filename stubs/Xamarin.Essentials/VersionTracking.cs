// Stands in for Xamarin.Essentials.VersionTracking: the current version is the app's versionName,
// which the Android stand-in reads from the manifest and puts in DeviceState.AppVersion.
namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentVersion => DeviceState.AppVersion;
    }
}
