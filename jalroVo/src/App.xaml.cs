/*
 * Holds the static state the pages share (signed-in User, current Luogo, monitoring filters,
 * survey in progress) and opens the local SQLite database. At start it opens Login when no stored
 * user has a token; otherwise it sets the language, folders and data and opens Loading. Login
 * stores only email and token. SyncAnagrafiche then refills every reference table and the user
 * record, keeping that token.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using _jalroVo.Properties;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace _jalroVo
{
    /// <summary>
    /// The application: the signed-in user, the current place and survey, the local database and
    /// the sign-in and sync calls the pages share.
    /// </summary>
    public partial class App : Application
    {
        public static User User { get; set; }
        public static Luogo Luogo { get; set; } = new Luogo();
        public static FiltriMonitoraggio FiltriMonitoraggio { get; set; } = new FiltriMonitoraggio { Anno = DateTime.Now.Year };

        static Rilievo _RilievoInCorso;
        /// <summary>
        /// The survey being entered; while set, it is kept in the user's folder so Home can offer
        /// to resume it.
        /// </summary>
        public static Rilievo RilievoInCorso
        {
            get => _RilievoInCorso;
            set
            {
                _RilievoInCorso = value;
                // Null only clears the field; Common.SalvaRilievoInCorso is not called for it.
                if (value != null)
                    Common.SalvaRilievoInCorso();
            }
        }

        /// <summary>
        /// Opens a new connection on each call; callers dispose it.
        /// </summary>
        public static SQLiteConnection DBConnect()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return new SQLiteConnection(Path.Combine(path, Const.DB_FILE));
        }

        public App()
        {
            InitializeComponent();

            // The server the app talks to can be set from outside.
            var api = Environment.GetEnvironmentVariable("JALROVO_API");
            // A value like ".../api" is stored as ".../api/"; an empty or missing variable keeps
            // the default address.
            if (!string.IsNullOrEmpty(api))
                WebApi.API_ADDRESS = api.EndsWith("/") ? api : api + "/";

            Common.CheckDatabase();
            using (var conn = DBConnect())
                User = conn.Table<User>().FirstOrDefault(x => x.AccessToken != null);

            if (User == null)
            {
                User = new User();
                MainPage = new Pagina.Login();
            }
            else
            {
                SetLingua();
                Common.CreaCartelleUtente();
                Common.CleanData();
                MainPage = new Pagina.Loading();
            }
        }

        protected override void OnSleep()
        {
            // Saving again on sleep keeps changes made to the survey after it was assigned.
            if (RilievoInCorso != null)
                Common.SalvaRilievoInCorso();
        }

        protected override async void OnResume()
        {
            // Only a user with a token is checked; a false answer from CheckLoginInfo signs the
            // user out.
            if (User.AccessToken != null && !await Common.CheckLoginInfo())
                Logout();
        }

        public static void SetLingua()
        {
            // A null or empty Lingua gives a null Culture, so resources follow the current UI
            // culture; an unknown name makes CultureInfo throw.
            Testo.Culture = string.IsNullOrEmpty(User?.Lingua) ? null : new CultureInfo(User.Lingua);
        }

        /// <summary>
        /// Signs in and keeps the token in the user; the user's data comes with the next sync.
        /// </summary>
        public static async Task Login(string email, string password)
        {
            var resp = await WebApi.Login(email, password);
            User = new User { Email = email, AccessToken = resp.access_token, TokenType = resp.token_type };
            // Clearing the table first means the next start cannot find an older user with a
            // token.
            using (var conn = DBConnect())
                conn.DeleteAll<User>();
            User.Save();
        }

        public static void Logout()
        {
            using (var conn = DBConnect())
                conn.DeleteAll<User>();
            User = new User();
            Luogo = new Luogo();
            RilievoInCorso = null;
            Current.MainPage = new Pagina.Login();
        }

        public static Task Registrazione(RichiestaRegistrazione richiesta)
        {
            return WebApi.Registrazione(richiesta);
        }

        /// <summary>
        /// Downloads every reference list into its table and the user's record into User. A refused
        /// token throws UnauthorizedAccessException; no network or no answer, ConnectionException.
        /// </summary>
        public static async Task SyncAnagrafiche(int timeoutSec)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new ConnectionException();

            Anagrafiche anagrafiche;
            try
            {
                anagrafiche = await WebApi.GetAnagrafiche(timeoutSec);
            }
            catch (HttpRequestException)
            {
                // Only HttpRequestException is mapped; other exceptions from GetAnagrafiche pass
                // through unchanged.
                throw new ConnectionException();
            }
            if (anagrafiche == null)
                throw new ConnectionException();

            using (var conn = DBConnect())
            {
                // All of this runs in one transaction, so an exception rolls back every table and
                // the old lists stay.
                conn.RunInTransaction(() =>
                {
                    // Each generic property is taken as a list of rows: a List<Giacitura> property
                    // would refill table Giacitura. Utente is skipped here.
                    foreach (var property in typeof(Anagrafiche).GetProperties().Where(x => x.PropertyType.IsGenericType))
                    {
                        var type = property.PropertyType.GetGenericArguments()[0];
                        conn.CreateTable(type);
                        // The table is emptied even when the downloaded list is null, which leaves
                        // it empty.
                        conn.DeleteAll(conn.GetMapping(type));
                        var lista = (IList)property.GetValue(anagrafiche);
                        if (lista != null)
                            conn.InsertAll(lista, type);
                    }

                    if (anagrafiche.Utente != null)
                    {
                        // The session token is copied onto the downloaded record; the constructor
                        // needs it at the next start to find a signed-in user.
                        anagrafiche.Utente.AccessToken = User.AccessToken;
                        anagrafiche.Utente.TokenType = User.TokenType;
                        conn.DeleteAll<User>();
                        conn.Insert(anagrafiche.Utente);
                        User = anagrafiche.Utente;
                    }
                });
            }
            // With no Utente, these run for the previous User.
            Common.CreaCartelleUtente();
            SetLingua();
        }
    }
}
