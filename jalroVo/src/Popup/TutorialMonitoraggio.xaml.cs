/*
 * Shows a tutorial popup whose texts come from localized resources, plus a "don't show again"
 * checkbox preset from a stored preference. Either button pops the popup; when it disappears, the
 * checkbox state is written back to that preference and OnClosed subscribers are notified on the
 * main thread.
 */
using _jalroVo.Custom;
using _jalroVo.Popup;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialMonitoraggio : PopupPage
    {

        /// <summary>
        /// Handlers return a Task, but the raise below does not await it.
        /// </summary>
        public event Func<object, EventArgs, Task> OnClosed;


        public TutorialMonitoraggio()
        {
            
            InitializeComponent();

            LblTitolo.Text = Properties.Testo.il_mio_monitoraggio;
            LblDescrizione.Text = Properties.Testo.tutorial_monitoraggio;
            Check.Text = Properties.Testo.non_mostrare_piu;
            BtnConferma.Text = Properties.Testo.inizia;
            // Defaults to unchecked when nothing has been stored yet.
            Check.IsChecked = Preferences.Get(Pref.NASCONDI_TUTORIAL_MONITORAGGIO, false);

            BtnChiudi.OnTap(BtnChiudi_Tap);

            BtnConferma.Click += BtnConferma_Click;

        }

        private async Task BtnConferma_Click(object arg1, EventArgs arg2)
        {

            await PopPopupAsync();
        }

        async Task BtnChiudi_Tap()
        {
            await PopPopupAsync();
        }

         async void ViewTop_Tap()
        {
            await PopPopupAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Saving on disappearance stores the choice whichever button closed the popup.
            Preferences.Set(Pref.NASCONDI_TUTORIAL_MONITORAGGIO, Check.IsChecked);

            if (OnClosed != null)
            {
                // The handler runs later on the UI thread, after OnDisappearing has returned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnClosed?.Invoke(this, EventArgs.Empty);
                });

            }
        }

     

    }
}
