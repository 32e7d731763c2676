/*
 * Shows a map of waste points read from the local Realm database. The points are either
 * circular-economy points or collection points, optionally limited to those holding one of a
 * preselected set of bin ids. SetupMap runs BuildMarkers on a background task to turn the matching
 * records into hidden pins, then FilterMarkers re-checks them against the database, publishes them
 * on the UI thread and frames the camera. Tapping a pin fills a sliding details card and may
 * download an HTML info page, whose answer comes back through OnApiCallComplete. A separate
 * web-view modal shows the info page for a single bin. A database-update message clears and
 * rebuilds the whole map.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Frag;
using Fendenia.Models.Db;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.Utils.GeoLocation;
using Fendenia.Utils.MapUtils.DistanceCalculation;
using Fendenia.Utils.PoiUtils;
using Fendenia.ViewModel;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Clustering;
using Xamarin.Forms.Xaml;
using Fendenia.Models.Pois;
using Fendenia.Utils.Localization;
using Fendenia.Renderers;
using Fendenia.Resx;

namespace Fendenia.Views
{
    public partial class MappaPoi : BaseContentPage, IApiCallback
    {
        private const string TAG = "MappaPoi";
        /// <summary>
        /// Chooses which records BuildMarkers loads: green eco points, ordinary collection points,
        /// or, for any other value, nothing.
        /// </summary>
        private MappeHome.TabMappeType poisType;

        private MapsVM currentBC;
        /// <summary>
        /// Bin ids a point must contain at least one of to get a pin; null means no bin filter at
        /// all.
        /// </summary>
        private HashSet<int> preSelFilterBins;
        /// <summary>
        /// The default page shows collection points with no bin filter.
        /// </summary>
        public MappaPoi() : this(MappeHome.TabMappeType.PUNTI_RACCOLTA, null) { }

        private Pin selectedPin = null;

        /// <summary>
        /// True while SetupMap is building and filtering, so a "PoisUpdated" message arriving
        /// meanwhile does not start a second rebuild.
        /// </summary>
        private bool mapUpdating = false;
        private bool buildMarkersRunning = false;
        private bool filterMarkerRunning = false;
        /// <summary>
        /// Token source for the current build; SetupMap and NavBack cancel it, and the marker loops
        /// stop at their next ThrowIfCancellationRequested.
        /// </summary>
        CancellationTokenSource cts;

        /// <summary>
        /// Camera state saved when the page disappears and re-applied on reappearing; currMapZoom
        /// holds span degrees from DegFromZoom, not a zoom level.
        /// </summary>
        private bool currViewValid = false;
        private Position currMapCenter;
        private double currMapZoom;

        /// <summary>
        /// Supplies pin icons by icon key, both when pins are built and when a deselected pin gets
        /// its normal icon back; it is emptied on a database update.
        /// </summary>
        private PoiIconsCacheManager poiIconsCache = new PoiIconsCacheManager();
        /// <summary>
        /// Pins produced by BuildMarkers on a worker thread and read by FilterMarkers; they only
        /// reach the map through FilterMarkers.
        /// </summary>
        private List<Pin> mapPins = new List<Pin>();
        public MappaPoi(MappeHome.TabMappeType poisType, HashSet<int> preSelFilterBins)
        {
            this.poisType = poisType;
            this.preSelFilterBins = preSelFilterBins;

            // The named XAML elements used below (map, schedaPuntoMappa, webview, modal container)
            // exist only after this call.
            InitializeComponent();

            // The details view model is created here, so the card commands below can be attached
            // to it.
            this.currentBC = new MapsVM();
            this.currentBC.PoiDetailsBC = new MapsPoiDetailsVM();

            BindingContext = this.currentBC;

            // init map
            InitMap();

            // nascondo dettaglio poi
            schedaPuntoMappa.TranslationY = ScreenUtils.DeviceHeight - 120;
            schedaPuntoMappa.IsVisible = false;

            this.currentBC.PoiDetailsBC.OpenPoiDetailsCmd = new Command((_) =>
            {
                ShowDetailsPreview();
            });

            this.currentBC.PoiDetailsBC.ExpandPoiDetailsCmd = new Command((_) =>
            {
                ExpandDetailsView();
            });

            this.currentBC.PoiDetailsBC.ClosePoiDetailsCmd = new Command((_) =>
            {
                this.CloseDetailsViewAsync().ConfigureAwait(false);
            });

            // The command is disabled while the page view model is busy, the same flag NavBack
            // uses to reject a second back navigation.
            this.currentBC.BackCmd = new AsyncCommand(NavBack, (_) => !this.currentBC.IsBusy);

            // Centring and marker loading are started without being awaited, so they run side by
            // side and the constructor returns at once.
            this.CenterMap().SafeFireAndForget();

            var webviewVM = new WebViewVM();
            // Closing the bin modal is disabled while CloseInfoModalViewAsync is animating,
            // because that method sets the web-view model's IsBusy.
            webviewVM.CloseCmd = new AsyncCommand(CloseInfoModalViewAsync, (_) => !webviewVM.IsBusy);
            this.webview.BindingContext = webviewVM;

            this.SetupMap().SafeFireAndForget();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            this.RestoreCurrLocation().SafeFireAndForget();

            // The "PoisUpdating" and "PoisNotUpdated" handlers do nothing. They are subscribed so
            // that all three messages are paired with the unsubscriptions in OnDisappearing.
            MessagingCenter.Subscribe<string, int>("Messaging", "PoisUpdating", (sender, arg) =>
            {
            });

            MessagingCenter.Subscribe<string, int>("Messaging", "PoisUpdated", (sender, arg) =>
            {
                // A database update closes and clears the card, drops the pins and cached icons,
                // and rebuilds from scratch. The rebuild is skipped if a build is already running.
                if (!this.mapUpdating)
                {
                    this.CloseDetailsViewAsync().ConfigureAwait(false);
                    this.PoiDetailsClear();

                    this.ClearMap();
                    this.poiIconsCache.ClearCache();

                    this.SetupMap().SafeFireAndForget();
                }
            });

            MessagingCenter.Subscribe<string, int>("Messaging", "PoisNotUpdated", (sender, arg) =>
            {
            });

            // Requests a refresh of the point data when the cache has expired; completion is
            // expected back as one of the messages above.
            PoiCacheManager.GetInstance().UpdateIfExpired();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<string, int>("Messaging", "PoisUpdating");
            MessagingCenter.Unsubscribe<string, int>("Messaging", "PoisUpdated");
            MessagingCenter.Unsubscribe<string, int>("Messaging", "PoisNotUpdated");

            // Saving the camera here lets RestoreCurrLocation put the map back where it was when
            // the page is shown again.
            this.SaveCurrLocation();
        }

        /// <summary>
        /// Hardware back closes the topmost layer first: the bin modal, then the details card, and
        /// only then leaves the page.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (this.modalwebview_cnt.IsVisible)
            {
                this.CloseInfoModalViewAsync().SafeFireAndForget();
            }
            else if (this.schedaPuntoMappa.IsVisible)
            {
                this.CloseDetailsViewAsync().SafeFireAndForget();
            }
            else
            {
                this.NavBack().SafeFireAndForget();
            }
        }

        private async Task NavBack()
        {
            if (this.currentBC.IsBusy) return;
            this.currentBC.IsBusy = true;

            // Stops any marker build still running, so it does not keep working after the page is
            // popped.
            cts?.Cancel();

            this.ClearMap();
            await this.Navigation.PopAsync(false);

            this.currentBC.IsBusy = false;
        }

        private void EnableCurrLocation(bool enable)
        {
            this.CurrLocFrame.IsEnabled = enable;
            this.CurrLocFrame.IsVisible = enable;
        }

        /// <summary>
        /// The frame is ignored while the page or its view model is busy, or while location is
        /// disabled by CenterMap. IsBusy is cleared right after the location task is started.
        /// </summary>
        void CurrLocTapped(object sender, EventArgs e)
        {
            if (this.IsBusy) return;
            if (this.currentBC.IsBusy || !this.CurrLocFrame.IsEnabled)
            {
                return;
            }
            this.IsBusy = true;
            this.ZoomToCurrLocation().SafeFireAndForget();
            this.IsBusy = false;
        }

        private async Task ZoomToCurrLocation()
        {
            var currLoc = await this.GetCurrentLocation();
            if (currLoc == null)
            {
                return;
            }

            Position pos = new Position(currLoc.Latitude, currLoc.Longitude);
            // The zoom is truncated to an integer before conversion. For example, at zoom 14.7 the
            // span is DegFromZoom(14), about 0.022 degrees, centred on the device location.
            var zoom = (int)this.map.CameraPosition.Zoom;
            var deg = DegFromZoom(zoom);
            var span = new MapSpan(pos, deg, deg);

            this.map.MoveToRegion(span);
        }

        private void SaveCurrLocation()
        {
            currMapCenter = this.map.CameraPosition.Target;

            // Stores the span in degrees derived from the truncated zoom; RestoreCurrLocation
            // passes it straight to MapSpan as both latitude and longitude degrees.
            currMapZoom = DegFromZoom((int)this.map.CameraPosition.Zoom);

            currViewValid = true;
        }

        private async Task RestoreCurrLocation()
        {
            if (currViewValid)
            {
                // Waits one second before moving the camera, and does nothing on the first
                // appearance because no view has been saved yet.
                await Task.Delay(1000);

                var span = new MapSpan(currMapCenter, currMapZoom, currMapZoom);

                this.map.MoveToRegion(span);
            }
        }
        private void InitMap()
        {
            this.selectedPin = null;

            this.map.Pins.Clear();
            this.map.MapType = MapType.Street;
            this.map.IsTrafficEnabled = false;
            this.map.UiSettings.MapToolbarEnabled = false;
            this.map.UiSettings.ZoomControlsEnabled = false;
            this.map.UiSettings.ZoomGesturesEnabled = true;
            this.map.UiSettings.IndoorLevelPickerEnabled = true;

            // Points are grouped with a grid-based clustering algorithm. All seven bucket
            // thresholds, from 3 up to 1000 points, use the same colour, so bucket size does not
            // change the cluster colour.
            ClusterOptions options = map.ClusterOptions;
            options.Algorithm = ClusterAlgorithm.GridBased;
            options.EnableBuckets = true;
            Dictionary<int, Color> buckets = new Dictionary<int, Color>();
            buckets.Add(3, Color.FromHex("#61AD8A"));
            buckets.Add(5, Color.FromHex("#61AD8A"));
            buckets.Add(10, Color.FromHex("#61AD8A"));
            buckets.Add(50, Color.FromHex("#61AD8A"));
            buckets.Add(100, Color.FromHex("#61AD8A"));
            buckets.Add(200, Color.FromHex("#61AD8A"));
            buckets.Add(1000, Color.FromHex("#61AD8A"));
            options.SetBuckets(buckets);
            map.ClusterOptions = options;

            // Attached once from the constructor; a pin tap selects and shows a point, while a tap
            // on empty map deselects it and closes the card.
            this.map.PinClicked += MapPinClicked;
            this.map.MapClicked += MapClicked;
        }
        private async Task SetupMap()
        {
            // controllo l'accesso dopo aver verificato il lock, in modo
            // da non avere 2 esecuzioni in wait
            if (Monitor.TryEnter(this))
            {
                try
                {
                    if (!this.mapUpdating)
                    {
                        this.mapUpdating = true;

                        // Cancels the previous build's token before creating a new one, so a stale
                        // build cannot keep adding pins.
                        cts?.Cancel();
                        cts = new CancellationTokenSource();

                        // Filtering must follow building, because FilterMarkers reads the mapPins
                        // list that BuildMarkers fills.
                        await BuildMarkers(cts.Token);
                        await FilterMarkers(true, cts.Token);

                        this.mapUpdating = false;
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        private void ClearMap()
        {
            this.selectedPin = null;
            this.map.SelectedPin = null;
            this.map.Pins.Clear();
        }

        /// <summary>
        /// Picks the starting camera centre. The device position is used only if permission is
        /// already granted, a valid fix is obtained, and it lies within 5 km of the municipality
        /// centre. In every other case the municipality centre is used.
        /// </summary>
        private async Task CenterMap()
        {
            var mun = RlmMunicipality.GetMunicipality();

            Position chosenPos;
            if (await this.HasCurrentLocationPermission())
            {
                var loc = await this.GetCurrentLocation();
                if (loc != null && LocationUtils.IsLocationValid(loc))
                {
                    this.map.MyLocationEnabled = true;
                    this.EnableCurrLocation(true);

                    // Example: a device 12 km from the municipality centre still gets the map
                    // centred on the municipality, although the location button is enabled.
                    if (GeoCodeCalc.CalcDistanceKm(mun.centerLat, mun.centerLon, loc.Latitude, loc.Longitude) > 5)
                    {
                        chosenPos = new Position(mun.centerLat, mun.centerLon);
                    }
                    else
                    {
                        chosenPos = new Position(loc.Latitude, loc.Longitude);
                    }
                }
                else
                {
                    chosenPos = new Position(mun.centerLat, mun.centerLon);
                }
            }
            else
            {
                // Without permission, both the map's own location dot and the location button are
                // turned off.
                this.map.MyLocationEnabled = false;
                this.EnableCurrLocation(false);

                chosenPos = new Position(mun.centerLat, mun.centerLon);
            }

            if (LocationUtils.IsPositionValid(chosenPos))
            {
                // Zoom 9 gives 360 / 512, about 0.70 degrees, for both span axes.
                var deg = DegFromZoom(9);
                var span = new MapSpan(chosenPos, deg, deg);
                this.map.MoveToRegion(span);
            }
        }
        private async Task BuildMarkers(CancellationToken token)
        {
            // A build already in progress makes a second call return at once, before any task is
            // started.
            if (buildMarkersRunning) return;
            buildMarkersRunning = true;
            await Task.Run(() =>
            {
                try
                {
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    IRealmCollection<RlmPoi> poiCollection = null;
                    Realm realm = RlmDb.getInstance();
                    // Only the two known tab types load records. Any other type returns before
                    // mapPins is cleared, so the previous pins stay in place.
                    if (poisType == MappeHome.TabMappeType.PUNTI_ECONOMIA_CIRCOLARE)
                    {
                        poiCollection = realm.All<RlmPoi>()
                            .Where(p => p.isGreenEcoPoint == true)
                            .AsRealmCollection();
                    }
                    else if (poisType == MappeHome.TabMappeType.PUNTI_RACCOLTA)
                    {
                        poiCollection = realm.All<RlmPoi>()
                            .Where(p => p.isGreenEcoPoint == false)
                            .AsRealmCollection();
                    }
                    else
                    {
                        this.buildMarkersRunning = false;
                        return;
                    }

                    // The list is rebuilt from scratch on every build; there is no incremental
                    // update.
                    mapPins.Clear();
                    foreach (var poi in poiCollection)
                    {
                        token.ThrowIfCancellationRequested();

                        bool found = false;
                        // A point qualifies as soon as one of its bins is in preSelFilterBins, or
                        // immediately when no filter set was given. A point with no bins never
                        // qualifies while a filter is set, and also gets no pin when the filter is
                        // null, because the loop body never runs.
                        foreach (var bin in poi.bins)
                        {
                            token.ThrowIfCancellationRequested();

                            int binId = bin.binId;
                            if (this.preSelFilterBins == null || this.preSelFilterBins.Contains(binId))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            // Pins start hidden and are only made visible by FilterMarkers. The
                            // info window anchor (0.5, 0) is the horizontal centre of the icon's
                            // top edge.
                            var pin = new Pin()
                            {
                                IsVisible = false,
                                InfoWindowAnchor = new Point(0.5, 0),
                                Position = new Position(poi.lat, poi.lon),
                                Label = poi.title,
                                Address = poi.desc,
                                Icon = poiIconsCache.GetIcon(poi.iconKey)
                            };
                            // The tag carries the point id for later database lookups, and the
                            // icon key used to restore the normal icon after deselection.
                            var poiData = new PoiMarkerData();
                            poiData.poiId = poi.poiId;
                            poiData.iconKey = poi.iconKey;
                            pin.Tag = poiData;

                            mapPins.Add(pin);
                        }
                    }

                    stopwatch.Stop();
                }
                catch (Exception e)
                {
                    // Cancellation also arrives here as an exception from
                    // ThrowIfCancellationRequested and is logged, leaving mapPins partially
                    // filled.
                    Logger.Log(Logger.LogSeverity.ERROR, TAG, "BuildMarkers", e.ToString());
                }
                finally
                {
                    this.buildMarkersRunning = false;
                }
            });
        }

        /// <summary>
        /// Keeps only the pins whose point still exists in the database and publishes them on the
        /// UI thread. When zoom is true it also chooses up to ten positions in the municipality's
        /// area for the camera to frame. When zoom is false it clusters the pins instead.
        /// </summary>
        private async Task FilterMarkers(bool zoom, CancellationToken token)
        {
            if (filterMarkerRunning) return;
            filterMarkerRunning = true;

            await Task.Run(() =>
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                try
                {
                    List<Pin> filteredMapPins = new List<Pin>();
                    List<Position> markerPositions = new List<Position>();
                    Realm realm = RlmDb.getInstance();

                    var mun = realm.All<RlmMunicipality>().FirstOrDefault();
                    int areaId;
                    // A municipality with a positive parentId is framed by its parent area;
                    // otherwise by its own id. Only points whose areaId matches count toward the
                    // camera target.
                    if (mun.parentId > 0)
                    {
                        areaId = mun.parentId;
                    }
                    else
                    {
                        areaId = mun.municipalityId;
                    }
                    var centerLat = mun.centerLat;
                    var centerLon = mun.centerLon;

                    // Under 50 pins the check is sequential, and the first ten in-area pins in
                    // list order are taken. From 50 pins up, the work runs in parallel and the ten
                    // in-area pins with the smallest dist are taken.
                    if (mapPins.Count < 50)
                    {
                        foreach (var pin in mapPins)
                        {
                            token.ThrowIfCancellationRequested();

                            var poiData = (PoiMarkerData)pin.Tag;
                            var poi = realm.All<RlmPoi>()
                                .Where(p => p.poiId == poiData.poiId)
                                .FirstOrDefault();
                            if (poi != null)
                            {
                                filteredMapPins.Add(pin);

                                if (poi.areaId == areaId && zoom && markerPositions.Count < 10)
                                {
                                    markerPositions.Add(pin.Position);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Partitioner.Create splits the index range [0, Count) into contiguous
                        // chunks. Each chunk opens its own Realm instance, because Realm instances
                        // are bound to the thread that opened them.
                        var range = Partitioner.Create(0, mapPins.Count);
                        object lk = new object();
                        var pos = new List<MarkerPosition>();
                        Parallel.ForEach(range, (chunkRange) =>
                        {
                            Realm internalRealm = RlmDb.getInstance();
                            
                            List<Pin> chunkFilteredMapPins = new List<Pin>();
                            List<MarkerPosition> chunkMarkerPositions = new List<MarkerPosition>();

                            for (var i = chunkRange.Item1; i < chunkRange.Item2; i++)
                            {
                                token.ThrowIfCancellationRequested();

                                Pin pin = mapPins[i];

                                var poiData = (PoiMarkerData)pin.Tag;
                                var poi = internalRealm.All<RlmPoi>()
                                    .Where(p => p.poiId == poiData.poiId)
                                    .FirstOrDefault();

                                if (poi != null)
                                {
                                chunkFilteredMapPins.Add(pin);

                                    if (poi.areaId == areaId && zoom)
                                    {
                                    MarkerPosition markerPosition = new MarkerPosition();
                                        markerPosition.pos = pin.Position;
                                        markerPosition.dist = poi.dist;
                                    chunkMarkerPositions.Add(markerPosition);
                                }
                            }
                            }

                            // Each chunk's results are merged under a private lock. The order of
                            // filteredMapPins therefore depends on which chunk finishes first.
                            lock (lk)
                            {
                                filteredMapPins.AddRange(chunkFilteredMapPins);
                                if (zoom)
                                {
                                    pos.AddRange(chunkMarkerPositions);
                            }
                            }
                        });
                        // Sorts all in-area candidates by ascending dist and keeps at most ten.
                        // For example, 25 candidates yield the ten with the smallest dist values.
                        markerPositions = pos.OrderBy(p => p.dist).Take(10).Select(p => p.pos).ToList();
                    }

                    // Pins and camera are changed on the main thread, because map UI objects may
                    // only be touched there. The captured lists are read only after the worker
                    // loop has filled them.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            this.map.Pins.Clear();
                            foreach (var pin in filteredMapPins)
                            {
                                // A cancellation at this point stops adding pins, and the
                                // exception is logged by the inner catch.
                                token.ThrowIfCancellationRequested();
                                pin.IsVisible = true;
                                this.map.Pins.Add(pin);
                            }

                            // When zoom is false, pins are clustered and the camera is left alone.
                            // On the zooming path Cluster is not called here.
                            if (!zoom)
                            {
                                this.map.Cluster();
                                return;
                            }

                            // With no in-area pin, the camera goes to the municipality centre at
                            // zoom 14, a span of 360 / 16384, about 0.022 degrees.
                            if (markerPositions.Count == 0)
                            {
                                Position pos = new Position(centerLat, centerLon);
                                var deg = DegFromZoom(14);
                                var span = new MapSpan(pos, deg, deg);
                                this.map.MoveToRegion(span);
                            }
                            else if (markerPositions.Count == 1)
                            {
                                Position pos = markerPositions[0];
                                var deg = DegFromZoom(14);
                                var span = new MapSpan(pos, deg, deg);
                                this.map.MoveToRegion(span);
                            }
                            else
                            {
                                // With two to ten positions, the camera fits their bounding box,
                                // padded by 0.001 degrees on each axis.
                                var span = MapSpan.FromPositions(markerPositions, 0.001, 0.001);

                                this.map.MoveToRegion(span);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log(Logger.LogSeverity.ERROR, TAG, "FilterMarkers", e.ToString());
                            FirebaseExceptionLogger.LogException(e);
                        }
                    });
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.ERROR, TAG, "FilterMarkers", e.ToString());
                    FirebaseExceptionLogger.LogException(e);
                }
                finally
                {
                    filterMarkerRunning = false;
                }

                stopwatch.Stop();
            });
        }

        /// <summary>
        /// One in-area candidate from the parallel path: its map position and the record's dist
        /// value, which decides which ten candidates are kept.
        /// </summary>
        private class MarkerPosition
        {
            public Position pos;
            public float dist;
        }

        private void MapPinClicked(object sender, PinClickedEventArgs e)
        {
            // Marking the event handled stops the map's default pin-click behaviour, so the page's
            // own card is shown instead of the map's info window.
            e.Handled = true;

            if (e == null || null == e.Pin) return;

            var pin = e.Pin;
            // Selecting a new pin swaps it to the selected bitmap and restores the previous pin's
            // icon from the cache by its tag's icon key. Tapping the already selected pin keeps
            // its icon and just reopens the card.
            if (pin != this.selectedPin)
            {
                pin.Icon = BitmapUtils.GetBitmapDescriptor("map_pin_sel");
                if (null != this.selectedPin)
                {
                    var oldPoiData = this.selectedPin.Tag as PoiMarkerData;
                    if(oldPoiData != null)
                    {
                        this.selectedPin.Icon = poiIconsCache.GetIcon(oldPoiData.iconKey);
                    }
                }
                this.selectedPin = e.Pin;
            }

            var poiData = pin.Tag as PoiMarkerData;
            if (null == pin || poiData == null)
            {
                return;
            }

            if (this.currentBC.PoiDetailsBC == null)
            {
                this.currentBC.PoiDetailsBC = new MapsPoiDetailsVM();
            }

            // The point is read fresh from the database by id. A pin whose point has been deleted
            // shows no card.
            var poi = RlmDb.getInstance().All<RlmPoi>()
                .Where(p => p.poiId == poiData.poiId)
                .FirstOrDefault();
            if (poi == null)
            {
                return;
            }

            var name = this.GetType().Name;
            // The analytics event is tagged with this page's runtime type name and the point id.
            FirebaseAnalyticsUtils.Tracker.SendPoiSelectedEvent(name, poi.poiId);

            this.PoiDetailsFill(poi);
            this.ShowDetailsPreview();
        }

        /// <summary>
        /// Tapping empty map restores the selected pin's normal icon, forgets the selection, closes
        /// the card and clears its fields.
        /// </summary>
        private void MapClicked(object sender, MapClickedEventArgs e)
        {
            if (null != this.selectedPin)
            {
                PoiMarkerData oldPoiData = this.selectedPin.Tag as PoiMarkerData;
                if(oldPoiData != null)
                {
                    this.selectedPin.Icon = poiIconsCache.GetIcon(oldPoiData.iconKey);
                }
            }

            this.selectedPin = null;
            this.CloseDetailsViewAsync().ConfigureAwait(false);
            this.PoiDetailsClear();
        }

        private void PoiDetailsFill(RlmPoi poi)
        {
            if (null == poi || this.currentBC.PoiDetailsBC == null) return;

            this.currentBC.PoiDetailsBC.PoiId = poi.poiId;
            // Photo and ExtendedInfo are reset on every fill, so a previous point's content does
            // not linger while the new info page is downloading.
            this.currentBC.PoiDetailsBC.Photo = null;
            this.currentBC.PoiDetailsBC.Title = poi.title;
            this.currentBC.PoiDetailsBC.Desc = poi.desc;
            this.currentBC.PoiDetailsBC.InfoLink = poi.extendedInfo;
            this.currentBC.PoiDetailsBC.ExtendedInfo = null;

            if (!string.IsNullOrWhiteSpace(poi.extendedInfo))
            {
                // The command ignores its parameter and always opens the point's extendedInfo as
                // an absolute URI. It is disabled while the card is busy opening a link.
                this.currentBC.PoiDetailsBC.InfoLinkCmd = new AsyncCommand<Uri>(async u =>
                {
                    await this.OpenDirections(new Uri(poi.extendedInfo, UriKind.Absolute));
                },
                (_) => !this.currentBC.PoiDetailsBC.IsBusy);
            }
            else
            {
                this.currentBC.PoiDetailsBC.InfoLinkCmd = null;
            }

            // Builds a directions query to the point's coordinates. Latitude and longitude use
            // five decimals and invariant culture, so the separator is always a dot, for example
            // 45.12345,9.54321.
            var link = $"https://www.google.com/maps/dir/?api=1&destination={poi.lat.ToString("0.00000", CultureInfo.InvariantCulture)},{poi.lon.ToString("0.00000", CultureInfo.InvariantCulture)}";
            var uri = new Uri(link, UriKind.Absolute);
            this.currentBC.PoiDetailsBC.MapDirectionsCmd = new AsyncCommand<Uri>(async u =>
            {
                await this.OpenDirections(uri);
            },
            (_) => !this.currentBC.PoiDetailsBC.IsBusy);

            var bins = new List<BinVM>();
            foreach (var bin in poi.bins)
            {
                var binvm = new BinVM();
                binvm.BinId = bin.binId;
                binvm.Desc = bin.desc;
                // The stored colour is reinterpreted as an unsigned 32-bit value for the bin view
                // model.
                binvm.ColorUint = (uint)bin.color;
                binvm.Icon = bin.icon;
                // Marks as main the bin whose id equals the point's main bin id. At most one bin
                // matches, unless the point lists the same id twice.
                binvm.IsMain = (bin.binId == poi.binMainId);
                binvm.HasInfoPage = bin.hasInfoPage;


                if (binvm.HasInfoPage)
                {
                    // Only bins with an info page get a command; the others leave InfoCommand
                    // unset.
                    binvm.InfoCommand = new Command<BinVM>(this.OpenInfoModalView);
                }

                bins.Add(binvm);
            }
            this.currentBC.PoiDetailsBC.Bins = bins;

            if (poi.hasInfoPage)
            {
                // The download runs asynchronously, and its answer reaches
                // OnApiCallCompleteInfoPagePoi through the IApiCallback implementation.
                this.GetPoiInfoPage(poi.poiId);
            }
        }

        private async Task OpenDirections(Uri uri)
        {
            // The card's IsBusy flag prevents a second launch while one is pending. It is also the
            // flag that disables the two link commands.
            if (this.currentBC.PoiDetailsBC.IsBusy) return;

            this.currentBC.PoiDetailsBC.IsBusy = true;

            // The URI is opened only if the platform reports that it can handle it; otherwise
            // nothing happens and the flag is simply cleared.
            if (await Launcher.CanOpenAsync(uri))
            {
                await Launcher.OpenAsync(uri);
            }

            this.currentBC.PoiDetailsBC.IsBusy = false;
        }

        private void PoiDetailsClear()
        {
            if (this.currentBC.PoiDetailsBC == null) return;

            // PoiId 0 matches no downloaded answer, so a late info-page reply for the cleared
            // point is discarded by OnApiCallCompleteInfoPagePoi.
            this.currentBC.PoiDetailsBC.PoiId = 0;
            this.currentBC.PoiDetailsBC.Photo = null;
            this.currentBC.PoiDetailsBC.Title = null;
            this.currentBC.PoiDetailsBC.Desc = null;
            this.currentBC.PoiDetailsBC.Bins = null;
            this.currentBC.PoiDetailsBC.InfoLink = null;
            this.currentBC.PoiDetailsBC.ExtendedInfo = null;
            this.currentBC.PoiDetailsBC.MapDirectionsCmd = null;
            this.currentBC.PoiDetailsBC.InfoLinkCmd = null;
        }

        private void GetPoiInfoPage(int poiId)
        {
            // The request names the POI info-page template and the point id. The same template
            // type is read back from the input to route the answer.
            var values = new Hashtable()
            {
                { "PAGE_TEMPLATE_TYPE", ApiInfoPageType.SCHEDA_INFORMATIVA_POI },
                { "POI_ID", poiId },
            };

            InfosDownload.Download(values, this);
        }

        /// <summary>
        /// Routes only info-page answers, by template type, to the point handler or the bin
        /// handler; every other input type is ignored.
        /// </summary>
        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            if (input.GetType() == typeof(ApiInfoPageInput))
            {
                var ip = (ApiInfoPageInput)input;
                if ((ApiInfoPageType)ip.templateType == ApiInfoPageType.SCHEDA_INFORMATIVA_POI)
                {
                    this.OnApiCallCompleteInfoPagePoi(ip, result, (ApiInfoPageOutput)output);
                }
                else if ((ApiInfoPageType)ip.templateType == ApiInfoPageType.SCHEDA_INFORMATIVA_VIRTUAL_BIN)
                {
                    this.OnApiCallCompleteInfoPageBin(ip, result, (ApiInfoPageOutput)output);
                }
            }
        }

        private void OnApiCallCompleteInfoPagePoi(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            // An answer for another point (or for a card cleared to PoiId 0 while the download
            // ran) is dropped instead of being shown on the open card.
            if (input.poiId != this.currentBC.PoiDetailsBC.PoiId)
                return;

            // ExtendedInfo is cleared before the checks, so any failure leaves the card without
            // info content rather than with stale content.
            this.currentBC.PoiDetailsBC.ExtendedInfo = null;

            if (result != HttpStatusCode.OK)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "http error : " + result.ToString());
                return;
            }

            if (null == output)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "output is null");
                return;
            }

            if (string.IsNullOrWhiteSpace(output.content))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "content is null or empty");
                return;
            }

            this.currentBC.PoiDetailsBC.ExtendedInfo = output.content;
        }

        /// <summary>
        /// Unlike the point handler, this one does not compare ids with what is on screen. It shows
        /// an error modal only on an HTTP failure, and fills the web view with the returned HTML
        /// otherwise.
        /// </summary>
        private void OnApiCallCompleteInfoPageBin(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            if (result != HttpStatusCode.OK)
            {
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreInfoPage);
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPageBin", "http error : " + result.ToString());
                return;
            }

            if (null == output)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "output is null");
                return;
            }

            if (string.IsNullOrWhiteSpace(output.content))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "content is null or empty");
                return;
            }

            WebViewVM vm = (WebViewVM)webview.BindingContext;
            if(vm != null)
            {
                vm.HtmlStr = output.content;
            }
        }

        /// <summary>
        /// Starts the bin's info-page download, fills the modal header from the bin, then slides
        /// the modal up. The HTML arrives later through OnApiCallCompleteInfoPageBin.
        /// </summary>
        private void OpenInfoModalView(BinVM bin)
        {
            var webviewVM = (WebViewVM)webview.BindingContext;
            if (bin == null || webview == null)
            {
                return;
            }

            var values = new Hashtable()
            {
                { "PAGE_TEMPLATE_TYPE", ApiInfoPageType.SCHEDA_INFORMATIVA_VIRTUAL_BIN },
                { "BIN_ID", bin.BinId },
            };

            InfosDownload.Download(values, this);

            webviewVM.Title = bin.Desc;
            webviewVM.ColorUint = bin.ColorUint;
            webviewVM.Icon = bin.Icon;

            // The modal starts one screen height below and fully transparent. It then slides to
            // the top and fades the overlay to 60% opacity over 500 ms.
            this.webview.TranslationY = ScreenUtils.DeviceHeight;
            this.modaloverlay.Opacity = 0;

            this.modalwebview_cnt.IsEnabled = true;
            this.modalwebview_cnt.IsVisible = true;

            this.webview.TranslateTo(0, 0, 500, Easing.CubicOut);
            this.modaloverlay.FadeTo(0.6, 500, Easing.CubicOut);
        }

        /// <summary>
        /// A second close while one is animating returns at once, because the first sets the view
        /// model's IsBusy.
        /// </summary>
        private async Task CloseInfoModalViewAsync()
        {
            var webviewVM = (WebViewVM)this.webview.BindingContext;
            if (webviewVM != null)
            {
                if (webviewVM.IsBusy) return;
                webviewVM.IsBusy = true;
            }

            // Slide and fade run together, but only the fade is awaited before the container is
            // hidden.
            this.webview.TranslateTo(0, ScreenUtils.DeviceHeight, 500, Easing.CubicIn).SafeFireAndForget();
            await this.modaloverlay.FadeTo(0, 500, Easing.CubicIn);

            this.modalwebview_cnt.IsVisible = false;
            this.modalwebview_cnt.IsEnabled = false;

            if (webviewVM != null)
            {
                // The HTML is emptied so the next bin's modal does not briefly show this page's
                // content.
                webviewVM.HtmlStr = "";
                webviewVM.IsBusy = false;
            }
        }

        private void ShowDetailsPreview()
        {
            // The card is moved half the screen down, or the screen height minus 400 when half is
            // not over 400. For example, 1000 gives 500 and the map moves up 250; 700 gives 300
            // and the map moves up 150.
            var height = (ScreenUtils.DeviceHeight * 0.5 > 400) ? ScreenUtils.DeviceHeight * 0.5 : ScreenUtils.DeviceHeight - 400;

            var viewMapY = -height / 2;

            this.currentBC.PoiDetailsBC.CornerRadius = 25;
            this.schedaPuntoMappa.IsVisible = true;
            this.schedaPuntoMappa.TranslateTo(0, height, 500, Easing.CubicOut);
            this.map.TranslateTo(0, viewMapY, 500, Easing.CubicOut);
            this.currentBC.PoiDetailsBC.IsExpanded = false;
        }

        /// <summary>
        /// Slides the card off the bottom while moving the map back to its normal offset. The card
        /// is hidden only after its slide finishes. Busy and expanded flags are then reset.
        /// </summary>
        private async Task CloseDetailsViewAsync()
        {
            if (this.currentBC.PoiDetailsBC == null)
            {
                return;
            }

            var height = ScreenUtils.DeviceHeight;

            this.map.TranslateTo(0, 0, 500, Easing.CubicOut).SafeFireAndForget();
            await this.schedaPuntoMappa.TranslateTo(0, height, 500, Easing.CubicIn);
            this.schedaPuntoMappa.IsVisible = false;

            this.currentBC.PoiDetailsBC.IsBusy = false;
            this.currentBC.PoiDetailsBC.IsExpanded = false;
        }

        private void ExpandDetailsView()
        {
            // Moves the card to the top of the page with square corners. The map returns to offset
            // 0 underneath it.
            this.currentBC.PoiDetailsBC.CornerRadius = 0;
            this.schedaPuntoMappa.TranslateTo(0, 0, 500, Easing.CubicOut);
            this.map.TranslateTo(0, 0, 500, Easing.CubicOut);
            this.currentBC.PoiDetailsBC.IsExpanded = true;
        }

        public void ResetViewLayout_END() { }
        public void Animation_END(Func<bool> _callback = null) { }

        /// <summary>
        /// Only checks the "when in use" location permission and never asks for it. An exception
        /// counts as not granted.
        /// </summary>
        async Task<bool> HasCurrentLocationPermission()
        {
            try
            {
                if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "HasCurrentLocationPermission", e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }
            return false;
        }

        async Task<Location> GetCurrentLocation()
        {
            Location loc = null;
            try
            {
                // Medium accuracy with a 30-second timeout. Any failure, including a denied
                // permission or a timeout, is logged and yields null.
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(30));
                loc = await Geolocation.GetLocationAsync(request);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GetCurrentLocation", e.ToString());
            }
            return loc;
        }

        private double DegFromZoom(int zoomLevel)
        {
            // Converts a zoom level to the span in degrees it shows: 360 / 2^zoom. For example,
            // zoom 9 gives 0.703 and zoom 14 gives about 0.022.
            var n = Math.Pow(2, zoomLevel);
            return 360 / n;
        }
    }
}
