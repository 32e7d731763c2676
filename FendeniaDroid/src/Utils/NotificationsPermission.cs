/*
 * Describes the notification permission to Xamarin.Essentials with PostNotifications as its single
 * runtime permission, reporting it as granted before Android 13 and deferring to the base class
 * check from then on.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Android.Net;
using Android.OS;
using Android.Provider;
using Fendenia.Utils;

namespace Fendenia.Droid.Utils
{
    public class NotificationsPermission : Xamarin.Essentials.Permissions.BasePlatformPermission, INotificationsPermission
    {
        private const string TAG = nameof(NotificationsPermission);

        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                List<(string androidPermission, bool isRuntime)> results = new List<(string androidPermission, bool isRuntime)>();
                results.Add((global::Android.Manifest.Permission.PostNotifications, true));
                return results.ToArray();
            }
        }

        public override Task<PermissionStatus> CheckStatusAsync()
        {
            // Tiramisu is API level 33; the comparison is strict, so level 32 and below get
            // Granted while 33 itself goes through the system check.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu) // under Android 13
            {
                return Task.Run(() =>
                {
                    return PermissionStatus.Granted;
                });
            }

            return base.CheckStatusAsync();
        }

    }
}
