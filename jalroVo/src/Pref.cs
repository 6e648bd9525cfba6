/*
 * Key names for stored preferences: two build-version keys for sync and database, the last sync
 * date key, and one flag per tutorial that marks it as hidden.
 */
namespace _jalroVo
{
    public static class Pref
    {
        /// <summary>
        /// These strings are storage keys, so renaming a value leaves data saved under the old name
        /// unreachable and makes hidden tutorials show again.
        /// </summary>
        public const string SYNC_BUILD_VERSION = "sync_build_version";
        public const string DB_BUILD_VERSION = "db_build_version";

        public const string DATA_ULTIMO_SYNC = "data_ultimo_sync";

        public const string NASCONDI_TUTORIAL_RILEVA = "nascondi_tutorial_rileva";
        public const string NASCONDI_TUTORIAL_MONITORAGGIO = "nascondi_tutorial_monitoraggio";
        public const string NASCONDI_TUTORIAL_INTORNOAME = "nascondi_tutorial_intornoame";
        public const string NASCONDI_TUTORIAL_FOTO_IA = "nascondi_tutorial_foto_IA";
        public const string NASCONDI_TUTORIAL_GRAPPOLI_ESPOSTI_AL_SOLE = "nascondi_tutorial_grappoli_esposti_al_sole";
        public const string NASCONDI_TUTORIAL_SUPERFICIE_FOGLIARE_ESPOSTA = "nascondi_tutorial_superficie_fogliare_esposta";
        public const string NASCONDI_TUTORIAL_FASI_FENOLOGICHE = "nascondi_tutorial_fasi_fenologiche";
        public const string NASCONDI_TUTORIAL_PREMERE_RILEVA_POSIZIONE = "nascondi_tutorial_premere_rileva_posizione";
        public const string NASCONDI_TUTORIAL_MATURAZIONE_UVE = "nascondi_tutorial_maturazione_uve";

    }
}
