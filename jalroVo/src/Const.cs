/*
 * Central compile-time constants: local folder and file names, a QR code prefix, limits, map zoom
 * and padding values, notification-related keys, support contact and web addresses, and a
 * coordinate system identifier.
 */
namespace _jalroVo
{
    /// <summary>
    /// Being const, each value is copied into every assembly that uses it at build time, so
    /// changing one needs those assemblies rebuilt.
    /// </summary>
    public static class Const
    {
        public const string DOCUMENTI_DIRECTORY = "Documenti";
        public const string DOCUMENTI_NFC_DIRECTORY = "DocumentiNfc";

        public const string RILIEVO_CORRENTE_FILE = "RilievoCorrente.json";
        public const string DB_FILE = "_4grape.db";

        public const string PREFISSO_QRCODE = "4G_";

        public const string HOCKEYAPP_APPID_ANDROID = "<hockeyapp-android-app-id>";
        public const string HOCKEYAPP_APPID_IOS = "<hockeyapp-ios-app-id>";

        public const int MAX_TIPI_RILIEVO = 88;

        public const int ZOOM_VIGNETI_VICINI = 13;

        public const int MAP_PADDING_BOUNDS = 120;


        public const string TIPO_NOTIFICA = "tipo_notifica";
        public const string TIPO_NOTIFICA_NUOVO_RILIEVO = "nuovo_rilievo";
        public const string NUM_BADGE = "num_badge";

        public const string LAST_ACTIVITY = "last_activity";

        public const string EMAIL_SUPPORT = "support@vineyard-app.example";
        public const string URL_PRIVACY = "http://privacy.vineyard-app.example/Privacy.html";
        public const string URL_PAGAMENTI = "https://sway.office.com/p5ATt8Dcvd15wDo2?ref=Link&loc=play";

        public const int COORDINATE_SYSTEM_4326 = 4326;
    }
}
