using System;
using System.Threading;
using System.Threading.Tasks;
using Fendenia.Utils.Command;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Fendenia.Utils.GeoLocation
{
    public enum GeoLocatorType
    {
        POI,
        DEGRADO
    }

    /// <summary>
    /// Result of a fix: the location and its precision level (3 high, 2 medium, 1 low).
    /// </summary>
    public class GeoLocatorDoneEventArgs : EventArgs
    {
        public Location loc;
        public float acc;
    }

    /// <summary>
    /// Asks the device for a fresh fix and raises callback on the main thread when it arrives.
    /// No fix, no callback: the caller keeps showing the search and may Stop and Start again.
    /// </summary>
    public class GeoLocator
    {
        private const string TAG = "GeoLocator";
        private const double HIGH_PRECISION_METERS = 20;
        private const double MEDIUM_PRECISION_METERS = 100;

        private readonly GeoLocatorType type;
        private CancellationTokenSource cts;

        public event EventHandler<GeoLocatorDoneEventArgs> callback;

        public GeoLocator(GeoLocatorType type)
        {
            this.type = type;
        }

        public void Start()
        {
            cts = new CancellationTokenSource();
            Locate(cts.Token).SafeFireAndForget();
        }

        public void Stop()
        {
            cts?.Cancel();
            cts = null;
        }

        private async Task Locate(CancellationToken token)
        {
            Location loc = null;
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(30));
                loc = await Geolocation.GetLocationAsync(request, token);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "Locate " + type, ex.ToString());
            }
            if (loc == null || token.IsCancellationRequested)
                return;

            var args = new GeoLocatorDoneEventArgs { loc = loc, acc = PrecisionLevel(loc.Accuracy) };
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!token.IsCancellationRequested)
                    callback?.Invoke(this, args);
            });
        }

        public static int PrecisionLevel(double? accuracyMeters)
        {
            if (accuracyMeters == null)
                return 1;
            if (accuracyMeters.Value <= HIGH_PRECISION_METERS)
                return 3;
            if (accuracyMeters.Value <= MEDIUM_PRECISION_METERS)
                return 2;
            return 1;
        }
    }
}
