/*
 * Shows a popup with a title and message, relays changes of an optional checkbox to subscribers,
 * and closes when its top view is tapped.
 */
using _jalroVo.Custom;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Message : PopupPage
    {
        public event EventHandler<CheckedChangedEventArgs> OnCheckedChange;

        public Message(string title, string message, string checkMessage = null)
        {
            InitializeComponent();

            this.LblTitle.Text = title;
            this.LblMessage.Text = message;

            // An empty title hides its label, leaving only the message visible.
            if (title.IsEmpty())
            {
                this.LblTitle.IsVisible = false;
            }

            this.ViewTop.OnTap(this.ViewTop_Tap);

            // A null checkMessage keeps the checkbox row hidden and unhooked, but an empty string
            // still shows it.
            if (checkMessage != null)
            {
                Check.Text = checkMessage;
                this.ViewCheck.IsVisible = true;
                Check.CheckedChanged += Check_CheckedChanged;
            }
        }

        private void Check_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Passes the checkbox along as sender; nothing happens if no one has subscribed.
            OnCheckedChange?.Invoke(sender, e);
        }

        private async Task ViewTop_Tap()
        {
            await this.PopPopupAsync();
        }
    }
}
