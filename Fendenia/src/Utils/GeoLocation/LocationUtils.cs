/*
 * Reads the device's last known location in the background, keeps it as the current position when
 * its coordinates pass the checks, and offers those checks for Essentials locations and map
 * positions.
 */
using System;
using System.Threading.Tasks;
using Fendenia.Utils.Command;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace Fendenia.Utils.GeoLocation
{
    public static class LocationUtils
    {
        private const string TAG = "LocationUtils";

        /// <summary>
        /// Stores the device's last known location as the current position, without waiting.
        /// </summary>
        public static void SaveLastKnownLocation()
        {
            // Returns at once; SaveLastKnown catches and logs its own errors, so nothing reaches
            // the caller.
            SaveLastKnown().SafeFireAndForget();
        }

        private static async Task SaveLastKnown()
        {
            try
            {
                Location loc = await Geolocation.GetLastKnownLocationAsync();
                // A null location, an out-of-range one or 0,0 leaves the stored position
                // unchanged.
                if (IsLocationValid(loc))
                {
                    // Coordinates are narrowed to float, and a missing accuracy is stored as 0.
                    Globals.CurrentPositionSet((float)loc.Latitude, (float)loc.Longitude, (float)(loc.Accuracy ?? 0));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SaveLastKnownLocation", ex.ToString());
            }
        }

        public static bool IsLocationValid(Location loc)
        {
            return loc != null && IsValid(loc.Latitude, loc.Longitude);
        }

        public static bool IsPositionValid(Position pos)
        {
            return IsValid(pos.Latitude, pos.Longitude);
        }

        /// <summary>
        /// Bounds are inclusive: latitude 90 with longitude -180 passes, and 0,5 passes because
        /// only both zero fails.
        /// </summary>
        private static bool IsValid(double lat, double lon)
        {
            // 0,0 is what an unset position reads.
            return lat >= -90 && lat <= 90 && lon >= -180 && lon <= 180 && !(lat == 0 && lon == 0);
        }
    }
}
