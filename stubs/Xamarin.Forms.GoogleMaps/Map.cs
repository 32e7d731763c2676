// Stand-in for Xamarin.Forms.GoogleMaps (namespace Xamarin.Forms.GoogleMaps): the map view. Nothing
// is drawn; it keeps pins, selection and camera, and the phone host feeds it taps through
// SendPinClicked / SendMapClicked, as the Android renderer does with the native map's callbacks.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty IsTrafficEnabledProperty =
            BindableProperty.Create(nameof(IsTrafficEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty SelectedPinProperty =
            BindableProperty.Create(nameof(SelectedPin), typeof(Pin), typeof(Map), default(Pin), BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Map)b).SelectedPinChanged?.Invoke(b, new SelectedPinChangedEventArgs((Pin)n)));

        readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();

        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<SelectedPinChangedEventArgs> SelectedPinChanged;
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;
        public event EventHandler<InfoWindowLongClickedEventArgs> InfoWindowLongClicked;

        public Map()
        {
            VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;
            _pins.CollectionChanged += PinsOnCollectionChanged;
            // Rome, as the library's default camera.
            MoveToRegion(new MapSpan(new Position(41.890202, 12.492049), 0.1, 0.1), false);
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public bool IsTrafficEnabled
        {
            get => (bool)GetValue(IsTrafficEnabledProperty);
            set => SetValue(IsTrafficEnabledProperty, value);
        }

        public Pin SelectedPin
        {
            get => (Pin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        public IList<Pin> Pins => _pins;

        public UiSettings UiSettings { get; } = new UiSettings();

        public CameraPosition CameraPosition { get; private set; }

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            if (mapSpan == null)
                throw new ArgumentNullException(nameof(mapSpan));
            // Zoom level z shows 360 / 2^z degrees across, taken on the span's shorter side.
            double sideDegrees = 2 * mapSpan.Radius.Kilometers / MapSpan.EarthCircumferenceKm * 360;
            double zoom = Math.Min(Math.Max(Math.Log(360 / sideDegrees, 2), 2), 21);
            OnPropertyChanging(nameof(CameraPosition));
            CameraPosition = new CameraPosition(mapSpan.Center, zoom);
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(CameraPosition));
            OnPropertyChanged(nameof(VisibleRegion));
        }

        // Host hook: the user taps a pin. Unless a handler sets Handled, the map selects it.
        public bool SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            if (!args.Handled)
                SelectedPin = pin;
            return args.Handled;
        }

        // Host hook: the user taps the map away from pins; an open info window closes.
        public void SendMapClicked(Position point)
        {
            SelectedPin = null;
            MapClicked?.Invoke(this, new MapClickedEventArgs(point));
        }

        void PinsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Cast<Pin>().Any(pin => pin.Label == null))
                throw new ArgumentException("Pin must have a Label to be added to a map");
        }
    }
}
