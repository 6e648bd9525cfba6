// Stands in for Android.OS (Bundle, Environment), Android.Runtime (ResourceIdManager), Android.Net
// (ConnectivityManager, NetworkInfo, Uri) and Java.Lang / Java.IO (Object, File): the members the Android
// head calls, answered from DeviceState.
using System.Collections.Generic;
using Android.App;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        public override string ToString() => AbsolutePath;
    }
}

namespace Android.OS
{
    /// <summary>String extras by key, as a launching intent carries them.</summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public Bundle() { }

        public Bundle(Bundle bundle)
        {
            if (bundle != null)
                PutAll(bundle);
        }

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;

        public bool IsEmpty => values.Count == 0;

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle.values)
                values[pair.Key] = pair.Value;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>A folder under the device's shared storage (DeviceState.StorageRoot).</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(System.IO.Path.Combine(DeviceState.StorageRoot, type));
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>On a phone this rewrites library resource ids; the designer's ids are final here, so nothing to do.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>Null when the device is offline, as on Android.</summary>
        public NetworkInfo ActiveNetworkInfo => DeviceState.Online ? new NetworkInfo(true) : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(bool connected) { IsConnected = connected; }

        public bool IsConnected { get; }
    }

    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public override string ToString() => text;
    }
}
