/*
 * Launcher activity that shows the splash theme and starts MainActivity from OnCreate; NoHistory
 * keeps it out of the back stack.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;

namespace _jalroVo.Droid
{
    [Activity(Theme = "@style/SplashTheme", MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Intent intent = new Intent(this, typeof(MainActivity));
            // Extras of the launching intent are copied so MainActivity receives them too.
            if (Intent?.Extras != null)
                intent.PutExtras(Intent);
            StartActivity(intent);
        }
    }
}
