/*
 * Shows a popup whose labels and button texts come from localized resources, with a checkbox
 * backed by a stored preference. Both the close control and the confirm button just pop the popup.
 * When it disappears, the checkbox state is saved and OnClosed is raised.
 */
using _jalroVo.Custom;
using _jalroVo.Properties;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace _jalroVo.Popup
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialFotoIA : PopupPage
    {
        /// <summary>
        /// Raised from OnDisappearing after the checkbox state is stored, so handlers can read the
        /// updated preference.
        /// </summary>
        public event Func<object, EventArgs, Task> OnClosed;        
        public TutorialFotoIA()
        {
            InitializeComponent();
            LblTitolo.Text = Testo.riconosci;
            LblDescrizione.Text = Testo.tutorial_foto_ia;
            Check.Text = Testo.non_mostrare_piu;
            BtnConferma.Text = Testo.inizia;
            // The checkbox starts from the stored value, or unchecked when nothing has been saved
            // yet.
            Check.IsChecked = Preferences.Get(Pref.NASCONDI_TUTORIAL_FOTO_IA, false);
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
            // Saving here keeps the choice no matter which control closed the popup.
            Preferences.Set(Pref.NASCONDI_TUTORIAL_FOTO_IA, Check.IsChecked);
            OnClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
