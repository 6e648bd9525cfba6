/*
 * Launches the Android head from a database with no stored user and checks what it shows and
 * registers: the login page, the IPlatform and IGeolocation services, the custom button renderer
 * and the HUD. Each test calls Avvia first. The shared collection stops these tests from running
 * at the same time as the others that use the same app state.
 */
using System;
using System.Threading;
using _jalroVo;
using _jalroVo.Dependency;
using _jalroVo.Droid;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace jalroVo.Tests
{
    // The Android head as Android starts it: SplashActivity, MainActivity, the App, and the
    // services and renderers the head registers.
    [Collection("app")]
    public class HeadTests
    {
        /// <summary>
        /// Upper bound for each RunAndWaitIdle wait.
        /// </summary>
        static readonly TimeSpan Attesa = TimeSpan.FromSeconds(30);

        static void Avvia()
        {
            // The database check runs before DeleteAll touches the User table, and emptying that
            // table means nobody is signed in at launch.
            Common.CheckDatabase();
            using (var conn = App.DBConnect())
                conn.DeleteAll<User>();
            Launcher.Start(typeof(MainActivity).Assembly);
        }

        [Fact]
        public void LaunchShowsTheLoginPageWhenNobodyIsSignedIn()
        {
            Avvia();

            Assert.IsType<MainActivity>(Launcher.Resumed);
            Assert.DoesNotContain(Launcher.BackStack, x => x is SplashActivity);
            // With no stored user the top page is Login, and a width above zero shows that it has
            // been laid out, not only created.
            var pagina = Assert.IsType<_jalroVo.Pagina.Login>(HeadlessPlatform.TopPage);
            Assert.True(pagina.Width > 0);
        }

        [Fact]
        public void PlatformServicesAnswerFromTheDevice()
        {
            Avvia();
            var platform = DependencyService.Get<IPlatform>();

            Assert.Equal("1.0", platform.GetVersion());

            var dpi = Android.App.DeviceState.DensityDpi;
            // The density is restored in finally, so a failed assertion does not leave the changed
            // value for later tests.
            try
            {
                Android.App.DeviceState.DensityDpi = 213;
                Assert.Equal("hdpi", platform.GetDensity());
                Android.App.DeviceState.DensityDpi = 440; // not a bucket: 2.75 falls in xxhdpi
                Assert.Equal("xxhdpi", platform.GetDensity());
            }
            finally
            {
                Android.App.DeviceState.DensityDpi = dpi;
            }

            Android.App.DeviceState.Online = false;
            Assert.False(platform.IsOnline());
            Android.App.DeviceState.Online = true;
            Assert.True(platform.IsOnline());

            // Vincenty's test line from Flinders Peak to Buninyong.
            var metri = DependencyService.Get<IGeolocation>().Distance(-37.95103342, 144.42486789, -37.65282114, 143.92649554);
            // The last argument is a precision of one decimal place: both values are rounded to it
            // before they are compared.
            Assert.Equal(54972.27, metri, 1);
        }

        [Fact]
        public void ButtonRendererFollowsTheTextAlignment()
        {
            Avvia();
            var pulsante = new _jalroVo.Custom.Button { Text = "OK", HorizontalTextAlignment = TextAlignment.End };
            // Pushing the button onto a modal page makes the platform create its renderer, and the
            // call waits up to Attesa for the UI to settle.
            HeadlessPlatform.RunAndWaitIdle(() => HeadlessPlatform.Application.MainPage.Navigation.PushModalAsync(new ContentPage { Content = pulsante }), Attesa);

            var renderer = Assert.IsType<_jalroVo.Droid.Custom.ButtonRenderer>(Xamarin.Forms.Platform.Android.Platform.GetRenderer(pulsante));
            Assert.Equal(Android.Views.GravityFlags.Right | Android.Views.GravityFlags.CenterVertical, renderer.Control.Gravity);

            // Changing the alignment on a live button must update the gravity of the same
            // renderer, not only set it at creation.
            HeadlessPlatform.RunAndWaitIdle(() => pulsante.HorizontalTextAlignment = TextAlignment.Start, Attesa);
            Assert.Equal(Android.Views.GravityFlags.Left | Android.Views.GravityFlags.CenterVertical, renderer.Control.Gravity);
        }

        [Fact]
        public void HudErrorHidesAfterItsTimeout()
        {
            Avvia();
            HeadlessPlatform.RunAndWaitIdle(() => CrossHud.Current.ShowError("errore", 1), Attesa);
            Assert.True(AndroidHUD.AndHUD.Shared.IsVisible);
            Assert.Equal("errore", AndroidHUD.AndHUD.Shared.Status);

            // Half a second in, the error must still be showing. The loop then polls every 50 ms
            // for up to 10 seconds, instead of sleeping a fixed time, so a slow run still passes.
            Thread.Sleep(500);
            Assert.True(AndroidHUD.AndHUD.Shared.IsVisible);
            var fine = DateTime.Now.AddSeconds(10);
            while (AndroidHUD.AndHUD.Shared.IsVisible && DateTime.Now < fine)
                Thread.Sleep(50);
            Assert.False(AndroidHUD.AndHUD.Shared.IsVisible);
        }
    }
}
