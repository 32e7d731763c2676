/*
 * Central place for connection and platform constants. Most properties return the result of
 * StringUtils.Decrypt on a fixed string, recomputed on each read. apiGuid is chosen once, at type
 * initialization, as G_I_P on iOS and G_A_P elsewhere. Setting lets an environment variable
 * override a built-in value.
 */
using System.Security.Cryptography;
using Xamarin.Forms;

namespace Fendenia.Utils
{
    public static class SysConstants
    {
        /// <summary>
        /// A connection setting from the environment (FENDENIA_API_*), else the built-in value.
        /// </summary>
        public static string Setting(string name, string builtIn)
        {
            // A variable that is unset or set to an empty string falls back to builtIn, while
            // whitespace is returned as is.
            string value = System.Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? builtIn : value;
        }

        public static string ApiUrlProtocol
        {
            get { return StringUtils.Decrypt("PgEAQzh/ZFY="); }
        }

        public static string ReleaseType
        {
            get { return StringUtils.Decrypt("BBAYVio2Llk="); }
        }

        private static string G_A_T
        {
            get { return StringUtils.Decrypt(""); }
        }

        private static string G_A_P
        {
            get { return StringUtils.Decrypt("ZTY2cHlxekxvdXF0flwHbRF4HgNoKE9XB3IoKlVZAkk+Li8U"); }
        }

        private static string G_I_T
        {
            get { return StringUtils.Decrypt(""); }
        }

        private static string G_I_P
        {
            get { return StringUtils.Decrypt(""); }
        }

        /// <summary>
        /// Evaluated once when the class initializes, so the platform check and the decryption do
        /// not repeat on later reads.
        /// </summary>
        public static readonly string apiGuid
            = Device.RuntimePlatform == "iOS" ? G_I_P : G_A_P;

        public static string ApiUrl
        {
            get
            {
                return StringUtils.Decrypt("");
            }
        }

        public static string SondaggioUrl
        {
            get
            {
                return "https://survey-prod.example/Step0New.aspx";
            }
        }

        public static string ScanditKey
        {
            get
            {
                // Picks the key by platform on every read, and nothing is cached.
                if (Device.RuntimePlatform == "iOS")
                {
                    return StringUtils.Decrypt("");
                }
                else
                {
                    return StringUtils.Decrypt("");
                }
            }
        }
    }
}
