/*
 * Exposes device and app facts, fetched from the platform's ISystemUtils implementation through
 * DependencyService and memoized in static fields. Each getter asks the platform again only while
 * its cached value is still unset: blank for strings, zero for sdkVersion, and zero or negative
 * for appBuildNumber. A platform that returns such a value is therefore queried on every read.
 */
using Xamarin.Forms;

namespace Fendenia.Utils
{
    public class SysUtils
    {
        /// <summary>
        /// Passes through the value SysConstants selected for the current platform.
        /// </summary>
        public static string x_app_guid
        {
            get { return SysConstants.apiGuid; }
        }

        private static string _platform;
        public static string platform
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_platform))
                {
                    _platform = DependencyService.Get<ISystemUtils>().PlatformName;
                }
                return _platform;
            }
        }

        private static string _platformVersion;
        public static string platformVersion
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_platformVersion))
                {
                    _platformVersion =
                        DependencyService.Get<ISystemUtils>().PlatformVersion;
                }
                return _platformVersion;
            }
        }

        private static int _sdkVersion;
        public static int sdkVersion
        {
            get
            {
                // Zero doubles as the not-yet-loaded marker, so a platform reporting zero is asked
                // again on each read.
                if (_sdkVersion == 0)
                {
                    _sdkVersion = DependencyService.Get<ISystemUtils>().SdkVersion;
                }
                return _sdkVersion;
            }
        }

        private static string _deviceUid;
        public static string deviceUid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_deviceUid))
                {
                    _deviceUid = DependencyService.Get<ISystemUtils>().DeviceUid;
                }
                return _deviceUid;
            }
        }

        private static string _appVersion;
        public static string appVersion
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_appVersion))
                {
                    _appVersion =
                        DependencyService.Get<ISystemUtils>().AppVersion;
                }
                return _appVersion;
            }
        }

        private static int _appBuildNumber;
        public static int appBuildNumber
        {
            get
            {
                // Uses <= 0 rather than == 0, so a negative build number from the platform is also
                // treated as not yet loaded.
                if (_appBuildNumber <= 0)
                {
                    _appBuildNumber =
                        DependencyService.Get<ISystemUtils>().AppBuildNumber;
                }
                return _appBuildNumber;
            }
        }
    }
}
