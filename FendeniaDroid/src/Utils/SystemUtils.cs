using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Fendenia.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.SystemUtils))]
namespace Fendenia.Droid.Utils
{
    /// <summary>
    /// Android side of ISystemUtils. The device uid is the secure android_id, both for the shared
    /// code (DeviceUid) and for the push service (DeviceUidAndroid), so the two always agree.
    /// </summary>
    public class SystemUtils : ISystemUtils
    {
        public static string DeviceUidAndroid
        {
            get
            {
                var context = Android.App.Application.Context;
                return Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId);
            }
        }

        public string PlatformName => "Android";

        public string PlatformVersion => Build.VERSION.Release;

        public int SdkVersion => (int)Build.VERSION.SdkInt;

        public string DeviceUid => DeviceUidAndroid;

        public string AppVersion => GetPackageInfo().VersionName;

        public int AppBuildNumber => (int)GetPackageInfo().LongVersionCode;

        private static PackageInfo GetPackageInfo()
        {
            var context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }
    }
}
