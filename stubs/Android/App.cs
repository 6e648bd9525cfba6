// Stands in for Android.App (ActivityAttribute, Activity, Application with its lifecycle callbacks) and
// AndroidX.AppCompat.App.AppCompatActivity: the activity lifecycle, run on the main looper by the Launcher.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class SuperNotCalledException : Exception
    {
        public SuperNotCalledException(string message) : base(message) { }
    }

    public class Activity : ContextWrapper
    {
        internal enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        bool superCalled;
        internal State state;
        internal Application application;

        /// <summary>The intent that started this activity.</summary>
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed => state == State.Destroyed;

        public Application Application => application;

        protected virtual void OnCreate(Bundle savedInstanceState) => superCalled = true;
        protected virtual void OnStart() => superCalled = true;
        protected virtual void OnRestart() => superCalled = true;
        protected virtual void OnResume() => superCalled = true;
        protected virtual void OnPause() => superCalled = true;
        protected virtual void OnStop() => superCalled = true;
        protected virtual void OnDestroy() => superCalled = true;

        /// <summary>The back key: finishes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Launcher.Post(() => Launcher.Destroy(this));
        }

        void Perform(string name, Action call, State next, Action<Application.IActivityLifecycleCallbacks> notify)
        {
            superCalled = false;
            call();
            if (!superCalled)
                throw new SuperNotCalledException("Activity " + GetType().FullName + " did not call through to super." + name + "()");
            state = next;
            application?.Notify(notify);
        }

        internal void PerformCreate(Bundle bundle) => Perform("onCreate", () => OnCreate(bundle), State.Created, c => c.OnActivityCreated(this, bundle));
        internal void PerformStart() => Perform("onStart", OnStart, State.Started, c => c.OnActivityStarted(this));
        internal void PerformRestart() => Perform("onRestart", OnRestart, State.Stopped, c => { });
        internal void PerformResume() => Perform("onResume", OnResume, State.Resumed, c => c.OnActivityResumed(this));
        internal void PerformPause() => Perform("onPause", OnPause, State.Paused, c => c.OnActivityPaused(this));
        internal void PerformStop() => Perform("onStop", OnStop, State.Stopped, c => c.OnActivityStopped(this));
        internal void PerformDestroy() => Perform("onDestroy", OnDestroy, State.Destroyed, c => c.OnActivityDestroyed(this));
    }

    /// <summary>The app process's Application object; one per launch.</summary>
    public class Application : ContextWrapper
    {
        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }

        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);

        internal void Notify(Action<IActivityLifecycleCallbacks> notify)
        {
            foreach (var callback in callbacks.ToArray())
                notify(callback);
        }
    }
}

namespace AndroidX.AppCompat.App
{
    /// <summary>
    /// Adds nothing to Activity in this stub, unlike AndroidX, whose AppCompatActivity also brings
    /// the AppCompat delegate and the support action bar.
    /// </summary>
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
