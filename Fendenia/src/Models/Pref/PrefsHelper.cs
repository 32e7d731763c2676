/*
 * Wraps Xamarin.Essentials Preferences so that each app setting is read and written under a fixed
 * key in the shared container "jprfs", with defaults taken from Prefs constants or literals. Most
 * members are plain get/set pairs. The timestamp members store DateTime.UtcNow and later test the
 * elapsed time against the static limits to tell callers when connector, communications, services
 * or POI data is stale. The build-number members compare the running build from SysUtils with the
 * stored one, so first-run and update checks must run before UpdateAppBuildNumber overwrites it.
 * GetRegistrationStatus combines two stored identifiers into one flag.
 */
using Fendenia.Utils;
using System;
using Xamarin.Essentials;

namespace Fendenia.Models.Pref {
  public class PrefsHelper {
    /// <summary>
    /// Freshness limits for the expiry checks. The connector limit is in days and the other three
    /// are in minutes, matching the TotalDays or TotalMinutes that each check reads.
    /// </summary>
    private static double CONNECTOR_MAX_DIFF_DAYS = 7;
    private static double COMMUNICATIONS_MAX_DIFF_MINUTES = 10;
    private static double SERVICES_UPDATE_MAX_DIFF_MINUTES = 60;
    private static double POIS_CACHE_MAX_DIFF_MINUTES = 30;

    /// <summary>
    /// Removes every key in the "jprfs" container, so afterwards each getter returns its default
    /// and each expiry check measures from its default date.
    /// </summary>
    public static void Clear() {
      Preferences.Clear("jprfs");
    }

    public static bool GetDeviceRebooted() {
      return Preferences.Get("app_device_rebooted", false, "jprfs");
    }
    public static void SetDeviceRebooted(bool rebooted) {
      Preferences.Set("app_device_rebooted", rebooted, "jprfs");
    }

    public static int GetAppBuildNumber() {
      return Preferences.Get("app_build_number", Prefs.PREF_APP_BUILD_NUMBER_DEF, "jprfs");
    }
    public static void SetAppBuildNumber(int appBuildNumber) {
      Preferences.Set("app_build_number", appBuildNumber, "jprfs");
    }
    /// <summary>
    /// Records the running build as seen. Call it after IsAppUpdate and IsAppFirstRun have been
    /// checked, since IsAppUpdate turns false once the two numbers match.
    /// </summary>
    public static void UpdateAppBuildNumber() {
      Preferences.Set("app_build_number", SysUtils.appBuildNumber, "jprfs");
    }
    /// <summary>
    /// True only when the running build is strictly greater than the stored one, e.g. running 42
    /// against stored 41. An equal or lower running build does not count as an update.
    /// </summary>
    public static bool IsAppUpdate() {
      return SysUtils.appBuildNumber > GetAppBuildNumber();
    }
    /// <summary>
    /// True while the stored value is 0, or, when nothing is stored, when the Prefs default is 0.
    /// </summary>
    public static bool IsAppFirstRun() {
      return GetAppBuildNumber() == 0;
    }

    /// <summary>
    /// Returns null when no language has been saved, so callers must handle a missing selection.
    /// </summary>
    public static string GetSelectedLang() {
      return Preferences.Get("lang_selected", null, "jprfs");
    }
    public static void SetSelectedLang(string lang) {
      Preferences.Set("lang_selected", lang, "jprfs");
    }

    public static bool GetTutorialScreenShown() {
      return Preferences.Get("tutorial_screen_shown", false, "jprfs");
    }
    public static void SetTutorialScreenShown(bool shown) {
      Preferences.Set("tutorial_screen_shown", shown, "jprfs");
    }

    public static bool GetSponsorsScreenShown() {
      return Preferences.Get("sponsors_screen_shown", false, "jprfs");
    }
    public static void SetSponsorsScreenShown(bool shown) {
      Preferences.Set("sponsors_screen_shown", shown, "jprfs");
    }

    public static string GetCurrDeviceUid() {
      return Preferences.Get("device_uid", Prefs.PREF_CURR_DEVIE_UID_DEF, "jprfs");
    }
    public static void SetCurrDeviceUid(string uid) {
      Preferences.Set("device_uid", uid, "jprfs");
    }

