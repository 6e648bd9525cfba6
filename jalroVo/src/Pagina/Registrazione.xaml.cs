/*
 * Drives the account-creation form: it fills labels from localized texts, loads language,
 * company-type and role lists from Common and the geographic lists from the DatiRegistrazione
 * passed in, then preselects the device UI language and the nation coded "IT". Choosing a nation,
 * region or province reloads the next list by matching a code prefix and clears the selections
 * below it. The confirm button checks the fields locally and shows the first failure in an alert.
 * If all pass, it registers, logs in with the same credentials, syncs master data, swaps the main
 * page to Home and resets push-notification topics.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using _jalroVo.Lista;
using _jalroVo.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Registrazione : ContentPage
    {
        /// <summary>
        /// Keeps the full, unfiltered geographic lists; the cascade handlers always filter from
        /// these, never from the bound lists, so narrowing one level never loses entries for later
        /// choices.
        /// </summary>
        private DatiRegistrazione DatiRegistrazione;

        /// <summary>
        /// These Righe objects are bound once as picker ItemsSource below; later Reload calls
        /// change their contents while each picker keeps the same source.
        /// </summary>
        private Righe<Lingua>                      ListaLingue      = new Righe<Lingua>();
        private Righe<TipoAzienda>                 ListaTipiAzienda = new Righe<TipoAzienda>();
        private Righe<Ruolo>                       ListaRuoli       = new Righe<Ruolo>();
        private Righe<DatiRegistrazione.Nazione>   ListaNazioni     = new Righe<DatiRegistrazione.Nazione>();
        private Righe<DatiRegistrazione.Regione>   ListaRegioni     = new Righe<DatiRegistrazione.Regione>();
        private Righe<DatiRegistrazione.Provincia> ListaProvince    = new Righe<DatiRegistrazione.Provincia>();
        private Righe<DatiRegistrazione.Comune>    ListaComuni      = new Righe<DatiRegistrazione.Comune>();

        public Registrazione(string email, DatiRegistrazione dati_registrazione)
        {
            InitializeComponent();

            DatiRegistrazione = dati_registrazione;

            // Imposto i testi del form.
            TxtEmail.Placeholder    = Testo.e_mail.ToUpper();
            TxtPassword.Placeholder = Testo.nuova_password.ToUpper();
            LblCreazioneAccount.Text     = Testo.messaggio_creazione_account;
            TxtCognome.Title             = Testo.cognome;
            TxtNome.Title                = Testo.nome;
            TxtCellulare.Title           = Testo.numero_di_telefono;
            DdlLingua.Title              = Testo.lingua;
            TxtNomeAzienda.Title         = Testo.nome_azienda_ente;
            DdlTipoAzienda.Title         = Testo.tipo_azienda_ente;
            DdlRuolo.Title               = Testo.ruolo;
            ChkAccetta.Text              = Testo.accetto_termini_e_condizioni;
            BtnConferma.Text             = Testo.conferma.ToUpper();
            DdlNazione.Title             = Testo.nazione;
            DdlRegione.Title             = Testo.regione;
            DdlProvincia.Title           = Testo.provincia;
            DdlComune.Title              = Testo.comune;

            TxtEmail.Text = email;

            BtnConferma.Click += BtnConferma_Click;

            BtnChiudi.OnTap(BtnChiudi_Tap);
            
            ListaLingue.Reload(Common.GetLingue());
            ListaTipiAzienda.Reload(Common.GetTipiAzienda());
            ListaRuoli.Reload(Common.GetRuoli());

            // Regions, provinces and comuni start unfiltered; only the selection handlers narrow
            // them.
            ListaNazioni.Reload(dati_registrazione.Nazioni);
            ListaRegioni.Reload(dati_registrazione.Regioni);
            ListaProvince.Reload(dati_registrazione.Province);
            ListaComuni.Reload(dati_registrazione.Comuni);

            DdlLingua.ItemsSource      = ListaLingue;
            DdlTipoAzienda.ItemsSource = ListaTipiAzienda;
            DdlRuolo.ItemsSource       = ListaRuoli;

            DdlNazione.ItemsSource     = ListaNazioni;
            DdlRegione.ItemsSource     = ListaRegioni;
            DdlProvincia.ItemsSource   = ListaProvince;
            DdlComune.ItemsSource      = ListaComuni;

            // A UI culture of "it" becomes "IT" and is matched against Sigla; with no match
            // FirstOrDefault gives null and no language is preselected.
            var lingua = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper();

            DdlLingua.SelectedItem   = ListaLingue.FirstOrDefault(x => x.Model.Sigla == lingua);
            // This preselection happens before the handler is attached at the end of the
            // constructor, so it does not run the nation handler and the region list stays
            // unfiltered until the user changes nation.
            DdlNazione.SelectedItem  = ListaNazioni.FirstOrDefault(x => x.Model.Codice == "IT");

            TxtToken.TextChanged += TxtToken_TextChanged;

            DdlNazione.SelelectedItemChanged += DdlNazione_SelelectedItemChanged;
            DdlRegione.SelelectedItemChanged += DdlRegione_SelelectedItemChanged;
            DdlProvincia.SelelectedItemChanged += DdlProvincia_SelelectedItemChanged;
        }

        private async Task DdlNazione_SelelectedItemChanged(object sender, RigaSelezionataEventArgs e)
        {
            var nazione = (e.SelectedItem as Riga<DatiRegistrazione.Nazione>)?.Model;

            // Only the nation coded "IT" shows the region, province and comune pickers; a null
            // selection takes the else branch.
            if (nazione?.Codice == "IT")
            {
                DdlRegione.IsVisible   = true;
                DdlProvincia.IsVisible = true;
                DdlComune.IsVisible    = true;
                // A region belongs to the nation when its Area1 starts with the nation code plus
                // "|", e.g. Area1 "IT|5" matches "IT|".
                ListaRegioni.Reload(DatiRegistrazione.Regioni.Where(x => x.Area1.StartsWith(nazione.Codice + "|")).ToList());
                // The lower selections are cleared because they may belong to the previous nation;
                // if this raises change events, the region and province handlers ignore null
                // selections.
                DdlRegione.SelectedItem   = null;
                DdlProvincia.SelectedItem = null;
                DdlComune.SelectedItem    = null;
            }
            else
            {
                // For other nations the pickers are hidden and cleared, but their lists keep their
                // previous contents.
                DdlRegione.IsVisible      = false;
                DdlProvincia.IsVisible    = false;
                DdlComune.IsVisible       = false;
                DdlRegione.SelectedItem   = null;
                DdlProvincia.SelectedItem = null;
                DdlComune.SelectedItem    = null;
            }
        }

        private async Task DdlRegione_SelelectedItemChanged(object sender, RigaSelezionataEventArgs e)
        {
            var regione = (e.SelectedItem as Riga<DatiRegistrazione.Regione>)?.Model;

            if (regione != null)
            {
                // Chains the codes: a province matches when its Area2 starts with the region's
                // Area1 plus "|", e.g. Area1 "A|B" matches Area2 "A|B|C".
                ListaProvince.Reload(DatiRegistrazione.Province.Where(x => x.Area2.StartsWith(regione.Area1 + "|")).ToList());
                DdlProvincia.SelectedItem = null;
                DdlComune.SelectedItem    = null;
            }
        }

        private async Task DdlProvincia_SelelectedItemChanged(object sender, RigaSelezionataEventArgs e)
        {
            var provincia = (e.SelectedItem as Riga<DatiRegistrazione.Provincia>)?.Model;

            if (provincia != null)
            {
                // Same rule one level down: a comune's Area3 must start with the province's Area2
                // plus "|".
                ListaComuni.Reload(DatiRegistrazione.Comuni.Where(x => x.Area3.StartsWith(provincia.Area2 + "|")).ToList());
                DdlComune.SelectedItem = null;
            }
        }

        private void TxtToken_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty token shows the company name and type fields; any token text hides both.
            var token_vuoto = e.NewTextValue.IsEmpty();
            TxtNomeAzienda.IsVisible  = token_vuoto;
            DdlTipoAzienda.IsVisible  = token_vuoto;
        }

        private async Task BtnConferma_Click(object sender, EventArgs e)
        {
            // Each check throws with a localized message; the catch shows only the first failure
            // and returns, so nothing is sent to the server.
            try
            {
                // Controllo che i campi siano pieni
                if (TxtEmail.Text.IsEmpty() || TxtPassword.Text.IsEmpty())
                    throw new Exception(Testo.errore_email_password_mancanti);

                if (!TxtEmail.Text.IsEmailValid())
                    throw new Exception(Testo.errore_email_non_valida);

                if (!TxtPassword.Text.IsPasswordValid())
                    throw new Exception(Testo.errore_password_non_valida);

                // Any exception raised by these Validate calls is reported through the same alert.
                TxtNome.Validate();
                TxtCognome.Validate();
                TxtCellulare.Validate();
                DdlLingua.Validate();
                TxtNomeAzienda.Validate();
                DdlTipoAzienda.Validate();
                DdlRuolo.Validate();
                DdlNazione.Validate();
                DdlRegione.Validate();
                DdlProvincia.Validate();
                DdlComune.Validate();

                // The phone format is checked after Validate, so a failure from
                // TxtCellulare.Validate is reported before this one.
                if (!TxtCellulare.Text.IsPhoneValid())
                    throw new Exception(Testo.errore_numero_telefono_non_valido);

                // Compared with false, so an unchecked box blocks registration.
                if (ChkAccetta.IsChecked == false)
                    throw new Exception(Testo.errore_accettare_termini_e_condizioni);
            }
            catch (Exception exc)
            {
                await DisplayAlert(Testo.attenzione, exc.Message, Testo.OK);
                return;
            }

            try
            {
                // From here every failure goes to the HUD error below instead of an alert.
                CrossHud.Current.Show(Testo.registrazione_in_corso);

                var lingua      = (DdlLingua.SelectedItem as Riga<Lingua>)?.Model;
                var tipoAzienda = (DdlTipoAzienda.SelectedItem as Riga<TipoAzienda>)?.Model;
                var ruolo       = (DdlRuolo.SelectedItem as Riga<Ruolo>)?.Model;
                var nazione     = (DdlNazione.SelectedItem as Riga<DatiRegistrazione.Nazione>)?.Model;
                var regione     = (DdlRegione.SelectedItem as Riga<DatiRegistrazione.Regione>)?.Model;
                var provincia   = (DdlProvincia.SelectedItem as Riga<DatiRegistrazione.Provincia>)?.Model;
                var comune      = (DdlComune.SelectedItem as Riga<DatiRegistrazione.Comune>)?.Model;

                // Unselected optional pickers send null codes through the ?. operators; the token
                // goes as typed.
                await App.Registrazione(new RichiestaRegistrazione
                {
                    Email       = TxtEmail.Text,
                    Password    = TxtPassword.Text,
                    Nome        = TxtNome.Text,
                    Cognome     = TxtCognome.Text,
                    Cellulare   = TxtCellulare.Text,
                    Lingua      = lingua.Sigla,
                    NomeAzienda = TxtNomeAzienda.Text,
                    TipoAzienda = tipoAzienda?.Codice,
                    Ruolo       = ruolo?.Codice,
                    Nazione     = nazione?.Codice,
                    Regione     = regione?.Codice,
                    Provincia   = provincia?.Codice,
                    Comune      = comune?.Codice,
                    Token       = TxtToken.Text,
                });

                // Appena registrato vengo “loggau” automaticamente
                await App.Login(TxtEmail.Text, TxtPassword.Text);

                // Effettuo un synch delle anagrafiche
                CrossHud.Current.Show(Testo.sincronizzazione_anagrafiche_in_corso);

                // Registration, login and sync run in this order, and an exception in any of them
                // stops the later steps.
                await App.SyncAnagrafiche(60);

                // The HUD is dismissed before replacing the page, so it does not stay over Home.
                CrossHud.Current.Dismiss();

                // Replacing MainPage drops this modal page and the previous navigation stack.
                App.Current.MainPage = new NavigationPage(new Home());

                try
                {
                    // Unsubscribing first leaves only the per-user topic, built from the logged-in
                    // email, for this device; any failure here is swallowed after navigation has
                    // already happened.
                    Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.UnsubscribeAll();

                    Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Subscribe(Utils.EscapeTopic("user-" + App.User.Email));
                }
                catch (Exception) 
                { 
                    // Se non riesce ad impostare il topic per le notifiche, non è un problema.
                }
            }
            catch (Exception exc)
            {
                // Shows the message of whichever step failed, passing 2 to ShowError; the user
                // stays on this page.
                CrossHud.Current.ShowError(exc.Message, 2);
            }
        }

        private async Task BtnChiudi_Tap()
        {
            // Closing pops this page from the modal stack without registering.
            await Navigation.PopModalAsync();
        }
    }
}
