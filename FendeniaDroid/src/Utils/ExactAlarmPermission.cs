/*
 * Describes exact-alarm scheduling as a permission to Xamarin.Essentials, listing
 * ScheduleExactAlarm as its single runtime permission, and reports it as granted on older Android
 * versions; otherwise the base class checks the listed permission.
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
    public class ExactAlarmPermission : Xamarin.Essentials.Permissions.BasePlatformPermission, IExactAlarmPermission
    {
        private const string TAG = nameof(ExactAlarmPermission);

        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                List<(string androidPermission, bool isRuntime)> results = new List<(string androidPermission, bool isRuntime)>();
                results.Add((global::Android.Manifest.Permission.ScheduleExactAlarm, true));
                return results.ToArray();
            }
        }

        public override Task<PermissionStatus> CheckStatusAsync()
        {
            // BuildVersionCodes.S is API level 31, so devices on 31 or below resolve to Granted
            // from a thread-pool task without consulting the system.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.S) // up to Android 12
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
