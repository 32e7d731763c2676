using System.Collections.Generic;
using System;


namespace Fendenia.Models.Pref
{
    /// <summary>
    /// Preference keys, each paired with a default in the matching _DEF member.
    /// </summary>
    public class Prefs
    {
        public const string PREF_FNAME = "jprfs";
        /// <summary>
        /// Aliases for true and false. Status defaults below use STATUS_KO, so they start out
        /// false.
        /// </summary>
        public const bool STATUS_OK = true;
        public const bool STATUS_KO = false;

        // Stato riavvio del dispositivo
        public const string PREF_DEVICE_REBOOTED = "app_device_rebooted";
        public const bool PREF_DEVICE_REBOOTED_DEF = false;

        public const string PREF_APP_BUILD_NUMBER = "app_build_number";
        public const int PREF_APP_BUILD_NUMBER_DEF = 0;

        // Linguaggio selezionato
        public const string PREF_LANG_SELECTED = "lang_selected";
        // Linguaggi supportati
        public const string LANG_BG = "bg";      // Bulgara
        public const string LANG_DE = "de";      // Tedesco
        public const string LANG_EN = "en";      // Inglese
        public const string LANG_ES = "es";      // Spagnolo
        public const string LANG_FR = "fr";      // Francese
        public const string LANG_IT = "it";      // Italiano
        public const string LANG_RO = "ro";      // Rumena
        public const string LANG_RU = "ru";      // Russa
        /// <summary>
        /// "uk" is the ISO 639-1 code for Ukrainian, not for the United Kingdom.
        /// </summary>
        public const string LANG_UK = "uk";      // Ucraina
        public const string LANG_ZH = "zh";      // Cinese
        /// <summary>
        /// Every code here must also be a key in SUPPORTED_LANGS_DESCS, so add or remove a language
        /// in both.
        /// </summary>
        public static string[] SUPPORTED_LANGS = new string[] { LANG_BG, LANG_DE, LANG_EN, LANG_ES, LANG_FR, LANG_IT, LANG_RO, LANG_RU, LANG_UK, LANG_ZH };
        // Etichette linguaggi
        public static Dictionary<string, string> SUPPORTED_LANGS_DESCS = new Dictionary<string, string>
        {
            { LANG_BG, "Български"},
            { LANG_DE, "Deutsch" },
            { LANG_EN, "English" },
            { LANG_ES, "Español" },
            { LANG_FR, "Français" },
            { LANG_IT, "Italiano" },
            { LANG_RO, "Română" },
            { LANG_RU, "Русский" },
            { LANG_UK, "Українська" },
            { LANG_ZH, "中文" }
        };

        /// <summary>
        /// Must be one of SUPPORTED_LANGS, otherwise looking up its label fails.
        /// </summary>
        public const string PREF_LANG_SELECTED_DEF = LANG_IT; // Italiano

        // Stato visualizzazione tutorial
        public const string PREF_TUTORIAL_SCREEN_SHOWN = "tutorial_screen_shown";
        public const bool PREF_TUTORIAL_SCREEN_SHOWN_DEF = false; // Tutorial mostrato

        // Stato visualizzazione sponsor
        public const string PREF_SPONSORS_SCREEN_SHOWN = "sponsors_screen_shown";
        public const bool PREF_SPONSORS_SCREEN_SHOWN_DEF = false; // Sponsor mostrati

        // Identificativo universale dispositivo
        public const string PREF_CURR_DEVICE_UID = "device_uid";
        public static string PREF_CURR_DEVIE_UID_DEF = "";

        //Stato aggiornamento connettori
        public const string PREF_CONNECTOR_STATUS = "connector_status";
        public const string PREF_CONNECTOR_LAST_UPDATE = "connector_last_update";
        public const bool PREF_CONNECTOR_STATUS_DEF = STATUS_KO; // Aggiornamento non richiesto
        /// <summary>
        /// DateTime.MinValue is earlier than any real timestamp, so every real update compares as
        /// later.
        /// </summary>
        public static DateTime PREF_CONNECTOR_LAST_UPDATE_DEF = DateTime.MinValue;

        // Stato aggiornamento bins
        public const string PREF_BINS_STATUS = "bins_status";
        public const bool PREF_BINS_STATUS_DEF = STATUS_KO; // Aggiornamento non richiesto

