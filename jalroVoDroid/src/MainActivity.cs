/*
 * The Android activity hosting the app in portrait; size, orientation and UI-mode changes do not
 * recreate it. OnCreate sets up the plugins and Forms, then loads App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace _jalroVo.Droid
{
    [Activity(Label = "jalroVo", Theme = "@style/MainTheme", ScreenOrientation = ScreenOrientation.Portrait,
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // CrossHud and Platform read Instance, possibly already while the App starts.
            Instance = this;
            base.OnCreate(savedInstanceState);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Forms.Init(this, savedInstanceState);
            // App is built only after every Init, since its constructor already creates pages.
            LoadApplication(new App());
        }

        /// <summary>
        /// Back goes to the popup stack first, and base.OnBackPressed runs when no popup takes it.
        /// </summary>
        public override void OnBackPressed() => Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
    }
}
