/*
 * Logs Firebase Analytics events for the shared Xamarin.Forms code, which resolves this class
 * through the Dependency attribute above. Every method runs the same preamble: get the
 * FirebaseAnalytics instance for the current activity, upper-case the selected language, and store
 * it with the device id as user properties. It then builds a Bundle and logs one event. Every
 * event except the language event also carries areaId, read from the stored municipality at call
 * time. The class keeps no state, so each call sees the current language and municipality.
 */
using Android.OS;
using Firebase.Analytics;
using Fendenia.Models.Db;
using Fendenia.Utils;
using Fendenia.Utils.Localization;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.AnalyticsEventTracker))]
namespace Fendenia.Droid.Utils
{
    public class AnalyticsEventTracker : IAnalyticsEventTracker
    {
        public void SendScreenEvent(string screenName)
        {
            // The instance is fetched again on every event, using the foreground activity as
            // context.
            var firebase = FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);

            var deviceUid = SysUtils.deviceUid;
            // Upper-casing means a selected language such as "it" is reported as "IT", both in the
            // user property and, for the language event, in the bundle.
            var lang = LangUtils.GetSelectedLang().ToUpper();
            // User properties are set before LogEvent, so this event and later ones are attributed
            // to the current language and device.
            firebase.SetUserProperty("lang", lang);
            firebase.SetUserProperty("deviceUid", deviceUid);

            // areaId defaults to 0 when no municipality is stored, so the event is still logged
            // and reports areaId 0 for users without one.
            int areaId = 0;
            RlmMunicipality municipality = RlmMunicipality.GetMunicipality();
            if (municipality != null)
            {
                areaId = municipality.municipalityId;
            }

            Bundle bundle = new Bundle();
            // Bundle keys become the event's parameter names in Firebase.
            bundle.PutString("screenName", screenName);
            bundle.PutInt("areaId", areaId);

            firebase.LogEvent("fendenia_screen_view", bundle);
        }

        public void SendMsgReadEvent(string screenName, int msgId)
        {
            var firebase = FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);

            var deviceUid = SysUtils.deviceUid;
            var lang = LangUtils.GetSelectedLang().ToUpper();
            firebase.SetUserProperty("lang", lang);
            firebase.SetUserProperty("deviceUid", deviceUid);

            int areaId = 0;
            RlmMunicipality municipality = RlmMunicipality.GetMunicipality();
            if (municipality != null)
            {
                areaId = municipality.municipalityId;
            }

            var bundle = new Bundle();
            // The message id is sent under the key commId.
            bundle.PutInt("commId", msgId);
            bundle.PutInt("areaId", areaId);
            firebase.LogEvent("fendenia_msg_view", bundle);
        }

        public void SendGenericReadEvent(string screenName, int genericId)
        {
            var firebase = FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);

            var deviceUid = SysUtils.deviceUid;
            var lang = LangUtils.GetSelectedLang().ToUpper();
            firebase.SetUserProperty("lang", lang);
            firebase.SetUserProperty("deviceUid", deviceUid);

            int areaId = 0;
            RlmMunicipality municipality = RlmMunicipality.GetMunicipality();
            if (municipality != null)
            {
                areaId = municipality.municipalityId;
            }

            var bundle = new Bundle();
            bundle.PutInt("genericId", genericId);
            bundle.PutInt("areaId", areaId);

            firebase.LogEvent("fendenia_generic_view", bundle);
        }

        public void SendLangEvent(string screenName)
        {
            var firebase = FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);

            var deviceUid = SysUtils.deviceUid;
            var lang = LangUtils.GetSelectedLang().ToUpper();
            firebase.SetUserProperty("lang", lang);
            firebase.SetUserProperty("deviceUid", deviceUid);

            var bundle = new Bundle();
            // This event also carries deviceUid and lang as event parameters, on top of the user
            // properties, and it has no areaId.
            bundle.PutString("deviceUid", deviceUid);
            bundle.PutString("lang", lang);
            firebase.LogEvent("fendenia_device_lang", bundle);
        }

        public void SendPoiSelectedEvent(string screenName, int poiId)
        {
            var firebase = FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);

            var deviceUid = SysUtils.deviceUid;
            var lang = LangUtils.GetSelectedLang().ToUpper();
            firebase.SetUserProperty("lang", lang);
            firebase.SetUserProperty("deviceUid", deviceUid);

            int areaId = 0;
            RlmMunicipality municipality = RlmMunicipality.GetMunicipality();
            if (municipality != null)
            {
                areaId = municipality.municipalityId;
            }

            var bundle = new Bundle();
            bundle.PutInt("poiId", poiId);
            bundle.PutInt("areaId", areaId);

            firebase.LogEvent("fendenia_poi_view", bundle);
        }
    }
}