    public static bool GetConnectorStatus() {
      return Preferences.Get("connector_status", false, "jprfs");
    }
    public static void SetConnectorStatus(bool status) {
      Preferences.Set("connector_status", status, "jprfs");
    }
    public static DateTime GetConnectorUpdateDate() {
      DateTime updated = Preferences.Get("connector_last_update",
          Prefs.PREF_CONNECTOR_LAST_UPDATE_DEF, "jprfs");
      return updated;
    }
    /// <summary>
    /// Stores UTC time because HasConnectorExpired subtracts it from DateTime.UtcNow; a local time
    /// here would shift the age by the device's offset.
    /// </summary>
    public static void SetConnectorUpdateDate() {
      DateTime updated = DateTime.UtcNow;
      Preferences.Set("connector_last_update", updated, "jprfs");
    }
    public static bool HasConnectorExpired() {
      DateTime updated = Preferences.Get("connector_last_update",
          Prefs.PREF_CONNECTOR_LAST_UPDATE_DEF, "jprfs");
      // Age is fractional days. A stamp exactly 7 days old is already expired because of >=. A
      // stamp later than now gives a negative age and stays unexpired until the clock passes it.
      if (DateTime.UtcNow.Subtract(updated).TotalDays >= CONNECTOR_MAX_DIFF_DAYS) {
        return true;
      }
      return false;
    }

    public static bool GetBinsStatus() {
      return Preferences.Get("bins_status", false, "jprfs");
    }
    public static void SetBinsStatus(bool status) {
      Preferences.Set("bins_status", status, "jprfs");
    }

    public static bool GetCalendarStatus() {
      return Preferences.Get("calendar_status", false, "jprfs");
    }
    public static void SetCalendarStatus(bool status) {
      Preferences.Set("calendar_status", status, "jprfs");
    }

    /// <summary>
    /// Unlike the other flags, alarms default to enabled when never set.
    /// </summary>
    public static bool GetCalendarAlarmsEnabled() {
      return Preferences.Get("calendar_alarms_enabled", true, "jprfs");
    }
    public static void SetCalendarAlarmsEnabled(bool enabled) {
      Preferences.Set("calendar_alarms_enabled", enabled, "jprfs");
    }

    public static bool GetCalendarAlarmsReschedule() {
      return Preferences.Get("calendar_alarms_reschedule", false, "jprfs");
    }
    public static void SetCalendarAlarmsReschedule(bool reschedule) {
      Preferences.Set("calendar_alarms_reschedule", reschedule,
          "jprfs");
    }

    public static string GetCalendarAlarmsNext() {
      // Defaults to an empty string rather than null when no next alarm is stored.
      return Preferences.Get("calendar_alarms_next", "", "jprfs");
    }
    public static void SetCalendarAlarmsNext(string next) {
      Preferences.Set("calendar_alarms_next", next, "jprfs");
    }

    public static bool GetCalendarAlarmsPrecise() {
      return Preferences.Get("calendar_alarms_precise", false, "jprfs");
    }
    public static void SetCalendarAlarmsPrecise(bool precise) {
      Preferences.Set("calendar_alarms_precise", precise, "jprfs");
    }

    /// <summary>
    /// Each rowversion key holds its own long; generics and communications are tracked separately,
    /// each with its own Prefs default.
    /// </summary>
    public static long GetGenericsRowversion() {
      return Preferences.Get("generics_maxrowv", Prefs.PREF_GENERICS_MAXROWV_DEF, "jprfs");
    }
    public static void SetGenericsRowversion(long rowversion) {
      Preferences.Set("generics_maxrowv", rowversion, "jprfs");
    }

    public static long GetCommunicationsRowversion() {
      return Preferences.Get("communications_maxrowv", Prefs.PREF_COMMUNICATIONS_MAXROWV_DEF, "jprfs");
    }
    public static void SetCommunicationsRowversion(long rowversion) {
      Preferences.Set("communications_maxrowv", rowversion, "jprfs");
    }
    public static void SetCommunicationsUpdateDate() {
      DateTime updated = DateTime.UtcNow;
      Preferences.Set("communications_last_update", updated, "jprfs");
    }
    /// <summary>
    /// Same elapsed-time test as the connector check, but in minutes: with the 10-minute limit, a
    /// stamp 9.5 minutes old is fresh and one 10 minutes old has expired.
    /// </summary>
    public static bool HaveCommunicationsExpired() {
      DateTime updated = Preferences.Get("communications_last_update",
          Prefs.PREF_COMMUNICATIONS_LAST_UPDATE_DEF, "jprfs");
      if (DateTime.UtcNow.Subtract(updated).TotalMinutes >= COMMUNICATIONS_MAX_DIFF_MINUTES) {
        return true;
      }
      return false;
    }

    public static bool GetLocalizationStatus() {
      return Preferences.Get("localization_status", false, "jprfs");
    }
    public static void SetLocalizationStatus(bool status) {
      Preferences.Set("localization_status", status, "jprfs");
    }

    // Advertising allowed by the connector (showPub)
    public static bool GetShowAdv() {
      return Preferences.Get("show_adv", false, "jprfs");
    }
    public static void SetShowAdv(bool show) {
      Preferences.Set("show_adv", show, "jprfs");
    }

