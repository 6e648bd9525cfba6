// Stands in for the phone's launcher and activity manager, and for the installed package: reads the app's
// AndroidManifest.xml (embedded in the app assembly, as in an APK), starts the MAIN/LAUNCHER activity,
// keeps the back stack, and holds the device state the phone's settings would give (DeviceState).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>What the phone is like and what it has seen; set by the device.</summary>
    public static class DeviceState
    {
        /// <summary>The network; the same flag Xamarin.Essentials' Connectivity reads.</summary>
        public static bool Online
        {
            get => Xamarin.Essentials.DeviceState.Online;
            set => Xamarin.Essentials.DeviceState.Online = value;
        }

        /// <summary>Screen density in dpi; DisplayMetrics.Density is always DensityDpi / 160.</summary>
        public static int DensityDpi { get; set; } = 420;

        public static int WidthPixels { get; set; } = 1080;

        public static int HeightPixels { get; set; } = 1920;

        /// <summary>The folder that stands for the phone's shared storage (sdcard): by default beside the app's data in $HOME, so a fresh HOME is a fresh phone.</summary>
        public static string StorageRoot
        {
            get => storageRoot ?? Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath(), "sdcard");
            set => storageRoot = value;
        }
        static string storageRoot;

        public static ConcurrentQueue<Intent> Broadcasts { get; } = new ConcurrentQueue<Intent>();

        /// <summary>Addresses the app asked the phone to open (Device.OpenUri).</summary>
        public static ConcurrentQueue<Uri> OpenedUris { get; } = new ConcurrentQueue<Uri>();
    }

    public sealed class ManifestActivity
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public bool NoHistory { get; set; }
        public List<string> Actions { get; } = new List<string>();
        public List<string> Categories { get; } = new List<string>();
    }

    /// <summary>The app's AndroidManifest.xml, with the activities its [Activity] attributes add (as the build merges them).</summary>
    public sealed class AndroidManifest
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        public string Package { get; private set; }
        public long VersionCode { get; private set; }
        public string VersionName { get; private set; }
        public List<string> Permissions { get; } = new List<string>();
        public List<ManifestActivity> Activities { get; } = new List<ManifestActivity>();

        public static AndroidManifest Read(Assembly app)
        {
            using var stream = app.GetManifestResourceStream("AndroidManifest.xml")
                ?? throw new InvalidOperationException(app.GetName().Name + " carries no AndroidManifest.xml resource.");
            var root = XDocument.Load(stream).Root;
            var manifest = new AndroidManifest
            {
                Package = (string)root.Attribute("package"),
                VersionCode = (long?)root.Attribute(A + "versionCode") ?? 0,
                VersionName = (string)root.Attribute(A + "versionName"),
            };
            manifest.Permissions.AddRange(root.Elements("uses-permission").Select(e => (string)e.Attribute(A + "name")));

            foreach (var element in root.Elements("application").Elements("activity"))
            {
                var activity = new ManifestActivity
                {
                    Name = (string)element.Attribute(A + "name"),
                    NoHistory = (bool?)element.Attribute(A + "noHistory") ?? false,
                };
                activity.Type = app.GetType(activity.Name);
                foreach (var filter in element.Elements("intent-filter"))
                {
                    activity.Actions.AddRange(filter.Elements("action").Select(e => (string)e.Attribute(A + "name")));
                    activity.Categories.AddRange(filter.Elements("category").Select(e => (string)e.Attribute(A + "name")));
                }
                manifest.Activities.Add(activity);
            }

            foreach (var type in app.GetTypes())
            {
                var attribute = type.GetCustomAttribute<ActivityAttribute>();
                if (attribute == null)
                    continue;
                var activity = manifest.Activities.FirstOrDefault(a => a.Name == type.FullName);
                if (activity == null)
                    manifest.Activities.Add(activity = new ManifestActivity { Name = type.FullName, Type = type });
                activity.NoHistory |= attribute.NoHistory;
                if (attribute.MainLauncher && !activity.Categories.Contains(Intent.CategoryLauncher))
                {
                    activity.Actions.Add(Intent.ActionMain);
                    activity.Categories.Add(Intent.CategoryLauncher);
                }
            }
            return manifest;
        }
    }

    /// <summary>The launcher and activity manager: everything here runs on the main looper.</summary>
    public static class Launcher
    {
        static readonly List<Activity> stack = new List<Activity>();
        static Application application;

        public static AndroidManifest Manifest { get; private set; }

        /// <summary>The activities from bottom to top.</summary>
        public static IReadOnlyList<Activity> BackStack { get { lock (stack) return stack.ToArray(); } }

        /// <summary>The activity on top, or null when the app has closed.</summary>
        public static Activity Resumed { get; private set; }

        /// <summary>
        /// Starts the app as a tap on its icon (or on a notification carrying extras) does: a fresh process,
        /// the manifest read from the app assembly, the MAIN/LAUNCHER activity started; then waits until idle.
        /// </summary>
        public static Activity Start(Assembly app, Bundle extras = null, TimeSpan? timeout = null)
        {
            var looper = Looper.MainLooper;
            looper.NewProcess();
            looper.Run(() =>
            {
                lock (stack) stack.Clear();
                Resumed = null;
                application = new Application();
                Manifest = AndroidManifest.Read(app);
                Xamarin.Essentials.DeviceState.AppVersion = Manifest.VersionName;
                var main = Manifest.Activities.FirstOrDefault(a =>
                        a.Actions.Contains(Intent.ActionMain) && a.Categories.Contains(Intent.CategoryLauncher))
                    ?? throw new InvalidOperationException("The manifest has no MAIN/LAUNCHER activity.");
                var intent = new Intent(Intent.ActionMain) { Component = main.Type };
                intent.AddCategory(Intent.CategoryLauncher);
                intent.PutExtras(extras);
                Post(() => Launch(intent, null));
            });
            looper.WaitIdle(timeout ?? TimeSpan.FromSeconds(30));
            return Resumed;
        }

        /// <summary>The back key, sent to the activity on top.</summary>
        public static void Back() => Post(() => Resumed?.OnBackPressed());

        internal static void Post(Action action) => Looper.MainLooper.Post(action);

        internal static void Launch(Intent intent, Activity caller)
        {
            var type = intent.Component ?? throw new InvalidOperationException("No activity for intent " + intent.Action);
            if (caller != null && caller.state == Activity.State.Resumed)
                caller.PerformPause();

            var activity = (Activity)Activator.CreateInstance(type);
            activity.application = application;
            activity.Intent = intent;
            lock (stack) stack.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            Resumed = activity;

            if (caller != null && caller.state == Activity.State.Paused)
            {
                caller.PerformStop();
                if (caller.IsFinishing || Manifest.Activities.Any(a => a.Type == caller.GetType() && a.NoHistory))
                    Destroy(caller);
            }
        }

        /// <summary>Takes the activity off the back stack; the one below comes back when it was on top.</summary>
        internal static void Destroy(Activity activity)
        {
            lock (stack)
            {
                if (!stack.Remove(activity))
                    return;
            }
            bool wasOnTop = activity == Resumed;
            if (activity.state == Activity.State.Resumed)
                activity.PerformPause();
            if (wasOnTop)
            {
                var below = BackStack.LastOrDefault();
                if (below != null)
                {
                    below.PerformRestart();
                    below.PerformStart();
                    below.PerformResume();
                }
                Resumed = below;
            }
            if (activity.state == Activity.State.Started || activity.state == Activity.State.Paused)
                activity.PerformStop();
            activity.PerformDestroy();
        }
    }
}
