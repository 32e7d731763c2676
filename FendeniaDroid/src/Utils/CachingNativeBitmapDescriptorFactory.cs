using System.Collections.Concurrent;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Android.Factories;
using AndroidBitmapDescriptor = Android.Gms.Maps.Model.BitmapDescriptor;

namespace Fendenia.Droid.Utils
{
    /// <summary>
    /// Pin images made once per descriptor id and reused, so many pins with the same icon share
    /// one native bitmap.
    /// </summary>
    public class CachingNativeBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
        private readonly ConcurrentDictionary<string, AndroidBitmapDescriptor> cache = new ConcurrentDictionary<string, AndroidBitmapDescriptor>();

        public AndroidBitmapDescriptor ToNative(BitmapDescriptor descriptor)
        {
            var factory = DefaultBitmapDescriptorFactory.Instance;

            if (string.IsNullOrEmpty(descriptor.Id))
                return factory.ToNative(descriptor);

            return cache.GetOrAdd(descriptor.Id, _ => factory.ToNative(descriptor));
        }
    }
}
