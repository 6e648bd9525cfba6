// The phone's state behind this Xamarin.Essentials stand-in: set by the device (network, GPS fix,
// permission answer, the app version from the Android manifest) and the requests the app made to
// other apps (browser, maps, mail, SMS, vibration), readable by the device.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class DeviceState
    {
        public static bool Online { get; set; } = true;

        // The current GPS fix; null while the phone has none.
        public static Location Location { get; set; }

        // Whether the user grants the permissions the app asks for.
        public static bool PermissionsGranted { get; set; } = true;

        // Whether a mail app is installed; without one, composing a mail fails.
        public static bool MailApp { get; set; } = true;

        // The manifest's versionName, set by the Android stand-in.
        public static string AppVersion { get; set; } = "1.0";

        // What the app asked other apps to do, oldest first, e.g. "launcher https://…".
        public static List<string> Asked { get; } = new List<string>();

        internal static void Ask(string what)
        {
            lock (Asked)
                Asked.Add(what);
        }
    }
}
