/*
 * Shows a notification's heading, date and body. On appearing, an unread notification is reported
 * as read to the server and its reading time is stored on the passed object.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Impostazioni
{
    /// <summary>
    /// Shows one notification in full and marks it read on the server.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioNotifica : ContentPage
    {
        readonly Notifica Notifica;

        public DettaglioNotifica(Notifica notifica)
        {
            InitializeComponent();
            Notifica = notifica;

            ToolbarMid.Text = Properties.Testo.notifiche_push;
            LblTestata.Text = notifica.Testata;
            // A null creation date leaves the label empty; month names follow the current culture.
            LblData.Text = notifica.DataCreazione?.ToString("d MMMM yyyy  HH:mm");
            LblCorpo.Text = notifica.Corpo;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Notifica.DataLettura != null)
                return;
            try
            {
                var letta = await WebApi.NotificaLetta(Notifica.IdNotifica, true);
                // Uses the server's reading time if one is returned, else the local time, and sets
                // it on the caller's own object.
                Notifica.DataLettura = letta.DataLettura ?? DateTime.Now;
            }
            catch (Exception e)
            {
                // On failure DataLettura stays null, so the next appearance tries again.
                CrossHud.Current.ShowError(e.Message, 2);
            }
        }
    }
}
