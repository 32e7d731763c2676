// Stand-in for Xamarin.Forms.GoogleMaps (namespace Xamarin.Forms.GoogleMaps): the map's event
// arguments, camera and UI settings.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class PinClickedEventArgs : EventArgs
    {
        internal PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }

        // Set by a handler to stop the map's own selection of the pin.
        public bool Handled { get; set; }
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        internal MapClickedEventArgs(Position point)
        {
            Point = point;
        }

        public Position Point { get; }
    }

    public sealed class SelectedPinChangedEventArgs : EventArgs
    {
        internal SelectedPinChangedEventArgs(Pin selectedPin)
        {
            SelectedPin = selectedPin;
        }

        public Pin SelectedPin { get; }
    }

    public sealed class InfoWindowClickedEventArgs : EventArgs
    {
        internal InfoWindowClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    public sealed class InfoWindowLongClickedEventArgs : EventArgs
    {
        internal InfoWindowLongClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    /// <summary>
    /// The library's CameraPosition also carries Bearing and Tilt; this one keeps only target and
    /// zoom.
    /// </summary>
    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }

        public double Zoom { get; }
    }

    public sealed class UiSettings
    {
        public bool MapToolbarEnabled { get; set; } = true;

        public bool ZoomControlsEnabled { get; set; } = true;

        public bool ZoomGesturesEnabled { get; set; } = true;

        public bool IndoorLevelPickerEnabled { get; set; } = true;

        public bool MyLocationButtonEnabled { get; set; } = true;
    }
}
