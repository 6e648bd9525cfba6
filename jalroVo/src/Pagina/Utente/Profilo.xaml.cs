/*
 * Lets the user view and edit their profile and save it to the server. The constructor fills the
 * static pickers (language, metric system, GPS precision, area) and preselects the saved values
 * from App.User. On first appearance, OnAppearing downloads registration data in the user's
 * language and restores the nation, region, province and commune cascade one level at a time.
 * BtnConferma_Click builds a User from the inputs and posts it. Only after the server accepts it
 * is the User copied onto App.User and saved; a language change also rebuilds the app from the
 * Loading page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

using _jalroVo.Custom;
using _jalroVo.Lista;
using _jalroVo.Properties;

namespace _jalroVo.Pagina.Utente
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profilo : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Keeps the registration download and cascade setup to a single run. It is cleared after
        /// the first attempt, whether that attempt succeeded or failed.
        /// </summary>
        bool FirstAppearence = true;

        /// <summary>
        /// These collections are bound once as picker ItemsSource, and later changes go through
        /// Reload. The cascade can refilter them without rebinding the pickers.
        /// </summary>
        Righe<Lingua> ListaLingue = new Righe<Lingua>();
        Righe<PrecisioneGPS> ListaPrecisioneGPS = new Righe<PrecisioneGPS>();
        Righe<SistemaMetrico> ListaSistemaMetrico = new Righe<SistemaMetrico>();
        Righe<Area> ListaAree = new Righe<Area>();
        Righe<DatiRegistrazione.Nazione> ListaNazioni = new Righe<DatiRegistrazione.Nazione>();
        Righe<DatiRegistrazione.Regione> ListaRegioni = new Righe<DatiRegistrazione.Regione>();
        Righe<DatiRegistrazione.Provincia> ListaProvince = new Righe<DatiRegistrazione.Provincia>();
        Righe<DatiRegistrazione.Comune> ListaComuni = new Righe<DatiRegistrazione.Comune>();
        /// <summary>
        /// Stays null until OnAppearing loads it. The cascade handlers filter its full Regioni,
        /// Province and Comuni lists, so they depend on this load having succeeded.
        /// </summary>
        DatiRegistrazione DatiRegistrazione;

        /// <summary>
        /// Precision choices in metres; each one is shown as a label such as "50m".
        /// </summary>
        List<int> PrecisioniGPS = new List<int>(new int[] { 10, 20, 50, 100, 150, 200 });

        public Profilo()
        {
            InitializeComponent();

            ToolbarMid.Text = Testo.profilo_utente;
            TxtNome.Title = Testo.nome;
            TxtCognome.Title = Testo.cognome;
            TxtTelefono.Title = Testo.numero_di_telefono;
            TxtEmail.Title = Testo.e_mail;
            DdlLingua.Title = Testo.lingua; ;
            DdlArea.Title = Testo.area_geografica;
            DdlSistemaMetrico.Title = Testo.sistema_metrico;
            DdlPrecisioneGPS.Title = Testo.precisione_gps;
            DdlNazione.Title = Testo.nazione;
            DdlRegione.Title = Testo.regione;
            DdlProvincia.Title = Testo.provincia;
            DdlComune.Title = Testo.comune;
            BtnConferma.Text = Testo.salva;

            ToolbarMid.Click += ToolbarMid_Clicked;


            ListaLingue.Reload(Common.GetLingue());
            ListaSistemaMetrico.Reload(Common.GetSistemiMetrici());
            ListaPrecisioneGPS.Reload(PrecisioniGPS.Select(x => new PrecisioneGPS() { Descrizione = $"{x}m", Valore = x }).ToList());
            // Row 0 is a default entry whose Valore is null. It matches users with no saved
            // precision and lets them save "no value".
            ListaPrecisioneGPS.Insert(0, new Riga<PrecisioneGPS>(new PrecisioneGPS { Descrizione = "(" + Testo._default + ")" }));
            ListaAree.Reload(Common.GetAree());

            DdlLingua.ItemsSource = ListaLingue;
            DdlPrecisioneGPS.ItemsSource = ListaPrecisioneGPS;
            DdlSistemaMetrico.ItemsSource = ListaSistemaMetrico;
            DdlArea.ItemsSource = ListaAree;
            DdlNazione.ItemsSource = ListaNazioni;
            DdlRegione.ItemsSource = ListaRegioni;
            DdlProvincia.ItemsSource = ListaProvince;
            DdlComune.ItemsSource = ListaComuni;

            TxtNome.Text = App.User.Nome;
            TxtCognome.Text = App.User.Cognome;
            TxtTelefono.Text = App.User.Cellulare;
            TxtEmail.Text = App.User.Email;

            // If a saved value is not in its list, the picker falls back to the first row instead
            // of staying empty.
            DdlLingua.SelectedItem = ListaLingue.FirstOrDefault(x => x.Model.Sigla == App.User.Lingua) ?? ListaLingue[0];
            // A null App.User.PrecisioneGPS equals the default row's null Valore, so those users
            // land on row 0 through the match itself.
            DdlPrecisioneGPS.SelectedItem = ListaPrecisioneGPS.FirstOrDefault(x => x.Model.Valore == App.User.PrecisioneGPS) ?? ListaPrecisioneGPS[0];
            DdlSistemaMetrico.SelectedItem = ListaSistemaMetrico.FirstOrDefault(x => x.Model.Id == App.User.SistemaMetrico) ?? ListaSistemaMetrico[0];
            DdlArea.SelectedItem = ListaAree.FirstOrDefault(x => x.Model.Id == App.User.IdArea) ?? ListaAree[0];

            BtnConferma.Click += BtnConferma_Click;
        }

        /// <summary>
        /// This is an async void override, so every failure is handled in the catch below rather
        /// than passed to the caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (FirstAppearence)
            {
                try
                {
                    CrossHud.Current.Show();
                    DatiRegistrazione = await WebApi.GetDatiRegistrazione(App.User.Lingua);
                    CrossHud.Current.Dismiss();


                    ListaNazioni.Reload(DatiRegistrazione.Nazioni);
                    ListaRegioni.Reload(DatiRegistrazione.Regioni);
                    ListaProvince.Reload(DatiRegistrazione.Province);
                    ListaComuni.Reload(DatiRegistrazione.Comuni);

                    // A user with no saved nation is treated as "IT". If no nation matches,
                    // SelectedItem is null and the handler call below hides the lower levels.
                    DdlNazione.SelectedItem = ListaNazioni.FirstOrDefault(x => x.Model.Codice == (App.User.Nazione ?? "IT"));
                    // The handlers are called directly in order. Each level's list is filtered and
                    // its children cleared before the next saved code is looked up. Example:
                    // region is restored only after regions are narrowed to the chosen nation.
                    await DdlNazione_SelelectedItemChanged(DdlNazione, new RigaSelezionataEventArgs(DdlNazione.SelectedItem, 0));
                    DdlRegione.SelectedItem = ListaRegioni.FirstOrDefault(x => x.Model.Codice == App.User.Regione);
                    await DdlRegione_SelelectedItemChanged(DdlRegione, new RigaSelezionataEventArgs(DdlRegione.SelectedItem, 0));
                    DdlProvincia.SelectedItem = ListaProvince.FirstOrDefault(x => x.Model.Codice == App.User.Provincia);
                    await DdlProvincia_SelelectedItemChanged(DdlProvincia, new RigaSelezionataEventArgs(DdlProvincia.SelectedItem, 0));
                    DdlComune.SelectedItem = ListaComuni.FirstOrDefault(x => x.Model.Codice == App.User.Comune);

                   
                    // The handlers are attached only after the saved values have been restored.
                    DdlNazione.SelelectedItemChanged += DdlNazione_SelelectedItemChanged;
                    DdlRegione.SelelectedItemChanged += DdlRegione_SelelectedItemChanged;
                    DdlProvincia.SelelectedItemChanged += DdlProvincia_SelelectedItemChanged;
                    // A missing saved nation marks the profile as incomplete, and the user is told
                    // once the pickers are ready.
                    if (App.User.Nazione == null) await Utils.ShowMessage(Navigation, Testo.messaggio_dati_profilo_mancanti); 
                }
                catch (Exception e)
                {
                    // If the registration data failed to load, the location pickers and the save
                    // button are hidden, so the profile cannot be submitted without them.
                    CrossHud.Current.ShowError(e.Message, 2);
                    DdlNazione.IsVisible = false;
                    DdlRegione.IsVisible = false;
                    DdlProvincia.IsVisible = false;
                    DdlComune.IsVisible = false;
                    BtnConferma.IsVisible = false;
                }
                FirstAppearence = false;
            }
        }

        /// <summary>
        /// Only "IT" shows the region, province and commune levels. For any other nation they are
        /// hidden and cleared, so those three codes are saved as null.
        /// </summary>
        async Task DdlNazione_SelelectedItemChanged(object sender, RigaSelezionataEventArgs e)
        {
            var nazione = (e.SelectedItem as Riga<DatiRegistrazione.Nazione>)?.Model;

            if (nazione?.Codice == "IT")
            {
                DdlRegione.IsVisible = true;
                DdlProvincia.IsVisible = true;
                DdlComune.IsVisible = true;
                // Regions are matched by prefix. For nation code "IT", only regions whose Area1
                // starts with "IT|" are kept. Child selections are reset because they may belong
                // to the old list.
                ListaRegioni.Reload(DatiRegistrazione.Regioni.Where(x => x.Area1.StartsWith(nazione.Codice + "|")).ToList());
                DdlRegione.SelectedItem = null;
                DdlProvincia.SelectedItem = null;
                DdlComune.SelectedItem = null;
            }
            else
            {
                DdlRegione.IsVisible = false;
                DdlProvincia.IsVisible = false;
                DdlComune.IsVisible = false;
                DdlRegione.SelectedItem = null;
                DdlProvincia.SelectedItem = null;
                DdlComune.SelectedItem = null;
            }
        }

        /// <summary>
        /// A null region leaves the province list as it was. In the restore path only the nation
        /// handler has cleared the selections at that point.
        /// </summary>
        async Task DdlRegione_SelelectedItemChanged(object sender, RigaSelezionataEventArgs e)
        {
            var regione = (e.SelectedItem as Riga<DatiRegistrazione.Regione>)?.Model;

            if (regione != null)
            {
                // Example: a region with Area1 "A" keeps provinces whose Area2 starts with "A|".
                // The Area2 of the chosen province then becomes the prefix for communes.
                ListaProvince.Reload(DatiRegistrazione.Province.Where(x => x.Area2.StartsWith(regione.Area1 + "|")).ToList());
                DdlProvincia.SelectedItem = null;
                DdlComune.SelectedItem = null;
            }    
        }

        async Task DdlProvincia_SelelectedItemChanged(object sender, RigaSelezionataEventArgs e)
        {
            var provincia = (e.SelectedItem as Riga<DatiRegistrazione.Provincia>)?.Model;

            if (provincia != null)
            {
                // Communes are filtered by Area3 against the province's Area2 plus "|", which is
                // the same prefix scheme one level down.
                ListaComuni.Reload(DatiRegistrazione.Comuni.Where(x => x.Area3.StartsWith(provincia.Area2 + "|")).ToList());
                DdlComune.SelectedItem = null;
            }
        }

        /// <summary>
        /// Leaves the page without saving anything.
        /// </summary>
        Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
        {
            return Navigation.PopAsync();
        }

        /// <summary>
        /// Any exception from validation, the post or the update is shown as a HUD error for 2
        /// seconds, and the remaining steps are skipped.
        /// </summary>
        async Task BtnConferma_Click(object sender, EventArgs e)
        {
            try
            {
                DdlLingua.Validate();
                DdlSistemaMetrico.Validate();
                DdlPrecisioneGPS.Validate();
                DdlArea.Validate();
                DdlNazione.Validate();
                DdlRegione.Validate();
                DdlProvincia.Validate();
                DdlComune.Validate();

                // l, sm, pg, a and n are dereferenced without null checks below. r, pr and c may
                // legitimately be null for non-Italian nations.
                Lingua l = (DdlLingua.SelectedItem as Riga<Lingua>)?.Model;
                SistemaMetrico sm = (DdlSistemaMetrico.SelectedItem as Riga<SistemaMetrico>)?.Model;
                PrecisioneGPS pg = (DdlPrecisioneGPS.SelectedItem as Riga<PrecisioneGPS>)?.Model;
                Area a = (DdlArea.SelectedItem as Riga<Area>)?.Model;
                DatiRegistrazione.Nazione n = (DdlNazione.SelectedItem as Riga<DatiRegistrazione.Nazione>)?.Model;
                DatiRegistrazione.Regione r = (DdlRegione.SelectedItem as Riga<DatiRegistrazione.Regione>)?.Model;
                DatiRegistrazione.Provincia pr = (DdlProvincia.SelectedItem as Riga<DatiRegistrazione.Provincia>)?.Model;
                DatiRegistrazione.Comune c = (DdlComune.SelectedItem as Riga<DatiRegistrazione.Comune>)?.Model;

                // The comparison runs before App.User is overwritten, so it sees the old language.
                bool ricarica_dati = false;
                if (App.User.Lingua != l.Sigla)
                    ricarica_dati = true;
                

                // Email is not sent; TxtEmail is only shown.
                User user = new User()
                {
                    Nome = TxtNome.Text,
                    Cognome = TxtCognome.Text,
                    Cellulare = TxtTelefono.Text,
                    Lingua = l.Sigla,
                    SistemaMetrico = sm.Id,
                    Nazione = n.Codice,
                    Regione = r?.Codice,
                    Provincia = pr?.Codice,
                    Comune = c?.Codice,
                    PrecisioneGPS = pg.Valore,
                    IdArea = a.Id
                };


                CrossHud.Current.Show();

                // A false result is turned into an exception. App.User keeps its old values and
                // the user sees the server communication error.
                if (!await WebApi.PostProfiloUtente(user))
                    throw new Exception(Testo.Errore_ErroreComunicazioneServer);

                // App.User changes only after the server accepts the profile, so local and remote
                // data do not drift apart on failure.
                App.User.Nome = user.Nome;
                App.User.Cognome = user.Cognome;
                App.User.Cellulare = user.Cellulare;
                App.User.Lingua = user.Lingua;
                App.User.SistemaMetrico = user.SistemaMetrico;
                App.User.PrecisioneGPS = user.PrecisioneGPS;
                App.User.Nazione = user.Nazione;
                App.User.Regione = user.Regione;
                App.User.Provincia = user.Provincia;
                App.User.Comune = user.Comune;
                App.User.IdArea = user.IdArea;

                // A new language needs localized texts and data, so the language is applied and
                // the whole navigation restarts from Loading. Execution still continues to Save
                // below.
                if (ricarica_dati)
                {
                    CrossHud.Current.Dismiss();
                    App.SetLingua();
                    App.Current.MainPage = new NavigationPage(new Loading());
                }

                App.User.Save();
                CrossHud.Current.ShowSuccess(null, 2);
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message, 2);
            }
        }

        /// <summary>
        /// This is the row model for the precision picker. Valore is in metres, or null for the
        /// default row, and ToString returns the label.
        /// </summary>
        public class PrecisioneGPS
        {
            public string Descrizione { get; set; }
            public int? Valore { get; set; }

            public override string ToString()
            {
                return Descrizione;
            }
        }

    }
}
