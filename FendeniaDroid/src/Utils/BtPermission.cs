/*
 * Describes the Bluetooth permission set to Xamarin.Essentials as the runtime permissions
 * BluetoothScan and BluetoothConnect, and short-circuits the status check on older Android
 * versions; the base class's request and check logic work from the RequiredPermissions array.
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
    public class BtPermission : Xamarin.Essentials.Permissions.BasePlatformPermission, IBtPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                List<(string androidPermission, bool isRuntime)> results = new List<(string androidPermission, bool isRuntime)>();
                results.Add((global::Android.Manifest.Permission.BluetoothScan, true));
                results.Add((global::Android.Manifest.Permission.BluetoothConnect, true));
                return results.ToArray();
            }
        }

        public override Task<PermissionStatus> CheckStatusAsync()
        {
            // BuildVersionCodes.R is API level 30, so every device on that level or below gets
            // Granted without any system query or prompt.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.R) // up to Android 11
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
