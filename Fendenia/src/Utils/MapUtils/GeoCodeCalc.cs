/*
 * Computes the great-circle distance in kilometres between two points given in degrees, on a
 * sphere of the mean Earth radius.
 */
using System;

namespace Fendenia.Utils.MapUtils.DistanceCalculation
{
    /// <summary>
    /// Great-circle distance between two coordinates (haversine).
    /// </summary>
    public static class GeoCodeCalc
    {
        private const double EarthRadiusInKilometers = 6371.0;

        public static double CalcDistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = ToRadian(lat2 - lat1);
            double dLon = ToRadian(lon2 - lon1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Atan2 of sqrt(a) and sqrt(1-a) gives half the central angle; for two points one
            // degree of latitude apart the result is about 111.2 km.
            return EarthRadiusInKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadian(double deg)
        {
            return deg * Math.PI / 180.0;
        }
    }
}
