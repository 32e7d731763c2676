/*
 * Shows points of interest from the local Realm database as clustered map pins, split into two
 * tabs, with a bin-type filter panel, a sliding details card and an HTML info modal. Loading runs
 * in two stages. BuildMarkers creates hidden pins and one filter entry per distinct bin for the
 * active tab. FilterMarkers then keeps the pins matching the selected filters, puts them on the
 * map on the main thread and moves the camera. The flags mapUpdating, buildMarkersRunning and
 * filterMarkerRunning, together with the shared cts, let a tab switch, filter change or data
 * refresh cancel work still in progress, while IsBusy flags on the view models keep panel
 * animations from overlapping.
 */
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Components;
using Fendenia.Frag;
using Fendenia.Models.Db;
using Fendenia.Models.Pois;
using Fendenia.Resx;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using static Fendenia.Utils.FirebaseAnalyticsUtils;
using Fendenia.Utils.GeoLocation;
using Fendenia.Utils.Localization;
using Fendenia.Utils.MapUtils.DistanceCalculation;
using Fendenia.Utils.PoiUtils;
using Fendenia.ViewModel;
using Realms;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Clustering;
using Xamarin.Forms.Xaml;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MappeHome : BaseContentPage, IApiCallback
    {
        /// <summary>
        /// Tag passed to Logger.Log by every log call in this page.
        /// </summary>
        private const string TAG = "MappeHome";

        /// <summary>
        /// Which set of points the map shows: PUNTI_ECONOMIA_CIRCOLARE selects pois with
        /// isGreenEcoPoint true, PUNTI_RACCOLTA those with it false, and NONE makes BuildMarkers
        /// produce no pins.
        /// </summary>
        public enum TabMappeType
        {
            NONE,
            PUNTI_RACCOLTA,
            PUNTI_ECONOMIA_CIRCOLARE
        }
        /// <summary>
        /// Active tab. BuildMarkers reads it on its background thread when it picks which pois to
        /// load, so its value at that moment decides which pins are produced.
        /// </summary>
        private TabMappeType currTabType;

        /// <summary>
        /// Icon cache keyed by poi iconKey. It is used both when pins are built and when a
        /// deselected pin gets its normal icon back, and it is emptied when pois are refreshed.
        /// </summary>
        private PoiIconsCacheManager poiIconsCache = new PoiIconsCacheManager();

        /// <summary>
        /// View model bound to the page. Its IsBusy flag gates the filter and report commands, and
        /// PoiDetailsBC backs the details card.
        /// </summary>
        private MapsHomeVM mapBC;

        /// <summary>
        /// Bin ids given by the caller. On each BuildMarkers run the filters for these bins start
        /// out selected; null means none are preselected.
        /// </summary>
        private HashSet<int> preSelFilterBins;

        /// <summary>
        /// All filters keyed by bin id, one per distinct bin found in the tab's pois; BuildMarkers
        /// rebuilds it from scratch.
        /// </summary>
        private Dictionary<int, MapsFilterVM> filters;
        /// <summary>
        /// Selected subset of filters. FilterMarker shows every poi when this is empty, otherwise
        /// only pois having at least one of these bin ids.
        /// </summary>
        private Dictionary<int, MapsFilterVM> selFilters;
        /// <summary>
        /// Set by OnFilterTap. CloseFilterView refilters the pins only when it is true, then resets
        /// it.
        /// </summary>
        private bool selFiltersChanged = false;

        /// <summary>
        /// Every pin built for the current tab, including those hidden by filters; FilterMarkers
        /// picks from this list what goes on the map.
        /// </summary>
        private List<Pin> mapPins = new List<Pin>();
        /// <summary>
        /// Pin currently drawn with the selection icon. Its normal icon is restored from its
        /// PoiMarkerData iconKey when another pin or the empty map is tapped.
        /// </summary>
        private Pin selectedPin = null;

        // operazioni in corso
        private bool mapUpdating = false;
        /// <summary>
        /// While one of these is set, a second BuildMarkers or FilterMarkers call returns at once;
        /// DrawTabMarkers instead waits for both to clear.
        /// </summary>
        private bool buildMarkersRunning = false;
        private bool filterMarkerRunning = false;
        /// <summary>
        /// Shared cancellation source. Each new refresh cancels the previous token and creates a
        /// new one, so only the latest request keeps running.
        /// </summary>
        private CancellationTokenSource cts = null;

        // current position
        private bool currViewValid = false;
        /// <summary>
        /// Camera center and span in degrees, saved when the page disappears; they are meaningful
        /// only once currViewValid is true.
        /// </summary>
        private Position currMapCenter;
        private double currMapZoom;

        /// <summary>
        /// Default page opens on the collection points tab with no preselected filters.
        /// </summary>
        public MappeHome() : this(TabMappeType.PUNTI_RACCOLTA, null) { }
        public MappeHome(TabMappeType activeTab, HashSet<int> preSelectedFilterBins)
        {
            // Stored before SetupMap is started below, because BuildMarkers reads it to preselect
            // filters.
            preSelFilterBins = preSelectedFilterBins;
            InitializeComponent();

            // inizializza the view
            mapBC = new MapsHomeVM();
            // The details view model must exist before the details commands further down are
            // assigned to it.
            mapBC.PoiDetailsBC = new MapsPoiDetailsVM();
            this.BindingContext = mapBC;
            InitMap();

            // tab bar
            currTabType = activeTab;
            // Syncs the tab bar with the initial tab; the switch handler is attached only
            // afterwards.
            SwitchMappa.SwitchTab(currTabType);
            SwitchMappa.SwitchTabRequested += OnSwitchTabRequested;

            // comandi filtri
            mapBC.OpenFiltersCmd = new Command(
                (val) =>
                {
                    // IsBusy is set here and cleared when the panel animation ends in
                    // OnFiltersAnimationEnd, or at once when there are no filters, so taps during
                    // the animation are ignored.
                    if (mapBC.IsBusy)
                        return;

                    mapBC.IsBusy = true;
                    OpenFilterView();
                },
                (_) => { return !mapBC.IsBusy; }
            );

            // Same guard as for opening. CloseFilterView clears IsBusy directly when the panel is
            // already hidden.
            mapBC.CloseFiltersCmd = new Command(
                (val) =>
                {
                    if (mapBC.IsBusy)
                        return;

                    mapBC.IsBusy = true;
                    CloseFilterView();
                },
                (_) => { return !mapBC.IsBusy; }
            );

            // SegnalaPOI sets and clears IsBusy itself; the can-execute check only disables the
            // command while another busy action is running.
            mapBC.ReportPoiCmd = new AsyncCommand(
                SegnalaPOI,
                (_) => { return !mapBC.IsBusy; }
            );

            // comandi dettagli poi
            schedaPuntoMappa.TranslationY = ScreenUtils.DeviceHeight - 120;
            // The card starts pushed down by the screen height less 120, and hidden;
            // ShowDetailsPreview makes it visible and slides it up.
            schedaPuntoMappa.IsVisible = false;

            mapBC.PoiDetailsBC.OpenPoiDetailsCmd = new Command(
                (val) =>
                {
                    ShowDetailsPreview();
                }
            );

            mapBC.PoiDetailsBC.ExpandPoiDetailsCmd = new Command(
                (val) =>
                {
                    ExpandDetailsView();
                }
            );

            mapBC.PoiDetailsBC.ClosePoiDetailsCmd = new Command(
                (val) =>
                {
                    // The close animation is started without being awaited.
                    CloseDetailsViewAsync().ConfigureAwait(false);
                }
            );

            // centra sul comune o sulla posizione corrente
            _ = (CenterMap())
                    .SafeFireAndForget(false, null);

            // modal html
            WebViewVM webViewVM = new WebViewVM();

            // Closing is refused while the web view model is busy, which CloseInfoModalViewAsync
            // sets during its own animation.
            webViewVM.CloseCmd = new AsyncCommand(
                CloseInfoModalViewAsync,
                (_) => { return !webViewVM.IsBusy; }
            );

            this.webview.BindingContext = webViewVM;

            // inizializza la mappa
            _ = (SetupMap())
                    .SafeFireAndForget(false, null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ripristina posizione vista mappa
            _ = (RestoreCurrLocation())
                .SafeFireAndForget(false, null);

            // messaggi aggiornamento pois in arrivo da altre pagine
            MessagingCenter.Subscribe<string, int>("Messaging", "PoisUpdating", (sender, arg) =>
            {
            });
            // A refresh coming from elsewhere resets the whole page: the panels are closed, the
            // card is cleared, pins and the icon cache are dropped, and the markers are rebuilt.
            // The message is ignored while a SetupMap update is in progress.
            MessagingCenter.Subscribe<string, int>("Messaging", "PoisUpdated", (sender, arg) =>
            {
                if (!mapUpdating)
                {
                    CloseFilterView();
                    CloseDetailsViewAsync().ConfigureAwait(false);
                    PoiDetailsClear();
                    ClearMap();
                    poiIconsCache.ClearCache();
                    _ = (SetupMap())
                            .SafeFireAndForget(false, null);
                }
            });
            MessagingCenter.Subscribe<string, int>("Messaging", "PoisNotUpdated", (sender, arg) =>
            {
            });

            // aggiorna i pois quando necessario
            PoiCacheManager.GetInstance().UpdateIfExpired();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // annullato l'aggiornamento
            MessagingCenter.Unsubscribe<string, int>("Messaging", "PoisUpdating");
            // Pairs with the subscriptions made in OnAppearing, which runs again each time the
            // page returns.
            MessagingCenter.Unsubscribe<string, int>("Messaging", "PoisUpdated");
            MessagingCenter.Unsubscribe<string, int>("Messaging", "PoisNotUpdated");

            // salva posizione vista mappa
            SaveCurrLocation();
        }

        protected override void OnBackPressed()
        {
            // Back closes the topmost overlay first, in the order info modal, details card, filter
            // panel, and navigates home only when none of them is visible.
            if (modalwebview_cnt.IsVisible)
                _ = (CloseInfoModalViewAsync())
                        .SafeFireAndForget(false, null);
            else if (schedaPuntoMappa.IsVisible)
                _ = (CloseDetailsViewAsync())
                        .SafeFireAndForget(false, null);
            else if (filtriMappaContainer.IsVisible)
                CloseFilterView();
            else
                _ = ((App)Xamarin.Forms.Application.Current)
                        .NavHome()
                        .SafeFireAndForget(false, null);
        }

        //-------- aggiorna i pois in base alla tabbar o aggiungendo / rimuovendo filtri

        void OnSwitchTabRequested(object sender, SwitchMappaCV.SwitchTabMappaEventArgs e)
        {
            // Tapping the tab that is already active does nothing.
            if (currTabType == e.tab)
                return;

            currTabType = e.tab;

            // While SetupMap is still updating, only the new tab is recorded and no redraw starts
            // here.
            if (!mapUpdating)
            {
                // Pins are cleared and the panels closed before the rebuild, so no pin or card
                // from the old tab stays on screen.
                ClearMap();
                CloseFilterView();
                CloseDetailsViewAsync().ConfigureAwait(false);
                PoiDetailsClear();

                _ = (DrawTabMarkers())
                        .SafeFireAndForget(false, null);
            }
        }

        //-------- zoooma alla posizione corrente

        private void OnZoomToCurrLocationRequested(object sender, EventArgs e)
        {
            _ = (ZoomToCurrLocation())
                    .SafeFireAndForget(false, null);
        }

        async Task ZoomToCurrLocation()
        {
            // When no location is available (error or timeout), the camera stays where it is.
            Location loc = await GetCurrentLocation();
            if (null == loc)
                return;

            Position pos = new Position(loc.Latitude, loc.Longitude);

            // Keeps the current zoom: the level is truncated to an integer and turned into a span.
            // For example, zoom 15.6 becomes 15, giving 360/32768 ≈ 0.011 degrees.
            int zoomLevel = (int)map.CameraPosition.Zoom;
            double span = DegFromZoom(zoomLevel);

            MapSpan mapSpan = new MapSpan(pos, span, span);
            map.MoveToRegion(mapSpan);
        }

        //-------- posizione corrente mappa

        private void SaveCurrLocation()
        {
            // Saved as a degree span derived from the truncated zoom, the form MoveToRegion takes
            // in RestoreCurrLocation. For example, zoom 12.7 becomes 360/4096 ≈ 0.088 degrees.
            currMapCenter = map.CameraPosition.Target;
            currMapZoom = DegFromZoom((int) map.CameraPosition.Zoom);
            // Marks the saved view as usable, so a position is restored only after the page has
            // disappeared at least once.
            currViewValid = true;
        }

        private async Task RestoreCurrLocation()
        {
            // On first appearance nothing has been saved yet, and CenterMap positions the map
            // instead.
            if (currViewValid)
            {
                /*
                 * NB bisogna aspettare che la mappa cominci il passaggio alla nuova posizione prima di cambiare posizione,
                 * in caso contrario non sposta allapposizione corrente, con questo delay ci sono pero' dei glitch meno evidenti
                 */
                await Task.Delay(1000);
                // The latitude and longitude spans are both set to the saved degree value.
                MapSpan pos = new MapSpan(currMapCenter, currMapZoom, currMapZoom);
                map.MoveToRegion(pos);
            }
        }

        //-------- mappa

        private void InitMap()
        {
            // Selection and pins are reset before configuring, so the map starts empty.
            selectedPin = null;
            map.SelectedPin = null;
            map.Pins.Clear();
            map.MapType = MapType.Street;
            map.IsTrafficEnabled = false;
            map.UiSettings.MapToolbarEnabled = false;
            map.UiSettings.ZoomControlsEnabled = false;
            map.UiSettings.ZoomGesturesEnabled = true;
            map.UiSettings.IndoorLevelPickerEnabled = true;

            // Grid-based clustering with buckets at 3, 5, 10, 50, 100, 200 and 1000 markers, all
            // drawn in the same color. The edited options object is written back to the map
            // afterwards.
            ClusterOptions ops = this.map.ClusterOptions;
            ops.Algorithm = ClusterAlgorithm.GridBased;
            ops.EnableBuckets = true;
            Dictionary<int, Color> buckets = new Dictionary<int, Color>();
            buckets.Add(3, Color.FromHex("#61AD8A"));
            buckets.Add(5, Color.FromHex("#61AD8A"));
            buckets.Add(10, Color.FromHex("#61AD8A"));
            buckets.Add(50, Color.FromHex("#61AD8A"));
            buckets.Add(100, Color.FromHex("#61AD8A"));
            buckets.Add(200, Color.FromHex("#61AD8A"));
            buckets.Add(1000, Color.FromHex("#61AD8A"));
            ops.SetBuckets(buckets);
            this.map.ClusterOptions = ops;

            // eventi
            map.PinClicked += MapPinClicked;
            map.MapClicked += MapClicked;
        }

        private async Task SetupMap()
        {
            // Proceeds only if the page lock is free and no update is in progress; otherwise the
            // call returns without doing anything. mapUpdating is the flag OnSwitchTabRequested
            // and the PoisUpdated handler check before starting another rebuild.
            if (Monitor.TryEnter(this))
            {
                try
                {
                    if (!mapUpdating)
                    {
                        mapUpdating = true;
                        // Cancels any earlier run before building; both steps then share the new
                        // token.
                        cts?.Cancel();
                        cts = new CancellationTokenSource();

                        // step1 : costruosci i markers corrispondenti ai pois
                        await BuildMarkers(cts.Token);

                        // step2 : filtri in base alle preferenze
                        await FilterMarkers(true, cts.Token);

                        mapUpdating = false;
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        async Task DrawTabMarkers()
        {
            // Cancelling first makes any running BuildMarkers or FilterMarkers stop at its next
            // token check. The loop below then yields until both running flags clear.
            cts?.Cancel();
            cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;

            // attende la fine delle operazioni annullate
            while (buildMarkersRunning || filterMarkerRunning)
                await Task.Yield();
            // una richiesta successiva ha annullato questa
            if (token.IsCancellationRequested)
                return;

            // step1 : costruosci i markers corrispondenti ai pois
            await BuildMarkers(token);

            // step2 : filtri in base alle preferenze
            await FilterMarkers(true, token);
        }

        /// <summary>
        /// Reclusters after clearing, so the cluster layer matches the now empty pin list.
        /// </summary>
        private void ClearMap()
        {
            selectedPin = null;
            map.SelectedPin = null;
            map.Pins.Clear();
            map.Cluster();
        }

        private async Task CenterMap()
        {
            // The municipality center is the fallback when location permission is missing, when
            // the device location is null or invalid, or when the device is more than 5 km from
            // that center.
            RlmMunicipality mun = RlmMunicipality.GetMunicipality();
            Position center;

            // se il permesso e' valido uso la posizione corrente
            if (await HasCurrentLocationPermission())
            {
                Location loc = await GetCurrentLocation();

                // se la posizione e' nulla o non valida uso quella del comune
                if (null != loc && LocationUtils.IsLocationValid(loc))
                {
                    // The my-location layer and the zoom-to-location button are enabled only in
                    // this branch, where a valid location exists.
                    map.MyLocationEnabled = true;
                    SwitchMappa.EnableCurrLocation(true);
                    SwitchMappa.ZoomToCurrLocationRequested += OnZoomToCurrLocationRequested;

                    // oltre 5 km dal comune centro sul comune
                    if (GeoCodeCalc.CalcDistanceKm(mun.centerLat, mun.centerLon, loc.Latitude, loc.Longitude) > 5)
                        center = new Position(mun.centerLat, mun.centerLon);
                    else
                        center = new Position(loc.Latitude, loc.Longitude);
                }
                else
                {
                    center = new Position(mun.centerLat, mun.centerLon);
                }
            }
            else
            {
                // Without permission the button is disabled and its handler detached.
                map.MyLocationEnabled = false;
                SwitchMappa.EnableCurrLocation(false);
                SwitchMappa.ZoomToCurrLocationRequested -= OnZoomToCurrLocationRequested;
                center = new Position(mun.centerLat, mun.centerLon);
            }

            // Nothing moves if the chosen center is not a valid position. Zoom 9 gives 360/512 =
            // 0.703125 degrees for both spans, and the move is animated.
            if (LocationUtils.IsPositionValid(center))
            {
                double span = DegFromZoom(9); // 9 e' il livello di zoom, piu' il valore e' alto piu' e' zoomata la mappa
                MapSpan mapSpan = new MapSpan(center, span, span);
                map.MoveToRegion(mapSpan, true);
            }
        }

        //-------- dati mappa

        private async Task BuildMarkers(CancellationToken token)
        {
            // A call made while another build is running returns at once without building;
            // DrawTabMarkers waits on this flag instead.
            if (buildMarkersRunning)
                return;

            buildMarkersRunning = true;
            // The work runs on a thread-pool thread. The Realm instance is obtained inside it, and
            // the finished filter list is handed to the UI through BeginInvokeOnMainThread.
            await Task.Run(() =>
            {
                try
                {
                    Stopwatch timer = new Stopwatch();
                    timer.Start();

                    // Both dictionaries are replaced on every build, so selections not listed in
                    // preSelFilterBins are lost when the tab changes or pois are refreshed.
                    filters = new Dictionary<int, MapsFilterVM>();
                    selFilters = new Dictionary<int, MapsFilterVM>();

                    // filtra per la tab visualizzata
                    IRealmCollection<RlmPoi> pois = null;
                    Realm rlm = RlmDb.getInstance();

                    if (TabMappeType.PUNTI_ECONOMIA_CIRCOLARE == currTabType)
                    {
                        pois = rlm.All<RlmPoi>()
                                .Where(p => p.isGreenEcoPoint == true)
                                .AsRealmCollection();
                    }
                    else if (TabMappeType.PUNTI_RACCOLTA == currTabType)
                    {
                        pois = rlm.All<RlmPoi>()
                                .Where(p => p.isGreenEcoPoint == false)
                                .AsRealmCollection();
                    }
                    else
                    {
                        // With no tab there are no pois: the filters stay empty and the flag is
                        // cleared before returning.
                        buildMarkersRunning = false;
                        return;
                    }

                    // crea i marcatori sulla base di quelli in cache
                    List<MapsFilterVM> flt = new List<MapsFilterVM>();
                    // mapPins is refilled from scratch; FilterMarkers reads it afterwards.
                    mapPins.Clear();
                    foreach (RlmPoi poi in pois)
                    {
                        // Cancellation throws OperationCanceledException, which the catch below
                        // logs; the finally still clears buildMarkersRunning.
                        token.ThrowIfCancellationRequested();

                        // crea il marcatore
                        Pin pin = new Pin();
                        // Pins start hidden. FilterMarkers sets IsVisible only on the pins it
                        // places on the map.
                        pin.IsVisible = false;
                        pin.InfoWindowAnchor = new Point(0.5, 0);
                        pin.Position = new Position(poi.lat, poi.lon);
                        pin.Label = poi.title;
                        pin.Address = poi.desc;
                        pin.Icon = poiIconsCache.GetIcon(poi.iconKey);
                        // The tag carries two values. The poi id is used to reload the poi from
                        // Realm when filtering and on tap; iconKey is used to restore the normal
                        // icon after selection.
                        PoiMarkerData data = new PoiMarkerData();
                        data.poiId = poi.poiId;
                        data.iconKey = poi.iconKey;
                        pin.Tag = data;
                        mapPins.Add(pin);

                        // aggiungi il filtro
                        foreach (RlmBin bin in poi.bins)
                        {
                            token.ThrowIfCancellationRequested();
                            int binId = bin.binId;
                            // One filter is created per distinct bin id across all pois, so a bin
                            // shared by many pois appears once.
                            if (!filters.ContainsKey(binId))
                            {
                                MapsFilterVM filter = new MapsFilterVM();
                                filter.BinId = binId;
                                filter.Desc = bin.desc;
                                filter.Icon = bin.icon;
                                filter.ColorUint = (uint)bin.color;
                                filter.TapCmd = new AsyncCommand<MapsFilterVM>(
                                    OnFilterTap,
                                    (_) => { return !filter.IsBusy; }
                                    );
                                filter.IsSelected = false;
                                // Preselected bins start selected and go straight into selFilters,
                                // so the first FilterMarkers run already applies them.
                                if (null != preSelFilterBins && preSelFilterBins.Contains(binId))
                                {
                                    filter.IsSelected = true;
                                    selFilters.Add(binId, filter);
                                }
                                filters.Add(binId, filter);
                                flt.Add(filter);
                            }
                        }
                    }

                    // attribuisci i filtri
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Selected filters come first, then the rest in order of description. For
                        // example, with B selected among A, B and C, the order is B, A, C.
                        mapBC.Filtri = flt
                                       .OrderByDescending(f => f.IsSelected)
                                       .ThenBy(f => f.Desc)
                                       .ToList();
                    });

                    timer.Stop();
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.ERROR, TAG, "BuildMarkers", ex.ToString());
                }
                finally
                {
                    buildMarkersRunning = false;
                }
            });
        }

        private async Task FilterMarkers(bool zoom, CancellationToken token)
        {
            // Same single-run guard as BuildMarkers. The zoom argument decides whether the camera
            // moves to the result or the map is only reclustered.
            if (filterMarkerRunning)
                return;

            filterMarkerRunning = true;
            await Task.Run(
                delegate
                {
                    Stopwatch timer = new Stopwatch();
                    timer.Start();

                    try
                    {
                        List<Pin> filteredMapPins = new List<Pin>();
                        List<Position> markerPositions = new List<Position>();

                        // dati dell'area municipalizzata
                        Realm rlm = RlmDb.getInstance();
                        // The area id is the parent's when the municipality has one, otherwise its
                        // own. Only pois in that area count toward the camera target.
                        RlmMunicipality mun = rlm.All<RlmMunicipality>().FirstOrDefault();
                        int areaId;
                        if (mun.parentId > 0)
                            areaId = mun.parentId;
                        else
                            areaId = mun.municipalityId;
                        float centerLat = mun.centerLat, centerLon = mun.centerLon;

                        // Below 50 pins a plain loop is used, keeping the first 10 matching
                        // in-area positions in list order.
                        if (mapPins.Count < 50)
                        {
                            foreach (Pin pin in mapPins)
                            {
                                token.ThrowIfCancellationRequested();

                                // Each pin's poi is reloaded by id; a pin whose poi is missing
                                // from the database is dropped.
                                PoiMarkerData data = (PoiMarkerData)pin.Tag;
                                RlmPoi poi = rlm.All<RlmPoi>()
                                                .Where(p => p.poiId == data.poiId)
                                                .FirstOrDefault();

                                if (null != poi && FilterMarker(poi))
                                {
                                    filteredMapPins.Add(pin);

                                    if (poi.areaId == areaId && zoom && markerPositions.Count < 10)
                                        markerPositions.Add(pin.Position);
                                }
                            }
                        }
                        else
                        {
                            // From 50 pins on, the index range is split into chunks that are
                            // processed in parallel. Each chunk opens its own Realm instance
                            // because Realm objects are bound to the thread that opened them.
                            var partitioner = Partitioner.Create(0, mapPins.Count);
                            object lk = new object();
                            List<MarkerPosition> pos = new List<MarkerPosition>();
                            Parallel.ForEach(partitioner, (chunkRange) =>
                            {
                                Realm chunkRlm = RlmDb.getInstance();

                                List<Pin> chunkPins = new List<Pin>();
                                List<MarkerPosition> chunkPositions = new List<MarkerPosition>();

                                for (int i = chunkRange.Item1; i < chunkRange.Item2; i++)
                                {
                                    token.ThrowIfCancellationRequested();

                                    Pin pin = mapPins[i];
                                    PoiMarkerData data = (PoiMarkerData)pin.Tag;
                                    RlmPoi poi = chunkRlm.All<RlmPoi>()
                                                .Where(p => p.poiId == data.poiId)
                                                .FirstOrDefault();
                                    if (null != poi && FilterMarker(poi))
                                    {
                                        chunkPins.Add(pin);

                                        if (poi.areaId == areaId && zoom)
                                        {
                                            MarkerPosition mp = new MarkerPosition();
                                            mp.pos = pin.Position;
                                            mp.dist = poi.dist;
                                            chunkPositions.Add(mp);
                                        }
                                    }
                                }

                                // Each chunk merges its results once, under the lock, so the order
                                // of pins across chunks is not fixed.
                                lock (lk)
                                {
                                    filteredMapPins.AddRange(chunkPins);

                                    if (zoom)
                                        pos.AddRange(chunkPositions);
                                }
                            });
                            // Here the camera target is the 10 in-area matches with the smallest
                            // poi.dist. For example, 30 matches sorted by dist keep their first
                            // 10.
                            markerPositions = pos.OrderBy(p => p.dist)
                                                 .Take(10)
                                                 .Select(p => p.pos)
                                                 .ToList();
                        }

                        // aggiungi i pins filtrati alla mappa
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // Pins are replaced on the main thread. A cancellation here throws
                                // out of the loop and the catch below logs it, leaving only the
                                // pins added so far.
                                map.Pins.Clear();

                                foreach (Pin pin in filteredMapPins)
                                {
                                    token.ThrowIfCancellationRequested();

                                    pin.IsVisible = true;
                                    map.Pins.Add(pin);
                                }

                                if (!zoom)
                                {
                                    // rifaccio il cluster con lo zoom precedente se richiesto
                                    map.Cluster();
                                }
                                else
                                {
                                    // The camera target depends on how many in-area positions were
                                    // kept: none centers on the municipality, one centers on that
                                    // pin, and more are all fitted. Zoom 14 spans 360/16384 ≈
                                    // 0.022 degrees.
                                    if (0 == markerPositions.Count)
                                    {
                                        // se non ci sono punti centro su zoom fisso sul comune
                                        Position center = new Position(centerLat, centerLon);
                                        double span = DegFromZoom(14); // 14 e' il livello di zoom, piu' il valore e' alto piu' e' zoomata la mappa
                                        MapSpan mapSpan = new MapSpan(center, span, span);
                                        map.MoveToRegion(mapSpan);
                                    }
                                    else if (1 == markerPositions.Count)
                                    {
                                        // se c'e' un solo punto in vista ingrandisco
                                        Position center = markerPositions[0];
                                        double span = DegFromZoom(14);
                                        MapSpan mapSpan = new MapSpan(center, span, span);
                                        map.MoveToRegion(mapSpan);
                                    }
                                    else
                                    {
                                        // Fits all kept positions with 0.001 degrees of padding,
                                        // animated.
                                        MapSpan mapSpan = MapSpan.FromPositions(markerPositions, 0.001, 0.001);
                                        map.MoveToRegion(mapSpan, true);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(Logger.LogSeverity.ERROR, TAG, "FilterMarkers", ex.ToString());
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Failures in the background part, cancellation included, are logged and
                        // reported, and the main-thread update is never queued.
                        Logger.Log(Logger.LogSeverity.ERROR, TAG, "FilterMarkers", ex.ToString());
                        FirebaseExceptionLogger.LogException(ex);
                    }
                    finally
                    {
                        // Cleared once the main-thread update has been queued, not once it has
                        // run.
                        filterMarkerRunning = false;
                    }

                    timer.Stop();
                }
            );
        }

        //-------- filtro di un marker

        private bool FilterMarker(RlmPoi poi)
        {
            // se non ci sono filtri o nulla di selezionato vedi tutto
            if (null == selFilters || selFilters.Count() == 0)
                return true;

            // vedi se si entrano nel set filtrato dalle preferenze
            foreach (int binId in poi.binIds)
            {
                if (selFilters.ContainsKey(binId))
                    return true;
            }

            // A poi is hidden when none of its bins is selected. For example, with bins 2 and 7
            // selected, a poi with bin ids 3 and 7 is shown and one with 3 and 4 is not.
            return false;
        }

        //-------- eventi sulla mappa

        private void MapPinClicked(object sender, PinClickedEventArgs e)
        {
            // Marks the click handled, so the map's default handling of a pin click is skipped.
            e.Handled = true;

            if (e == null || null == e.Pin)
                return;

            Pin pin = e.Pin;

            // Tapping the pin that is already selected keeps its icon and only reopens the card.
            if (pin != selectedPin)
            {
                // The newly selected pin gets a fixed selection icon, and the previously selected
                // one gets its cached icon back.
                e.Pin.Icon = BitmapUtils.GetBitmapDescriptor("map_pin_sel");

                if (null != selectedPin)
                {
                    PoiMarkerData data = selectedPin.Tag as PoiMarkerData;
                    if (null != data)
                    {
                        selectedPin.Icon = poiIconsCache.GetIcon(data.iconKey);
                    }
                }

                selectedPin = e.Pin;
            }

            // se c'e' il pannello dei filtri chiudilo
            if (filtriMappaContainer.IsVisible)
                CloseFilterView();

            // visualizza i dettagli del poi
            PoiMarkerData poiData = pin.Tag as PoiMarkerData;
            if (null == pin || null == poiData)
                return;

            if (null == mapBC.PoiDetailsBC)
                mapBC.PoiDetailsBC = new MapsPoiDetailsVM();

            // The poi is reloaded from Realm by id, so the card shows the current stored data.
            RlmPoi poi = RlmDb.getInstance().All<RlmPoi>()
                        .Where(p => p.poiId == poiData.poiId)
                        .FirstOrDefault();

            if (null == poi)
                return;

            // analytics
            string screenName = GetType().Name;
            // Sends the page's type name and the poi id as the selection event.
            Tracker.SendPoiSelectedEvent(screenName, poi.poiId);

            PoiDetailsFill(poi);
            ShowDetailsPreview();
        }

        private void MapClicked(object sender, MapClickedEventArgs e)
        {
            // Tapping the empty map deselects the pin, restoring its icon, then closes and clears
            // the card.
            if (null != selectedPin)
            {
                PoiMarkerData data = selectedPin.Tag as PoiMarkerData;
                if (null != data)
                {
                    selectedPin.Icon = poiIconsCache.GetIcon(data.iconKey);
                }
            }
            selectedPin = null;

            CloseDetailsViewAsync().ConfigureAwait(false);
            PoiDetailsClear();
        }

        //-------- apri / chiudi filtri

        private void OpenFilterView()
        {
            // With no filters the panel never opens, and the IsBusy set by OpenFiltersCmd is
            // cleared here.
            if (null == mapBC.Filtri || mapBC.Filtri.Count == 0)
            {
                mapBC.IsBusy = false;
            }
            else
            {
                double screenHeight = ScreenUtils.DeviceHeight;
                // The panel is placed one screen height down before being shown. It then slides up
                // to 0 over 800 ms in 25 ms frames, while the overlay fades to half opacity.
                filtriMappa.TranslationY = screenHeight;
                filtriMappaContainer.IsVisible = true;

                Animation easeInOut = new Animation();
                Animation move = new Animation(
                    (double v) => { filtriMappa.TranslationY = v; },
                    filtriMappa.TranslationY,
                    0,
                    Easing.CubicInOut
                    );
                easeInOut.Add(0, 1, move);
                // The finished callback releases IsBusy; because the repeat callback returns
                // false, the animation runs once.
                easeInOut.Commit(this, "filtri_anims", 25, 800, null,
                    (v, c) => { OnFiltersAnimationEnd(); },
                    (() => false)
                    );

                filtriMappaOverlay.FadeTo(0.5, 500);
            }
        }

        private void CloseFilterView()
        {
            // If the panel is already hidden, only IsBusy is released.
            if (!filtriMappaContainer.IsVisible)
            {
                mapBC.IsBusy = false;
            }
            else
            {
                // Filter taps only mark a change. The refilter happens here, once, when the panel
                // closes, with a fresh token that cancels any earlier run.
                if (selFiltersChanged)
                {
                    cts?.Cancel();
                    cts = new CancellationTokenSource();
                    FilterMarkers(true, cts.Token).ConfigureAwait(false);
                    selFiltersChanged = false;
                    // Re-sorts the list so newly selected filters are at the top the next time the
                    // panel opens.
                    mapBC.Filtri = mapBC.Filtri
                                        .OrderByDescending(f => f.IsSelected)
                                        .ThenBy(f => f.Desc)
                                        .ToList();
                }

                double screenHeight = ScreenUtils.DeviceHeight;

                Animation easeInOut = new Animation();
                Animation move = new Animation(
                    (double v) => { filtriMappa.TranslationY = v; },
                    filtriMappa.TranslationY,
                    screenHeight,
                    Easing.CubicInOut
                    );
                easeInOut.Add(0, 1, move);
                // Slides the panel one screen height down; CloseFiltersAnimationEnd then hides the
                // container.
                easeInOut.Commit(this, "filtri_anims", 25, 800, null,
                    (v, c) => { OnFiltersAnimationEnd(CloseFiltersAnimationEnd); },
                    (() => false)
                    );

                filtriMappaOverlay.FadeTo(0, 500);
            }
        }

        /// <summary>
        /// Shared end step for both animations: runs the optional callback, then releases IsBusy.
        /// </summary>
        void OnFiltersAnimationEnd(Func<bool> _callback = null)
        {
            _callback?.Invoke();
            mapBC.IsBusy = false;
        }

        bool CloseFiltersAnimationEnd()
        {
            // Hides the container after the slide-out and scrolls the list back to the top without
            // animation, so the next opening starts at the first filter.
            filtriMappaContainer.IsVisible = false;

            ScrollView scrollView = filtriMappa.FindByName<ScrollView>("filtriMappaScrollView");
            if (null != scrollView)
                scrollView.ScrollToAsync(0, 0, false);

            mapBC.IsBusy = false;

            return true;
        }

        private async Task OnFilterTap(MapsFilterVM filter)
        {
            if (null == filter)
                return;

            await Task.Run(
                    delegate
                    {
                        // The filter's IsBusy flag drops repeated taps while a toggle is in
                        // progress.
                        if (filter.IsBusy)
                            return;

                        filter.IsBusy = true;
                        selFiltersChanged = true;
                        // Toggles the selection and keeps selFilters in step with IsSelected; the
                        // map is not refiltered until the panel closes.
                        if (!filter.IsSelected)
                        {
                            filter.IsSelected = true;
                            selFilters.Add(filter.BinId, filter);
                        }
                        else
                        {
                            filter.IsSelected = false;
                            selFilters.Remove(filter.BinId);
                        }
                        filter.IsBusy = false;
                    }
                );
        }

        //-------- scheda poi

        private void PoiDetailsFill(RlmPoi poi)
        {
            // Fills the card from the poi; it is called before ShowDetailsPreview on each pin tap.
            if (null == poi || null == mapBC.PoiDetailsBC)
                return;

            mapBC.PoiDetailsBC.PoiId = poi.poiId;
            mapBC.PoiDetailsBC.Photo = null;
            mapBC.PoiDetailsBC.Title = poi.title;
            mapBC.PoiDetailsBC.Desc = poi.desc;

            // pagina di info di link aree municipalizzate
            mapBC.PoiDetailsBC.InfoLink = poi.extendedInfo;
            // ExtendedInfo is cleared so that text from an earlier poi is not shown while the new
            // info page loads.
            mapBC.PoiDetailsBC.ExtendedInfo = null;
            if (!string.IsNullOrWhiteSpace(poi.extendedInfo))
            {
                // The command opens extendedInfo as a URI through OpenDirections, which first
                // checks that the device can open it.
                mapBC.PoiDetailsBC.InfoLinkCmd = new AsyncCommand<Uri>(
                    async (u) =>
                    {
                        await OpenDirections(new Uri(poi.extendedInfo));
                    },
                    (_) => { return !mapBC.PoiDetailsBC.IsBusy; }
                    );
            }
            else
            {
                mapBC.PoiDetailsBC.InfoLinkCmd = null;
            }

            // link a google maps
            string googleMapsQuery = string.Format(
                CultureInfo.InvariantCulture,
                "https://www.google.com/maps/dir/?api=1&destination={0:0.00000},{1:0.00000}",
                poi.lat,
                poi.lon
                );
            // The destination is formatted with the invariant culture and five decimals, so lat
            // 45.4642035 and lon 9.1899817 become destination=45.46420,9.18998 with dot separators
            // whatever the device locale.
            Uri googleMapsUri = new Uri(googleMapsQuery);
            mapBC.PoiDetailsBC.MapDirectionsCmd = new AsyncCommand<Uri>(
                async (u) =>
                {
                    await OpenDirections(googleMapsUri);
                },
                (_) => { return !mapBC.PoiDetailsBC.IsBusy; }
                );

            // crea il template
            List<BinVM> bins = new List<BinVM>();
            foreach (RlmBin bin in poi.bins)
            {
                BinVM singleBin = new BinVM();
                singleBin.BinId = bin.binId;
                singleBin.Desc = bin.desc;
                singleBin.ColorUint = (uint)bin.color;
                singleBin.Icon = bin.icon;
                // IsMain marks the bin whose id equals the poi's binMainId.
                singleBin.IsMain = (bin.binId == poi.binMainId);
                singleBin.HasInfoPage = bin.hasInfoPage;
                // Only bins that have an info page get a command, and that command opens the info
                // modal.
                if (singleBin.HasInfoPage)
                    singleBin.InfoCommand = new Command<BinVM>(
                                                (val) => { OpenInfoModalView(val); }
                                                );

                bins.Add(singleBin);
            }
            mapBC.PoiDetailsBC.Bins = bins;

            // richiedo la pagina di info se disponibile online
            if (poi.hasInfoPage)
                GetPoiInfoPage(poi.poiId);
        }

        private async Task OpenDirections(Uri uri)
        {
            // The details model's IsBusy flag blocks a second launch and also disables both link
            // commands while one is running.
            if (mapBC.PoiDetailsBC.IsBusy)
                return;
            mapBC.PoiDetailsBC.IsBusy = true;
            // A URI the device cannot open is ignored without any message.
            if (await Launcher.CanOpenAsync(uri))
            {
                await Launcher.OpenAsync(uri);
            }
            mapBC.PoiDetailsBC.IsBusy = false;
        }

        private void PoiDetailsClear()
        {
            if (null == mapBC.PoiDetailsBC)
                return;

            // Resets every field PoiDetailsFill sets, both commands included. This also changes
            // PoiId, which OnApiCallCompleteInfoPagePoi compares against incoming replies.
            mapBC.PoiDetailsBC.PoiId = 0;
            mapBC.PoiDetailsBC.Photo = null;
            mapBC.PoiDetailsBC.Title = null;
            mapBC.PoiDetailsBC.Desc = null;
            mapBC.PoiDetailsBC.Bins = null;
            mapBC.PoiDetailsBC.InfoLink = null;
            mapBC.PoiDetailsBC.ExtendedInfo = null;
            mapBC.PoiDetailsBC.MapDirectionsCmd = null;
            mapBC.PoiDetailsBC.InfoLinkCmd = null;
        }

        //-------- modal info

        private void GetPoiInfoPage(int poiId)
        {
            // Requests the poi info page, passing the page itself as callback, so the reply
            // arrives in OnApiCallComplete.
            InfosDownload.Download(
                new Hashtable
                {
                    { "PAGE_TEMPLATE_TYPE", ApiInfoPageType.SCHEDA_INFORMATIVA_POI },
                    { "POI_ID", poiId }
                }, this
                );
        }

        /// <summary>
        /// Routes replies by exact input type and then by template type. Any other input type or
        /// template type is ignored.
        /// </summary>
        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            // info Pagina
            if (input.GetType() == typeof(ApiInfoPageInput))
            {
                ApiInfoPageInput info = (ApiInfoPageInput)input;

                // pagina info poi
                if ((int)ApiInfoPageType.SCHEDA_INFORMATIVA_POI == info.templateType)
                    OnApiCallCompleteInfoPagePoi((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
                // pagina info virtual bin
                else if((int)ApiInfoPageType.SCHEDA_INFORMATIVA_VIRTUAL_BIN == info.templateType)
                    OnApiCallCompleteInfoPageBin((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
            }
        }

        private void OnApiCallCompleteInfoPagePoi(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            // potrebbe tornare dopo che ha cliccato su altro poi
            if (input.poiId != mapBC.PoiDetailsBC.PoiId)
                return;

            // Cleared before the checks, so any failure leaves the card without extended text.
            mapBC.PoiDetailsBC.ExtendedInfo = null;

            // Failures here are only logged; the user sees no message.
            if (HttpStatusCode.OK != result)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPagePoi", "http error : " + result.ToString());
                return;
            }
            if (null == output)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPagePoi", "output is null");
                return;
            }
            if (string.IsNullOrWhiteSpace(output.content))
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPagePoi", "content is null or empty");
                return;
            }

            // visualizza in riquadro di testo
            mapBC.PoiDetailsBC.ExtendedInfo = output.content;
        }

        private void OnApiCallCompleteInfoPageBin(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output)
        {
            // Only an HTTP failure shows the generic error modal. Null or empty content is just
            // logged, and the modal stays open with no HTML.
            if (HttpStatusCode.OK != result)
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

            // Writes the HTML into the modal's view model created in the constructor.
            WebViewVM webViewVM = (WebViewVM)webview.BindingContext;
            if (null != webViewVM)
                webViewVM.HtmlStr = output.content;
        }

        // NB : webview slide semplificato perchè tanto tutto esterno
        private void OpenInfoModalView(BinVM bin)
        {
            WebViewVM webviewVM = (WebViewVM)webview.BindingContext;

            if (null == bin || null == webview)
                return;

            // The download starts first. The modal opens at once with title, color and icon, and
            // the HTML arrives later through OnApiCallCompleteInfoPageBin.
            InfosDownload.Download(
                    new System.Collections.Hashtable {
                        { "PAGE_TEMPLATE_TYPE", ApiInfoPageType.SCHEDA_INFORMATIVA_VIRTUAL_BIN },
                        { "BIN_ID", bin.BinId }
                    }, this
                );

            webviewVM.Title = bin.Desc;
            webviewVM.ColorUint = bin.ColorUint;
            webviewVM.Icon = bin.Icon;

            // The web view slides up from one screen height below over 500 ms while the overlay
            // fades from 0 to 0.6.
            webview.TranslationY = ScreenUtils.DeviceHeight;
            modaloverlay.Opacity = 0;
            modalwebview_cnt.IsEnabled = true;
            modalwebview_cnt.IsVisible = true;
            webview.TranslateTo(0, 0, 500, Easing.CubicOut);
            modaloverlay.FadeTo(0.6, 500, Easing.CubicOut);
        }

        private async Task CloseInfoModalViewAsync()
        {
            WebViewVM webviewVM = (WebViewVM)webview.BindingContext;

            if (null != webviewVM)
            {
                // A close already in progress makes this call return, so repeated back presses do
                // not run two animations.
                if (webviewVM.IsBusy)
                    return;

                webviewVM.IsBusy = true;
            }

            // The slide-down is not awaited, but the fade of the same length is; the container is
            // hidden after the fade ends.
            _ = webview.TranslateTo(0, ScreenUtils.DeviceHeight, 500, Easing.CubicIn)
                       .SafeFireAndForget(false, null);

            await modaloverlay.FadeTo(0, 500, Easing.CubicIn);
            modalwebview_cnt.IsVisible = false;
            modalwebview_cnt.IsEnabled = false;

            if (null != webviewVM)
            {
                // The HTML is emptied so the next bin does not briefly show the previous page.
                webviewVM.HtmlStr = "";
                webviewVM.IsBusy = false;
            }
        }

        //-------- dettaglio poi

        private void ShowDetailsPreview()
        {
            // The card's offset from the top is half the screen when that exceeds 400, otherwise
            // the screen height less 400. Height 900 gives 450 and height 700 gives 300, and the
            // map shifts up by half of that, −225 and −150 respectively.
            double previewOffset = ScreenUtils.DeviceHeight * 0.5 > 400 ? ScreenUtils.DeviceHeight * 0.5 : ScreenUtils.DeviceHeight - 400;
            double mapYOffset = -previewOffset / 2.0;

            // The preview has rounded top corners; ExpandDetailsView sets them to 0.
            mapBC.PoiDetailsBC.CornerRadius = 25;

            schedaPuntoMappa.IsVisible = true;
            schedaPuntoMappa.TranslateTo(0, previewOffset, 500, Easing.CubicOut);
            map.TranslateTo(0, mapYOffset, 500, Easing.CubicOut);

            mapBC.PoiDetailsBC.IsExpanded = false;
        }

        private async Task CloseDetailsViewAsync()
        {
            // With no details model there is nothing to close.
            if (null == mapBC.PoiDetailsBC)
            {
                return;
            }

            double screenHeight = ScreenUtils.DeviceHeight;

            // The map returns to its normal position while the card slides one screen height down.
            // Only the card's slide is awaited before the card is hidden.
            map.TranslateTo(0, 0, 500, Easing.CubicOut).SafeFireAndForget(false, null);
            
            await schedaPuntoMappa.TranslateTo(0, screenHeight, 500, Easing.CubicIn);
            schedaPuntoMappa.IsVisible = false;

            // Resets IsBusy and the expanded state, so the next preview starts from a collapsed,
            // idle card.
            mapBC.PoiDetailsBC.IsBusy = false;
            mapBC.PoiDetailsBC.IsExpanded = false;
        }

        private void ExpandDetailsView()
        {
            // The expanded card fills the screen from the top with square corners, and the map
            // shift is undone.
            mapBC.PoiDetailsBC.CornerRadius = 0;

            schedaPuntoMappa.TranslateTo(0, 0, 500, Easing.CubicOut);
            map.TranslateTo(0, 0, 500, Easing.CubicOut);

            mapBC.PoiDetailsBC.IsExpanded = true;
        }

        //-------- info view

        public void ResetViewLayout_END()
        {
        }
        /// <summary>
        /// Like ResetViewLayout_END above, this body is empty, so calling either method has no
        /// effect.
        /// </summary>
        public void Animation_END(Func<bool> _callback = null)
        {
        }

        //-------- location

        async Task<bool> HasCurrentLocationPermission()
        {
            // Checks the when-in-use permission without requesting it. An exception leaves the
            // status Unknown, so only an explicit grant returns true.
            PermissionStatus status = PermissionStatus.Unknown;
            try
            {
                status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "HasCurrentLocationPermission", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
            }
            return PermissionStatus.Granted == status;
        }

        async Task<Location> GetCurrentLocation()
        {
            Location loc = null;

            try
            {
                // Uses medium accuracy with a 30 second timeout. Errors are logged and yield null,
                // which callers treat as no location.
                loc = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(30)));
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GetCurrentLocation", ex.ToString());
            }

            return loc;
        }

        double DegFromZoom(int zoomLevel)
        {
            // Span in degrees for a zoom level, 360 / 2^zoom, so each level halves the span. For
            // example, zoom 0 is 360, zoom 9 is 0.703125 and zoom 14 is about 0.022.
            double scale = Math.Pow(2, zoomLevel);
            return 360.0 / scale;
        }

        //-------- altro

        class MarkerPosition
        {
            /// <summary>
            /// Pairs a pin position with its poi's dist, so the parallel branch of FilterMarkers
            /// can keep the 10 nearest.
            /// </summary>
            public Position pos;
            public float dist;
        }

        private async Task SegnalaPOI()
        {
            // IsBusy blocks a second push and is released once PushAsync completes.
            if (mapBC.IsBusy)
                return;

            mapBC.IsBusy = true;

            SegnalaPOI track = new SegnalaPOI();
            // The report page is pushed with the shell tab bar hidden.
            Shell.SetTabBarIsVisible(track, false);
            await Shell.Current.Navigation.PushAsync(track);

            mapBC.IsBusy = false;
        }
    }
}
