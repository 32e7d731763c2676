/*
 * Chooses, stores and applies the app's UI language. SetupLang returns the stored language, or,
 * when none is stored, picks the device language if it is supported and persists it, with "it" as
 * the fallback. LoadLang then applies that choice to the resource culture and, through a platform
 * service, to the thread locale.
 */
using System.Collections.Generic;
using System.Globalization;
using Fendenia.Models.Pref;
using Fendenia.Resx;
using Xamarin.Forms;

namespace Fendenia.Utils.Localization
{
    public class LangUtils
    {
        private const string TAG = "LangUtils";

        public static string GetSelectedLang()
        {
            return PrefsHelper.GetSelectedLang();
        }

        /// <summary>
        /// Normalizes the input to an entry of SUPPORTED_LANGS with a case-sensitive match. A blank
        /// input is stored as "it", and so is any value not in that list, including one that
        /// differs from an entry only in case.
        /// </summary>
        public static void SetSelectedLang(string lang)
        {
            if (string.IsNullOrWhiteSpace(lang))
            {
                lang = "it";
            }

            string finalLang = null;
            foreach (string sl in Prefs.SUPPORTED_LANGS)
            {
                if (sl.Equals(lang))
                {
                    finalLang = sl;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(finalLang))
            {
                finalLang = "it";
            }

            PrefsHelper.SetSelectedLang(finalLang);
        }

        public static Dictionary<string, string> GetSupportedLangs()
        {
            return Prefs.SUPPORTED_LANGS_DESCS;
        }

        /// <summary>
        /// Only a blank stored value triggers detection. The device culture's two-letter code is
        /// lowercased, so de-DE gives "de", and it is kept only if it is listed. Persisting the
        /// result makes later calls return the stored value directly.
        /// </summary>
        public static string SetupLang()
        {
            string selectedLang = GetSelectedLang();

            if (string.IsNullOrWhiteSpace(selectedLang))
            {
                string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                selectedLang = null;
                foreach (string sl in Prefs.SUPPORTED_LANGS)
                {
                    if (sl.Equals(lang))
                    {
                        selectedLang = sl;
                        break;
                    }
                }
                
                if (string.IsNullOrWhiteSpace(selectedLang))
                {
                    selectedLang = "it";
                }

                PrefsHelper.SetSelectedLang(selectedLang);
            }

            return selectedLang;
        }

        /// <summary>
        /// Resources read before this call use whatever culture AppResources already had.
        /// Afterwards, both AppResources and the platform locale follow the stored choice.
        /// </summary>
        public static void LoadLang()
        {
            string lang = SetupLang();

            CultureInfo ci = new CultureInfo(lang);
            AppResources.Culture = ci; // set the RESX for resource localization
            DependencyService.Get<ILocalize>().SetLocale(ci, lang); // set the Thread for locale-aware methods
        }
    }
}
