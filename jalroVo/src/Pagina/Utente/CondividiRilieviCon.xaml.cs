/*
 * Lets the user pick an organisation and enter an email address, then sends a request to share
 * that organisation's surveys with that user. The constructor sets the labels, wires the handlers,
 * fills the picker from the local database and preselects the current place's organisation. On
 * confirm, the input is validated first, then the user is asked to confirm, and only then is the
 * request posted while a progress indicator shows.
 */
using _jalroVo.Custom;
using _jalroVo.Lista;
using _jalroVo.Properties;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Utente
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CondividiRilieviCon : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Holds row wrappers, so the picker's SelectedItem is a row whose Model is the Ente.
        /// </summary>
        private Lista.Righe<Ente> ListaEnti = new Righe<Ente>();
        bool FirstSize = true;
        public CondividiRilieviCon()
        {
            InitializeComponent();

            //Label sulla maschera
            ToolbarMid.Text = Testo.condividi_con_altro_utente;
            TxtEmail.Title = Testo.email_utente_a_cui_condividere;
            DdlEnte.Title = Testo.ente_che_vuoi_condividere;
            BtnConferma.Text = Testo.invia_a_support;

            ToolbarMid.Click += ToolbarMid_Clicked;
            BtnConferma.Click += BtnConferma_Click;

            using (SQLiteConnection conn = App.DBConnect()) //open connection to database
            {
                // Sorted by RagioneSociale so the picker lists organisations alphabetically.
                List<Ente> ls = conn.Table<Ente>().OrderBy(x => x.RagioneSociale).ToList();

                ListaEnti.Reload(ls);
                DdlEnte.ItemsSource = ListaEnti;
            }

            // Matches rows by Id. If none matches, FirstOrDefault yields null and nothing is
            // preselected.
            if (App.Luogo.Ente != null)
                DdlEnte.SelectedItem = ListaEnti.FirstOrDefault(x => x.Model.Id == App.Luogo.Ente.Id);
        }
        private Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
        {
            return Navigation.PopAsync();
        }
        private async Task BtnConferma_Click(object sender, EventArgs e)
        {
            try
            {
                ValidaDati();
            }
            catch (Exception ex)
            {
                // A validation failure is shown as a message and stops the send.
                await Utils.ShowMessage(Navigation, ex.Message);

                return;
            }

            try
            {
                Ente ente = (DdlEnte.SelectedItem as Riga<Ente>)?.Model;
                // Cancelling returns before the progress indicator appears, so nothing is sent.
                if (await DisplayAlert(Testo.conferma, Testo.sei_sicuro, Testo.SI, Testo.annulla) == false) return;

                RichiestaCondivisioneRilievi Model = new RichiestaCondivisioneRilievi();
                Model.Email = TxtEmail.Text;
                Model.IdEnte = ente.Id;
                Model.RagioneSociale = ente.RagioneSociale;


                CrossHud.Current.Show(null);

                //Invio
                if (await WebApi.PostCondividiRilieviCon(Model) == false) throw new Exception(Testo.Errore_ErroreComunicazioneServer);

                //Messaggio di invio effettuato
                CrossHud.Current.ShowSuccess(Testo.email_inviata, 3);
            }
            catch (Exception ex)
            {
                // The exception text is shown for 2 seconds.
                CrossHud.Current.ShowError(ex.Message, 2);
            }
        }
        private void ValidaDati()
        {
            TxtEmail.Validate();
            DdlEnte.Validate();

            // A blank or malformed email throws. BtnConferma_Click catches this and shows it as a
            // message.
            if (TxtEmail.Text.IsEmpty() || TxtEmail.Text.IsEmailValid() == false) throw new Exception(Testo.errore_email_non_valida);

        }
    }
}
