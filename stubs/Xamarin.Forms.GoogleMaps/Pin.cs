// Stand-in for Xamarin.Forms.GoogleMaps (namespace Xamarin.Forms.GoogleMaps): map types, pins and
// the descriptors of their icons.
using System;
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
        None
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public sealed class Pin
    {
        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }

        public BitmapDescriptor Icon { get; set; }

        public bool IsVisible { get; set; } = true;

        public Point InfoWindowAnchor { get; set; } = new Point(0.5, 0);

        public object Tag { get; set; }
    }

    public enum BitmapDescriptorType
    {
        Bundle,
        Stream
    }

    // What a pin icon is made from; the platform side turns it into a native bitmap.
    public sealed class BitmapDescriptor
    {
        byte[] _bytes;

        BitmapDescriptor()
        {
        }

        // Key for caching factories: the bundle name, or the id given with a stream (may be null).
        public string Id { get; private set; }

        public BitmapDescriptorType Type { get; private set; }

        public string BundleName { get; private set; }

        // The stream's bytes, kept at creation; each get gives a new stream from the start.
        public Stream Stream => _bytes == null ? null : new MemoryStream(_bytes, false);

        internal static BitmapDescriptor FromBundle(string bundleName, string id)
        {
            return new BitmapDescriptor { Id = id, Type = BitmapDescriptorType.Bundle, BundleName = bundleName };
        }

        internal static BitmapDescriptor FromStream(Stream stream, string id)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new BitmapDescriptor { Id = id, Type = BitmapDescriptorType.Stream, _bytes = copy.ToArray() };
        }
    }

    public static class BitmapDescriptorFactory
    {
        // Never null: a missing bundle image only shows when the platform draws the pin.
        public static BitmapDescriptor FromBundle(string bundleName)
        {
            return BitmapDescriptor.FromBundle(bundleName, bundleName);
        }

        public static BitmapDescriptor FromStream(Stream stream, string id = null)
        {
            return BitmapDescriptor.FromStream(stream, id);
        }
    }
}
