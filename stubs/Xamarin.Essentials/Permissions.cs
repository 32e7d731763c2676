// Stand-in for Xamarin.Essentials Permissions: every permission counts as granted on this
// machine; BasePlatformPermission keeps the overridable shape the Android head subclasses.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Granted = 3
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePlatformPermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePlatformPermission, new() =>
            new TPermission().RequestAsync();

        public class BasePlatformPermission
        {
            // The Android manifest permissions this permission stands for.
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new (string, bool)[0];

            public virtual Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(PermissionStatus.Granted);

            /// <summary>
            /// The library's RequestAsync asks Android for the runtime entries of
            /// RequiredPermissions and can return Denied; this one never reads them.
            /// </summary>
            public virtual Task<PermissionStatus> RequestAsync() =>
                Task.FromResult(PermissionStatus.Granted);
        }

        public class Camera : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.CAMERA", true) };
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[]
                {
                    ("android.permission.ACCESS_COARSE_LOCATION", true),
                    ("android.permission.ACCESS_FINE_LOCATION", true)
                };
        }
    }
}
