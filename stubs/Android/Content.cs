// Stands in for Android.Content (Context, ContextWrapper, Intent), Android.Content.PM (PackageManager over
// the app's AndroidManifest.xml, the activity attribute enums) and Android.Content.Res (Resources).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";

        public PackageManager PackageManager => new PackageManager();

        public string PackageName => Launcher.Manifest?.Package;

        public Resources Resources => new Resources();

        /// <summary>
        /// Only the connectivity name gives a service here and any other name gives null, where
        /// Android also returns services for names such as "alarm" or "window".
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == ConnectivityService ? new Net.ConnectivityManager() : null;

        /// <summary>Queued on the main looper, as on Android: the caller's method returns first.</summary>
        public void StartActivity(Intent intent) => Launcher.Post(() => Launcher.Launch(intent, this as Activity));

        /// <summary>Kept in DeviceState.Broadcasts; no receiver runs here.</summary>
        public void SendBroadcast(Intent intent) => DeviceState.Broadcasts.Enqueue(intent);
    }

    public class ContextWrapper : Context
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";

        Bundle extras;

        public Intent() { }

        public Intent(string action) { Action = action; }

        /// <summary>
        /// The context is ignored and the component is kept as the CLR type, where Android builds a
        /// ComponentName from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }

        /// <summary>The activity class this intent names, if explicit.</summary>
        public Type Component { get; set; }

        public List<string> Categories { get; } = new List<string>();

        public Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        /// <summary>A copy of the extras, or null when there are none (as on Android).</summary>
        public Bundle Extras => extras == null || extras.IsEmpty ? null : new Bundle(extras);

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtras(Bundle bundle)
        {
            if (bundle != null)
                (extras ??= new Bundle()).PutAll(bundle);
            return this;
        }

        public Intent PutExtras(Intent source) => PutExtras(source.extras);
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        UiMode = 0x200,
        ScreenSize = 0x400,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        /// <summary>Package name and version as written in the app's AndroidManifest.xml.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Launcher.Manifest;
            if (manifest == null || packageName != manifest.Package)
                throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = manifest.Package,
                VersionName = manifest.VersionName,
                LongVersionCode = manifest.VersionCode,
            };
        }

        /// <summary>The app's activities whose intent filter takes the intent's action and all its categories.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var manifest = Launcher.Manifest;
            if (manifest == null)
                return new List<ResolveInfo>();
            return manifest.Activities
                .Where(a => a.Actions.Contains(intent.Action) && intent.Categories.All(a.Categories.Contains))
                .Select(a => new ResolveInfo
                {
                    ActivityInfo = new ActivityInfo
                    {
                        Name = a.Name,
                        ApplicationInfo = new ApplicationInfo { PackageName = manifest.Package },
                    },
                })
                .ToList();
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public long LongVersionCode { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics => new DisplayMetrics();
    }
}
