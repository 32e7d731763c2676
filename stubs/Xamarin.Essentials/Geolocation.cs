// Stand-in for Xamarin.Essentials Geolocation: the device position is the one the phone host
// was given (Geolocation.HostLocation).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        private static volatile Location hostLocation;

        // Host hook: the phone's current fix (set Accuracy too: the app reads Accuracy.Value);
        // null = no fix.
        public static Location HostLocation
        {
            get => hostLocation;
            set => hostLocation = value;
        }

        public static Task<Location> GetLastKnownLocationAsync()
        {
            var loc = hostLocation;
            return Task.FromResult(loc == null ? null : new Location(loc));
        }

        public static Task<Location> GetLocationAsync(GeolocationRequest request) =>
            GetLocationAsync(request, CancellationToken.None);

        // A new fix stamped now; null when there is no fix or the request was cancelled.
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            // Neither DesiredAccuracy nor Timeout is read and no permission is checked here,
            // whereas the library's GetLocationAsync ensures LocationWhenInUse is granted,
            // throwing PermissionException otherwise, and uses both request values.
            if (request == null) throw new ArgumentNullException(nameof(request));
            var loc = hostLocation;
            if (loc == null || cancelToken.IsCancellationRequested) return Task.FromResult<Location>(null);
            return Task.FromResult(new Location(loc) { Timestamp = DateTimeOffset.UtcNow });
        }
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
            : this(latitude, longitude, DateTimeOffset.UtcNow)
        {
        }

        public Location(double latitude, double longitude, DateTimeOffset timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
        }

        public Location(Location point)
        {
            if (point == null) throw new ArgumentNullException(nameof(point));
            Latitude = point.Latitude;
            Longitude = point.Longitude;
            Accuracy = point.Accuracy;
            Timestamp = point.Timestamp;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        // Metres; null when the fix carries no accuracy.
        public double? Accuracy { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public override string ToString() =>
            FormattableString.Invariant($"Latitude: {Latitude}, Longitude: {Longitude}, Accuracy: {Accuracy}");
    }

    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
        }

        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; } = GeolocationAccuracy.Default;

        public TimeSpan Timeout { get; set; }
    }
}
