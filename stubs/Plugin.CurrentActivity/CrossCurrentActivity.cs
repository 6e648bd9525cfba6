// Stands in for Plugin.CurrentActivity: follows the activity in front through the Application's activity
// lifecycle callbacks, once Init has been called from an activity.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    /// <summary>
    /// The plugin's ICurrentActivity also offers an ActivityStateChanged event and AppContext. This
    /// stub has only Activity and Init.
    /// </summary>
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    class CurrentActivityImplementation : ICurrentActivity, Application.IActivityLifecycleCallbacks
    {
        Application registeredWith;

        public Activity Activity { get; set; }

        public void Init(Activity activity, Bundle bundle)
        {
            if (registeredWith != activity.Application)
            {
                registeredWith = activity.Application;
                registeredWith.RegisterActivityLifecycleCallbacks(this);
            }
            Activity = activity;
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;

        public void OnActivityStarted(Activity activity) => Activity = activity;

        public void OnActivityResumed(Activity activity) => Activity = activity;

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
            if (Activity == activity)
                Activity = null;
        }
    }
}
