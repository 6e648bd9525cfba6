/*
 * Shows a tutorial popup whose texts come from localized resources, with a checkbox for hiding it
 * in future. Either button pops the popup. When it disappears, the checkbox state is saved and
 * OnClosed subscribers are notified.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialIntornoame : Custom.PopupPage
    {
        /// <summary>
        /// Raised after the preference is saved; the returned Task is not awaited here.
        /// </summary>
        public event Func<object, EventArgs, Task> OnClosed;

        public TutorialIntornoame()
        {
            InitializeComponent();

            LblTitolo.Text = Properties.Testo.intorno_a_me;
            LblDescrizione.Text = Properties.Testo.tutorial_intornoame;
            Check.Text = Properties.Testo.non_mostrare_piu;
            BtnConferma.Text = Properties.Testo.inizia;
            // Restores the stored choice, falling back to unchecked when nothing was saved yet.
            Check.IsChecked = Xamarin.Essentials.Preferences.Get(Pref.NASCONDI_TUTORIAL_INTORNOAME, false);
            BtnChiudi.OnTap(BtnChiudi_Tap);
            BtnConferma.Click += BtnConferma_Click;
        }

        private async Task BtnConferma_Click(object arg1, EventArgs arg2)
        {
            await PopPopupAsync();
        }

        private async Task BtnChiudi_Tap()
        {
            await PopPopupAsync();
        }

        private async void ViewTop_Tap()
        {
            await PopPopupAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Saving on disappearance records the checkbox however the popup is closed, not only
            // through the buttons.
            Xamarin.Essentials.Preferences.Set(Pref.NASCONDI_TUTORIAL_INTORNOAME, Check.IsChecked);
            OnClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
