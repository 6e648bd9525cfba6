/*
 * Implements ICrossHud for the Forms DependencyService by forwarding each call to the shared
 * AndHUD instance, drawn over MainActivity.Instance.
 */
using Android.Content;
using AndroidHUD;
using System;
using _jalroVo.Dependency;

[assembly: Xamarin.Forms.Dependency(typeof(_jalroVo.Droid.Dependency.CrossHud))]

namespace _jalroVo.Droid.Dependency
{
	public class CrossHud : ICrossHud
	{
    	public void Show(string message = null)
        {
            // No timeout is passed here, unlike the other Show methods, so Dismiss is the call
            // that hides this one.
            AndHUD.Shared.Show(MainActivity.Instance, status: message, progress: -1);
        }

        public void ShowError(string message = null, int timeout = 2)
        {
            // The timeout is in whole seconds, so the default of 2 becomes a two-second TimeSpan.
            AndHUD.Shared.ShowError(MainActivity.Instance, status: message, timeout: TimeSpan.FromSeconds(timeout));
        }

        public void ShowSuccess(string message = null, int timeout = 2)
        {
            AndHUD.Shared.ShowSuccess(MainActivity.Instance, status: message, timeout: TimeSpan.FromSeconds(timeout));
        }

        public void ShowToast(string message = null, int timeout = 2)
        {
            AndHUD.Shared.ShowToast(MainActivity.Instance, status: message, timeout: TimeSpan.FromSeconds(timeout));
        }

        public void Dismiss()
        {
            AndHUD.Shared.Dismiss(MainActivity.Instance);
        }
    }
}
