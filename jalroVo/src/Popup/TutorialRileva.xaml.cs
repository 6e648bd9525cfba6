/*
 * Tutorial popup that loads its "don't show again" checkbox from stored preferences when built and
 * writes it back when the page disappears, so closing by either button saves the choice.
 */
using _jalroVo.Custom;
using _jalroVo.Properties;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialRileva : PopupPage
    {

        public TutorialRileva()
        {
            InitializeComponent();
            LblTitolo.Text = Testo.rileva;
            LblDescrizione.Text = Testo.tutorial_rilievo;
            Check.Text = Testo.non_mostrare_piu;
            BtnConferma.Text = Testo.inizia;
            // Defaults to unchecked when no preference has been stored yet.
            Check.IsChecked = Preferences.Get(Pref.NASCONDI_TUTORIAL_RILEVA, false);

            BtnChiudi.OnTap(BtnChiudi_Tap);
            BtnConferma.Click += BtnConferma_Click;
        }

        /// <summary>
        /// Both buttons only close the popup; the checkbox is saved in OnDisappearing.
        /// </summary>
        async Task BtnConferma_Click(object arg1, EventArgs arg2)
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
            // Runs on close, so the checkbox value persists whichever button dismissed the popup.
            Preferences.Set(Pref.NASCONDI_TUTORIAL_RILEVA, Check.IsChecked);
        }
    }
}