    /// <summary>
    /// Stores the page string as given; the matching getter returns null when none was saved.
    /// </summary>
    internal static void SetWebviewServicesActivationPage(string webviewServicesActivationPage) {
      Preferences.Set("webviewServicesActivationPage",
          webviewServicesActivationPage, "jprfs");
    }
    internal static string GetWebviewServicesActivationPage() {
      return Preferences.Get("webviewServicesActivationPage",
          null, "jprfs");
    }

    public static void SetServicesUpdateDate() {
      DateTime updated = DateTime.UtcNow;
      Preferences.Set("services_last_update", updated, "jprfs");
    }
    /// <summary>
    /// Writes the Prefs default instead of removing the key, so HasServicesUpdateExpired then
    /// measures the age of that default date rather than the last real update.
    /// </summary>
    public static void ClearServicesUpdateDate() {
      Preferences.Set("services_last_update",
          Prefs.PREF_SERVICES_LAST_UPDATE_DEF, "jprfs");
    }
    public static bool HasServicesUpdateExpired() {
      DateTime updated = Preferences.Get("services_last_update",
          Prefs.PREF_SERVICES_LAST_UPDATE_DEF, "jprfs");
      // With the 60-minute limit, a stamp 59 minutes old still counts as current.
      if (DateTime.UtcNow.Subtract(updated).TotalMinutes >=
          SERVICES_UPDATE_MAX_DIFF_MINUTES) {
        return true;
      }
      return false;
    }

    public static string GetRegistrationGcmId() {
      return Preferences.Get("registration_gcm_id",
          "", "jprfs");
    }
    public static void SetRegistrationGcmId(string gcmId) {
      Preferences.Set("registration_gcm_id", gcmId, "jprfs");
    }
    public static string GetRegistrationHubId() {
      return Preferences.Get("registration_hub_reg_id",
          "", "jprfs");
    }
    public static void SetRegistrationHubId(string hubId) {
      Preferences.Set("registration_hub_reg_id", hubId, "jprfs");
    }
    /// <summary>
    /// Reads both identifiers straight from their keys and reports registered only when both are
    /// non-blank; an empty, null or whitespace-only value on either side gives false.
    /// </summary>
    public static bool GetRegistrationStatus() {
      string hubId = Preferences.Get("registration_hub_reg_id",
          "", "jprfs");
      string gcmId = Preferences.Get("registration_gcm_id",
          "", "jprfs");
      return (!string.IsNullOrWhiteSpace(hubId) && !string.IsNullOrWhiteSpace(gcmId));
    }

    public static bool GetRegistrationRefused() {
      return Preferences.Get("registration_refused", false, "jprfs");
    }
    public static void SetRegistrationRefused(bool refused) {
      Preferences.Set("registration_refused", refused, "jprfs");
    }

    public static void SetPOIsUpdateDate() {
      DateTime updated = DateTime.UtcNow;
      Preferences.Set("pois_last_update", updated, "jprfs");
    }
    /// <summary>
    /// Same reset pattern as ClearServicesUpdateDate, using the POI default date.
    /// </summary>
    public static void ClearPOIsUpdateDate() {
      Preferences.Set("pois_last_update",
          Prefs.PREF_POIS_LAST_UPDATE_DEF, "jprfs");
    }
    public static bool HasPOIsCacheExpired() {
      DateTime updated = Preferences.Get("pois_last_update",
          Prefs.PREF_POIS_LAST_UPDATE_DEF,
          "jprfs");
      // Expired at 30 minutes or more; a stamp 29 minutes old still reports fresh.
      if (DateTime.UtcNow.Subtract(updated).TotalMinutes >=
          POIS_CACHE_MAX_DIFF_MINUTES) {
        return true;
      }
      return false;
    }
    public static int GetCameraOrientationPreference() {
      return Preferences.Get("camera_orientation",
        Prefs.PREF_CAMERA_ORIENTATION_DEF, "jprfs");
    }
    public static void SetCameraOrientationPreference(int cameraOrientation) {
      Preferences.Set("camera_orientation", cameraOrientation,
        "jprfs");
    }

    public static bool GetSystemCalendarEnabled() {
      return Preferences.Get("system_calendar_enabled", false, "jprfs");
    }
    public static void SetSystemCalendarEnabled(bool enabled) {
      Preferences.Set("system_calendar_enabled", enabled, "jprfs");
    }
    public static void SetSystemCalendarId(string calendarId) {
      Preferences.Set("system_calendar_id", calendarId,
          "jprfs");
    }
    /// <summary>
    /// An unset calendar id reads as an empty string, not null.
    /// </summary>
    public static string GetSystemCalendarId() {
      return Preferences.Get("system_calendar_id", "", "jprfs");
    }
  }
}