        // Stato aggiornamento calendario
        public const string PREF_CALENDAR_STATUS = "calendar_status";
        public const bool PREF_CALENDAR_STATUS_DEF = STATUS_KO; // Aggiornamento non richiesto

        // Stato attivazione allarme calendario
        public const string PREF_CALENDAR_ALARMS_ENABLED = "calendar_alarms_enabled";
        public const bool PREF_CALENDAR_ALARMS_ENABLED_DEF = true; // Allarme abilitato

        // Attivazione riprogrammazione allarmi calendario
        public const string PREF_CALENDAR_ALARMS_RESCHEDULE = "calendar_alarms_reschedule";
        public const bool PREF_CALENDAR_ALARMS_RESCHEDULE_DEF = false; // NO riprogrammazione

        // Prossimo allarme calendario
        public const string PREF_CALENDAR_ALARMS_NEXT = "calendar_alarms_next";
        public const string PREF_CALENDAR_ALARMS_NEXT_DEF = "";

        // Stato attivazione allarmi calendario precisi
        public const string PREF_CALENDAR_ALARMS_PRECISE = "calendar_alarms_precise";
        public const bool PREF_CALENDAR_ALARMS_PRECISE_DEF = false; // Allarmi NON esatti (inesatti) 

        // Massimo ROWVERSION sincronizzato per generics e generics_types
        public const string PREF_GENERICS_MAXROWV = "generics_maxrowv";
        /// <summary>
        /// Row versions are 64-bit, hence long. A default of 0 is not above any synced row version.
        /// </summary>
        public const long PREF_GENERICS_MAXROWV_DEF = 0; // Default ROWVERSION

        // Massimo ROWVERSION sincronizzato per communications
        public const string PREF_COMMUNICATIONS_MAXROWV = "communications_maxrowv";
        public const long PREF_COMMUNICATIONS_MAXROWV_DEF = 0; // Default ROWVERSION
        public const string PREF_COMMUNICATIONS_LAST_UPDATE = "communications_last_update";
        public static DateTime PREF_COMMUNICATIONS_LAST_UPDATE_DEF = DateTime.MinValue;

        // Stato attivazione funzioni di localizzazione
        public const string PREF_LOCALIZATION_STATUS = "localization_status";
        public const bool PREF_LOCALIZATION_STATUS_DEF = false; // Non attivato

        // Stato attivazione servizi
        public const string PREF_SERVICES_ACTIVATION = "webviewServicesActivationPage";

        // Stato aggiornamento servizi
        public const string PREF_SERVICES_LAST_UPDATE = "services_last_update";
        public static DateTime PREF_SERVICES_LAST_UPDATE_DEF = DateTime.MinValue;

        // Google Cloud Messaging: Registration ID
        public const string PREF_REGISTRATION_GCM_ID = "registration_gcm_id";
        public const string PREF_REGISTRATION_GCM_ID_DEF = "";

        public const string PREF_REGISTRATION_HUB_REG_ID = "registration_hub_reg_id";
        public const string PREF_REGISTRATION_HUB_REG_ID_DEF = "";

        public const string PREF_REGISTRATION_REFUSED = "registration_refused";
        public const bool PREF_REGISTRATION_REFUSED_DEF = false;

        // Stato aggiornamento punti di interesse
        public const string PREF_POIS_LAST_UPDATE = "pois_last_update";
        public static DateTime PREF_POIS_LAST_UPDATE_DEF = DateTime.MinValue;

        // Acquisizione foto: orientamento camera
        public const string PREF_CAMERA_ORIENTATION = "camera_orientation";
        /// <summary>
        /// Facing codes stored under PREF_CAMERA_ORIENTATION: 0 for back, 1 for front. The default
        /// is back (0).
        /// </summary>
        public const int PREF_CAMERA_FACING_BACK = 0; // Back-facing
        public const int PREF_CAMERA_FACING_FRONT = 1; // Front-facing
        public const int PREF_CAMERA_ORIENTATION_DEF = PREF_CAMERA_FACING_BACK;

        // Calendario di sistema - Attivazione
        public const string PREF_SYS_CALENDAR_ENABLED = "system_calendar_enabled";
        public const bool PREF_SYS_CALENDAR_ENABLED_DEF = false; // Non attivo

        // Calendario di sistema - Identificativo scelto
        public const string PREF_SYS_CALENDAR_ID = "system_calendar_id";
        public const string PREF_SYS_CALENDAR_ID_DEF = "";

    }
}
