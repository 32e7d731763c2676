/*
 * Reports whether device location services are on and opens the system screen for turning them on,
 * for shared code that reaches this class through DependencyService.
 */
using Android.Content;
using Android.Locations;
using AndroidX.Core.Location;
using Fendenia.Utils.GeoLocation;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.GeoLocationUtils))]
namespace Fendenia.Droid.Utils
{
    public class GeoLocationUtils : IGeoLocationUtils
    {
        public bool IsGeoLocationEnabled()
        {
            // A null LocationManager counts as location disabled rather than as an error, and
            // LocationManagerCompat runs the check across Android versions.
            var manager = (LocationManager)Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext.GetSystemService(Context.LocationService);
            if (manager == null)
            {
                return false;
            }
            return LocationManagerCompat.IsLocationEnabled(manager);
        }

        public void OpenGeoLocationSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }
    }
}
