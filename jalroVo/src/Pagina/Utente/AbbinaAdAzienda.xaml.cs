/*
 * Sends a request to link the user to a company. The constructor fills the labels from localized
 * text and wires the buttons. On confirm, the input is validated, the user is asked to confirm,
 * and the request is posted through WebApi while a HUD shows progress. Every failure on that path
 * is raised as an exception and shown as a HUD error.
 */
using _jalroVo.Properties;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Utente {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbbinaAdAzienda : ContentPage {
        private bool FirstSize = true;
        public AbbinaAdAzienda() {
            InitializeComponent();

            ToolbarMid.Text = Testo.richiesta_abbinamento_azienda;
            TxtEmail.Title = Testo.e_mail_azienda;
            TxtRagioneSociale.Title = Testo.ragione_sociale_azienda;
            ChkAggiuntaVigneti.Text = Testo.richiesta_aggiunta_vigneti;
            BtnConferma.Text = Testo.invia;

            ToolbarMid.Click += ToolbarMid_Clicked;
            BtnConferma.Click += BtnConferma_Click;
        }

        /// <summary>
        /// Returns to the previous page by popping this one off the navigation stack.
        /// </summary>
        private Task ToolbarMid_Clicked(object arg1, EventArgs arg2) {
            return Navigation.PopAsync();
        }

        async Task BtnConferma_Click(object sender, EventArgs e) {
            try {
                ValidaDati();

                // Validation runs before this dialog, so invalid input never reaches the
                // confirmation step.
                bool result = await DisplayAlert(Testo.conferma, Testo.sei_sicuro, Testo.SI, Testo.annulla);

                if(!result) {
                    return;
                }


                RichiestaAbbinamentoAdAzienda richiesta = new RichiestaAbbinamentoAdAzienda();
                richiesta.Email = TxtEmail.Text;
                richiesta.RagioneSociale = TxtRagioneSociale.Text;
                richiesta.AggiuntaVigneti = ChkAggiuntaVigneti.IsChecked;

                CrossHud.Current.Show();
                
                // A false result becomes an exception, so the catch block shows the communication
                // error instead of the success message.
                if (!await WebApi.PostAbbinamentoAdAzienda(richiesta) ) {
                    throw new Exception(Testo.Errore_ErroreComunicazioneServer);
                }

                CrossHud.Current.Dismiss();

                await Utils.ShowMessage(Navigation, Testo.messaggio_dopo_abbinamento);

            } catch (Exception ex) {
                CrossHud.Current.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Each failed check throws its localized message, which the caller's catch displays.
        /// </summary>
        void ValidaDati() {
            if(TxtEmail.Text.IsEmpty() || !TxtEmail.Text.IsEmailValid()) {
                throw new Exception(Testo.errore_email_non_valida);
            }
            if(TxtEmail.Text.IsEmpty() || !TxtEmail.Text.IsEmailValid()) {
                throw new Exception(Testo.errore_email_non_valida);
            }
            if(TxtRagioneSociale.Text.IsEmpty()) {
                throw new Exception(Testo.inserire_un_valore.FormatWith(Testo.ragione_sociale_azienda));
            }
        }
    }
}
