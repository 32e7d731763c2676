// Stand-in for Xamarin.Forms.GoogleMaps (namespace Xamarin.Forms.GoogleMaps): positions, distances
// and map spans, with the library's clamping and earth-size arithmetic.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>
    /// Unlike the library's Position, there is no == or != operator; Equals falls back to the
    /// default struct comparison of both fields.
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// The library's Distance also offers miles, FromKilometers and FromMiles; this one has only
    /// metres and kilometres.
    /// </summary>
    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000.0;

        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public sealed class MapSpan
    {
        internal const double EarthCircumferenceKm = 6371 * 2 * Math.PI;
        const double MinimumRangeDegrees = 0.001 / EarthCircumferenceKm * 360; // 1 meter

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, MinimumRangeDegrees), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, MinimumRangeDegrees), 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        // Half the shorter side of the span.
        public Distance Radius
        {
            get
            {
                double latKm = EarthCircumferenceKm * LatitudeDegrees / 360;
                double lonKm = LatitudeCircumferenceKm(Center) * LongitudeDegrees / 360;
                return new Distance(1000 * Math.Min(latKm, lonKm) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center,
                2 * radius.Kilometers / EarthCircumferenceKm * 360,
                2 * radius.Kilometers / LatitudeCircumferenceKm(center) * 360);
        }

        // The box around the positions, widened by the given degrees on each side.
        public static MapSpan FromPositions(IEnumerable<Position> positions, double latitudePadding, double longitudePadding)
        {
            double minLat = double.MaxValue, minLon = double.MaxValue;
            double maxLat = double.MinValue, maxLon = double.MinValue;
            foreach (var p in positions)
            {
                minLat = Math.Min(minLat, p.Latitude);
                minLon = Math.Min(minLon, p.Longitude);
                maxLat = Math.Max(maxLat, p.Latitude);
                maxLon = Math.Max(maxLon, p.Longitude);
            }
            return new MapSpan(new Position((minLat + maxLat) / 2, (minLon + maxLon) / 2),
                maxLat - minLat + 2 * latitudePadding, maxLon - minLon + 2 * longitudePadding);
        }

        static double LatitudeCircumferenceKm(Position position)
        {
            return EarthCircumferenceKm * Math.Cos(position.Latitude * Math.PI / 180.0);
        }
    }
}
