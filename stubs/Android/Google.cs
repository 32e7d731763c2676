// Stand-in for Firebase Cloud Messaging, Analytics and Crashlytics, Play services ads and maps
// model, and the Android part of Xamarin.Forms.GoogleMaps. Analytics events are kept for the
// phone host; push messages come from the host, which creates the messaging service and calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        // Host hook: a message carrying this data payload.
        public RemoteMessage(IDictionary<string, string> data) { Data = new Dictionary<string, string>(data); }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics s_instance = new FirebaseAnalytics();
        static readonly List<(string Name, Bundle Parameters)> s_events = new List<(string, Bundle)>();

        FirebaseAnalytics() { }

        public static FirebaseAnalytics GetInstance(Context context) => s_instance;

        public void LogEvent(string name, Bundle parameters)
        {
            lock (s_events)
                s_events.Add((name, new Bundle(parameters)));
        }

        public void SetUserProperty(string name, string value) { }

        // Host hook: events logged so far (oldest first).
        public static IReadOnlyList<(string Name, Bundle Parameters)> LoggedEvents { get { lock (s_events) return s_events.ToList(); } }
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        FirebaseCrashlytics() { }

        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public void RecordException(Java.Lang.Throwable throwable) { }
    }
}

namespace Android.Gms.Ads
{
    public sealed class AdSize : Java.Lang.Object
    {
        public static readonly AdSize SmartBanner = new AdSize();
        AdSize() { }
    }

    public class AdRequest : Java.Lang.Object
    {
        AdRequest() { }

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    // No ads are served here: the view keeps its settings and the request it was given.
    public class AdView : Android.Views.ViewGroup
    {
        public AdView(Context context) : base(context) { }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdRequest LoadedRequest { get; private set; }

        public void LoadAd(AdRequest request) => LoadedRequest = request;
    }
}

namespace Android.Gms.Maps.Model
{
    // A marker image: a bitmap, or an asset name for bundle images.
    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Android.Graphics.Bitmap bitmap, string assetName) => (Bitmap, AssetName) = (bitmap, assetName);

        public Android.Graphics.Bitmap Bitmap { get; }
        public string AssetName { get; }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android.Factories
{
    public interface IBitmapDescriptorFactory
    {
        global::Android.Gms.Maps.Model.BitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor descriptor);
    }

    public sealed class DefaultBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
        public static DefaultBitmapDescriptorFactory Instance { get; } = new DefaultBitmapDescriptorFactory();

        DefaultBitmapDescriptorFactory() { }

        public global::Android.Gms.Maps.Model.BitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor descriptor)
        {
            if (descriptor.Type == Xamarin.Forms.GoogleMaps.BitmapDescriptorType.Bundle)
                return new global::Android.Gms.Maps.Model.BitmapDescriptor(null, descriptor.BundleName);
            using (var stream = descriptor.Stream)
                return new global::Android.Gms.Maps.Model.BitmapDescriptor(global::Android.Graphics.BitmapFactory.DecodeStream(stream), null);
        }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android
{
    public class PlatformConfig
    {
        public Factories.IBitmapDescriptorFactory BitmapDescriptorFactory { get; set; }
    }
}

namespace Xamarin
{
    public static class FormsGoogleMaps
    {
        public static bool IsInitialized { get; private set; }

        // Host hook: the configuration the app passed (its pin image factory).
        public static Xamarin.Forms.GoogleMaps.Android.PlatformConfig Config { get; private set; }

        public static void Init(global::Android.App.Activity activity, Bundle bundle, Xamarin.Forms.GoogleMaps.Android.PlatformConfig config = null)
        {
            Config = config ?? new Xamarin.Forms.GoogleMaps.Android.PlatformConfig();
            Config.BitmapDescriptorFactory ??= Xamarin.Forms.GoogleMaps.Android.Factories.DefaultBitmapDescriptorFactory.Instance;
            IsInitialized = true;
        }
    }
}
