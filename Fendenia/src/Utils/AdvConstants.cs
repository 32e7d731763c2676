/*
 * Chooses AdMob identifiers by the running platform, reading Device.RuntimePlatform again on every
 * property access instead of caching a result.
 */
using Xamarin.Forms;

namespace Fendenia.Utils
{
    public static class AdvConstants
    {
        public static string AppId
        {
            get
            {
                // iOS and any platform other than Android get the same id, so only Android
                // receives a distinct app id.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return "ADMOB_TEST_APP_ID";
                    case Device.Android:
                        return "ADMOB_APP_ID";
                    default:
                        return "ADMOB_TEST_APP_ID";
                }
            }
        }

        public static string BannerId
        {
            get
            {
                // All three branches return the same string, so the banner id does not vary by
                // platform.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return "ADMOB_BANNER_ID";
                    case Device.Android:
                        return "ADMOB_BANNER_ID";
                    default:
                        return "ADMOB_BANNER_ID";
                }
            }
        }
    }
}
