// Stand-in for Xamarin.Essentials Platform (Android part). Android types are taken as object /
// System.Array so this assembly needs no Android API.
using System;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // The activity last passed to Init.
        public static object CurrentActivity { get; private set; }

        public static void Init(object activity, object bundle)
        {
            CurrentActivity = activity ?? throw new ArgumentNullException(nameof(activity));
        }

        // Permissions are granted at once here, so there is no pending request to complete.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }
    }
}
