/*
 * Lets the user pick a municipality, shown as a pin on a map. A Places search bar or the device
 * location supplies coordinates, and one near-municipalities API call turns them into a
 * municipality. A proceed command then either pushes a sub-step view onto an in-page overlay stack
 * or saves the area and rebuilds the app shell. In first-run mode, a tap on the search image or
 * ZebraImg starts a chain of animations that ends in EndAnimaPrimaView; in change mode (isCambia)
 * the constructor jumps straight to that end state. The fields municipality and apiInput carry the
 * current result and the single reusable request between the search, map and API callbacks. Info
 * pages arrive through the same IApiCallback entry point and appear in a sliding web view overlay.
 */
using System;
using System.Threading.Tasks;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Frag;
using Fendenia.Models.Db;
using Fendenia.Resx;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.Utils.GooglePlaces.PlacesSearchBar;
using Fendenia.Utils.Localization;
using Fendenia.Utils.PoiUtils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Pin = Xamarin.Forms.GoogleMaps.Pin;
using PinType = Xamarin.Forms.GoogleMaps.PinType;
using System.Collections.Generic;
using System.Collections;
using Fendenia.ViewModel;
using System.Linq;
using System.Net;
using Fendenia.Models.Pref;
using Fendenia.Renderers;

namespace Fendenia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezioneComune : BaseContentPage, IApiCallback
    {

        /// <summary>
        /// Log tag passed to every Logger.Log call in this class.
        /// </summary>
        private const string TAG = "SelezioneComune";

        /// <summary>
        /// Shared by the search bar's autocomplete queries and by Places.GetPlace when a prediction
        /// is resolved to coordinates.
        /// </summary>
        private const string GooglePlacesApiKey = "YOUR_GOOGLE_PLACES_API_KEY";

        /// <summary>
        /// Page view model: IsBusy gates the commands and handlers, while BtnIsVisible, ProceedCmd
        /// and LabelProceedBtn drive the proceed button.
        /// </summary>
        private SelezioneComuneVM rootViewBindingContext = null;

        /// <summary>
        /// Sub-step views stacked in the nav_stack overlay; null until the first AddNavStep, and
        /// only the top entry is a child of nav_stack at any time.
        /// </summary>
        private List<BaseCV> navStack = null;

        /// <summary>
        /// True when the page opens to change an existing selection: the intro is skipped, the nav
        /// bar and back command appear, and the layout offsets differ.
        /// </summary>
        private bool isCambia = false;

        /// <summary>
        /// One recognizer shared by the search image and ZebraImg; the tap handler removes it from
        /// both.
        /// </summary>
        private TapGestureRecognizer anim_start_click;

        /// <summary>
        /// Municipality last returned by the near-municipalities call; null when none was found,
        /// and Nav_AbilitaProcedi hides the button in that case.
        /// </summary>
        private ApiMunicipality municipality;

        public SelezioneComune(bool isCambia)
        {
            InitializeComponent();

            this.isCambia = isCambia;

            WebViewVM webViewVM = new WebViewVM();
            // The close command cannot execute while the web view model is busy, which matches the
            // busy guard inside CloseInfoViewAsync.
            webViewVM.CloseCmd = new AsyncCommand(CloseInfoViewAsync, (_) => !webViewVM.IsBusy, null, false);
            webview.BindingContext = webViewVM;

            rootViewBindingContext = new SelezioneComuneVM();

            this.BindingContext = rootViewBindingContext;

            // The info overlay spans the full screen height and stays hidden and disabled until
            // OnApiCallCompleteInfoPage receives content.
            webview_cnt.HeightRequest = ScreenUtils.DeviceHeight;
            webview_cnt.IsVisible = false;
            webview_cnt.IsEnabled = false;

            search_bar.ApiKey = GooglePlacesApiKey;
            search_bar.Type = PlaceType.Cities;
            search_bar.MinimumSearchText = 3;
            search_bar.Language = LangUtils.GetSelectedLang();
            search_bar.Bias = new LocationBias(42.500000, 12.650000, 700000);

            // PlacesRetrieved fills the results list; TextChanged on the entry clears the list
            // when the text becomes empty.
            search_bar.PlacesRetrieved += GP_Search_Bar_PlacesRetrieved;
            search_bar.search_bar_entry.TextChanged += GP_Search_Bar_TextChanged;
            search_bar.search_bar_entry.Placeholder = AppResources.CercaAreaPlaceholder;

            search_bar.IsVisible = true;
            search_bar.IsEnabled = true;

            gp_results.IsVisible = true;
            gp_results.IsEnabled = true;

            gp_results_cnt.IsEnabled = true;
            // The list is enabled but its container starts hidden; PlacesRetrieved or a focus with
            // existing items shows it.
            gp_results_cnt.IsVisible = false;
            
            // The map starts one screen height below its resting place; AnimaMapShow slides it to
            // 0, while GoToCambia sets 0 directly.
            map.TranslationY = ScreenUtils.DeviceHeight;

            TapGestureRecognizer img_gest_rec = new TapGestureRecognizer();
            img_gest_rec.Command = new Command((val) =>
            {
                if (rootViewBindingContext.IsBusy) return;
                rootViewBindingContext.IsBusy = true;
                GP_Search_Bar_Clear();
                rootViewBindingContext.IsBusy = false;

            }, (_) =>
            {
                return !rootViewBindingContext.IsBusy;
            });

            map.MapType = MapType.Street;
            map.MyLocationEnabled = false;
            map.IsTrafficEnabled = false;
            map.UiSettings.MapToolbarEnabled = false;
            map.UiSettings.ZoomControlsEnabled = false;
            map.UiSettings.ZoomGesturesEnabled = true;
            map.UiSettings.IndoorLevelPickerEnabled = true;
            map.UiSettings.MyLocationButtonEnabled = false;

            // Only pin clicks and selected-pin changes do work; the other map handlers are empty.
            map.PinClicked += Map_PinClicked;
            map.MapClicked += Map_MapClicked;
            map.SelectedPinChanged += Map_SelectedPin_Changed;
            map.InfoWindowClicked += Map_InfoWindow_Clicked;
            map.InfoWindowLongClicked += Map_InfoWindow_LongClicked;

            // In change mode the intro tap wiring below is skipped, so the event wiring above has
            // to come first for both modes.
            if (isCambia)
            {
                GoToCambia();
                return;
            }

            anim_start_click = new TapGestureRecognizer();
            anim_start_click.Tapped += Anim_start_click_Tapped;

            // Clearing stays off during the intro; EndAnimaPrimaView turns it back on.
            search_bar.DisableClear();

            search_bar.search_bar_image.GestureRecognizers.Add(anim_start_click);
            ZebraImg.GestureRecognizers.Add(anim_start_click);
        }

        private void Anim_start_click_Tapped(object sender, EventArgs e)
        {

            // Removing the recognizer from both images before animating stops a second tap from
            // starting the intro again.
            search_bar.search_bar_image.GestureRecognizers.Remove(anim_start_click);

            ZebraImg.GestureRecognizers.Remove(anim_start_click);

            AnimaMapShow();
        }

        /// <summary>
        /// Runs three animations in parallel over 800 ms. The search container widens from its
        /// current width to the screen width minus two margins (400 wide, margin 16 gives 368), the
        /// map slides up to 0, and the start elements fade from 1 to 0. When it finishes, it chains
        /// to AnimaCercaUp.
        /// </summary>
        protected void AnimaMapShow()
        {
            double margin = (double)Application.Current.Resources["SearchBarMargin"];

            double d = ScreenUtils.DeviceWidth - margin * 2;

            Animation anim_real = new Animation();


            Animation anim_width_start = new Animation(
                v => goto_map_cnt.WidthRequest = v,
                goto_map_cnt.WidthRequest,
                d,
                Easing.CubicInOut
            );

            Animation anim_map_start = new Animation(
                v => map.TranslationY = v,
                map.TranslationY,
                0,
                Easing.CubicInOut
            );

            Animation anim_prima_view = new Animation(
                v =>
                {
                    // MultiplyAlpha works on the already faded colour each frame, so the
                    // background alpha falls faster than v does.
                    start_cnt.BackgroundColor = start_cnt.BackgroundColor.MultiplyAlpha(v);
                    FendeniaLogo.Opacity = v;
                    LabelTitolo.Opacity = v;
                    LabelSottotitolo.Opacity = v;
                    ZebraImg.Opacity = v;
                },
                1,
                0,
                Easing.Linear
            );

            anim_real.Add(0, 1, anim_width_start);
            anim_real.Add(0, 1, anim_prima_view);
            anim_real.Add(0, 1, anim_map_start);

            // Ticks every 16 ms for 800 ms; the finished callback starts the second stage.
            anim_real.Commit(
                this,
                "AnimaMapShow",
                16,
                800,
                null,
                (v, c) =>
                {
                    AnimaCercaUp();
                }
            );

        }

        /// <summary>
        /// Slides the search container from its laid-out Y up until its top sits at the margin:
        /// translation runs from 0 to margin − Y, so Y 300 with margin 16 ends at −284. During the
        /// move the bar is renamed to the loading text and hidden from accessibility. On completion
        /// IsBusy is cleared and EndAnimaPrimaView reparents the container.
        /// </summary>
        protected void AnimaCercaUp()
        {
            AutomationProperties.SetName(search_bar, AppResources.LoadingMappa);
            AutomationProperties.SetIsInAccessibleTree(search_bar, false);

            // Y is read before animating because TranslationY does not change Y.
            double start_y = goto_map_cnt.Y;

            double margin = (double)Application.Current.Resources["SearchBarMargin"];

            Animation anim_real = new Animation();

            Animation anim_tranlate_y_start = new Animation(
                v => goto_map_cnt.TranslationY = v,
                0,
                margin - start_y,
                Easing.CubicInOut
            );

            anim_real.Add(0, 1, anim_tranlate_y_start);

            anim_real.Commit(
                this,
                "AnimaCercaUp",
                16,
                800,
                null,
                (v, c) => {

                    rootViewBindingContext.IsBusy = false;
                    EndAnimaPrimaView();
                }
            );
        }

        /// <summary>
        /// On iOS a request happens only while the status is Unknown; on other platforms it happens
        /// whenever the permission is not granted.
        /// </summary>
        private async Task CheckLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if (Device.RuntimePlatform == "iOS")
            {
                if (status == PermissionStatus.Unknown)
                {
                    await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }
            }
            else
            {
                if (status != PermissionStatus.Granted)
                {
                    await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Not awaited, so appearing is not blocked; Localize checks the status again itself.
            CheckLocationPermission().SafeFireAndForget();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Cancels a pending near-municipality request and drops it; QueryNearMunicipality
            // creates a fresh one next time.
            if(apiInput != null)
            {
                if (apiInput.IsExecuting())
                {
                    apiInput.Cancel();
                }
                apiInput = null;
            }
            
        }

        /// <summary>
        /// Puts the page straight into its final change-mode layout: map at rest, nav bar with a
        /// back command, then the same end step the intro reaches.
        /// </summary>
        private void GoToCambia()
        {
            map.TranslationY = 0;
            webview_cnt.HeightRequest = ScreenUtils.DeviceHeight;

            nav_bar.IsVisible = true;

            rootViewBindingContext.BackNavCmd = new AsyncCommand(Pop, (_) =>
            {
                return !rootViewBindingContext.IsBusy;

            }, null, false);

            EndAnimaPrimaView();
        }

        /// <summary>
        /// The IsBusy guard stops double taps from popping twice; failures are logged and the flag
        /// is reset either way.
        /// </summary>
        private async Task Pop()
        {
            if (rootViewBindingContext.IsBusy) return;
            rootViewBindingContext.IsBusy = true;

            try
            {
                await Shell.Current.Navigation.PopAsync(false);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "Pop", e.ToString());
            }

            rootViewBindingContext.IsBusy = false;
        }

        public SelezioneComuneVM GetBindingContext()
        {
            return rootViewBindingContext;
        }

        /// <summary>
        /// Moves the search container out of the start layout into main_cnt, just before
        /// nav_stack_cnt, and removes the start view. TranslationY goes back to 0 because the
        /// upward offset from AnimaCercaUp no longer applies after reparenting. In change mode the
        /// results and nav stack move down 60 and the nav frame's bottom margin grows by 60 (10
        /// becomes 70). Localization then starts in the background.
        /// </summary>
        private void EndAnimaPrimaView()
        {
            start_stack_layout.Children.Remove(goto_map_cnt);

            main_cnt.Children.Remove(start_cnt);

            int t = main_cnt.Children.IndexOf(nav_stack_cnt);

            main_cnt.Children.Insert(t, goto_map_cnt);

            goto_map_cnt.TranslationY = 0;

            search_bar.EnableClear();

            if (isCambia == true)
            {
                goto_map_cnt.Style = (Style)Application.Current.Resources["SearchBarCambiaComuneStyle"];
                gp_results_cnt.TranslationY = nav_stack_cnt.TranslationY = 60;
                var m = nav_stack_frame.Margin;
                m.Bottom += 60;
                nav_stack_frame.Margin = m;
            }
            else
            {
                goto_map_cnt.Style = (Style)Application.Current.Resources["SearchBarOpenedStyle"];
            }

            Localize().SafeFireAndForget();
        }

        /// <summary>
        /// Works only when location permission is already granted: it gets a location, stores it in
        /// Globals and queries the nearest municipality. Without permission, or on an exception,
        /// the search bar is made usable instead; in first-run mode the entry also takes focus.
        /// </summary>
        private async Task Localize()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (status == PermissionStatus.Granted)
                {
                    Xamarin.Essentials.Location loc = await GetLocation();

                    if (loc != null)
                    {
                        // Coordinates are narrowed to float because the API input and Globals take
                        // float values.
                        float lat = (float)loc.Latitude;
                        float lon = (float)loc.Longitude;
                        float acc = (float)loc.Accuracy.Value;

                        Globals.CurrentPositionSet(lat, lon, acc);

                        QueryNearMunicipality(lat, lon);
                    }
                }
                else
                {
                    search_bar.IsVisible = true;
                    search_bar.IsEnabled = true;

                    if (isCambia == false)
                    {
                        search_bar.search_bar_entry.Focus();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "Localize", e.ToString());

                search_bar.IsVisible = true;
                search_bar.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reopens the results if the list still has items, and hides the proceed button while the
        /// user searches. It is attached after each API response and detached by
        /// GP_Search_Bar_ChiudiCerca.
        /// </summary>
        private void GP_Search_Bar_Focused(object sender, FocusEventArgs e)
        {
            if (gp_results.ItemsSource != null)
            {
                gp_results_cnt.IsVisible = true;
            }

            Nav_DisabilitaProcedi();
        }

        private void GP_Search_Bar_TextChanged(object sender, TextChangedEventArgs e)
        {
            Fendenia.Utils.Logger.Log(Logger.LogSeverity.DEBUG, TAG, "GP_Search_Bar_TextChanged", $"{e.NewTextValue}  {e.OldTextValue}");

            // Empty text hides the results and drops them, so a later focus does not reopen old
            // items.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                gp_results_cnt.IsVisible = false;

                gp_results.ItemsSource = null;
            }
        }

        private void GP_Search_Bar_PlacesRetrieved(object sender, AutoCompleteResult result)
        {

            // Assigned even when null or empty so stale predictions are replaced; the container
            // shows only when at least one prediction exists.
            gp_results.ItemsSource = result.AutoCompletePlaces;

            if (result.AutoCompletePlaces != null && result.AutoCompletePlaces.Count > 0)
            {
                gp_results_cnt.IsVisible = true;
            }
            else
            {
                gp_results_cnt.IsVisible = false;
            }
        }

        /// <summary>
        /// Takes the first selected prediction and cancels any pending municipality request. It
        /// then fetches place details in the background with the search bar's session GUID. On
        /// success it closes the results on the main thread and queries with the place coordinates;
        /// a missing latitude or longitude becomes 0.
        /// </summary>
        private void GP_Search_Bar_ItemSelected(object sender, SelectionChangedEventArgs e)
        {
            AutoCompletePrediction prediction = e.CurrentSelection.Cast<object>().FirstOrDefault() as AutoCompletePrediction;
            if (prediction == null) return;

            if (apiInput != null && apiInput.IsExecuting()) apiInput.Cancel();

            // Clearing the selection raises SelectionChanged again with nothing selected, and the
            // null check above returns early for it.
            gp_results.SelectedItem = null;

            _ = Task.Run(async () =>
            {
                Place p = await Places.GetPlace(prediction.Place_ID, GooglePlacesApiKey, search_bar.SessionGuid);

                if (p != null)
                {

                    Device.BeginInvokeOnMainThread(GP_Search_Bar_ChiudiCerca);

                    if (apiInput != null && apiInput.IsExecuting()) apiInput.Cancel();
                    float lat = (p.Latitude.HasValue == false) ? 0f : (float)p.Latitude;
                    float lon = (p.Longitude.HasValue == false) ? 0f : (float)p.Longitude;

                    QueryNearMunicipality(lat, lon);
                }
                // A new GUID starts a fresh autocomplete session after every details lookup,
                // whether a place was found or not.
                search_bar.SessionGuid = Guid.NewGuid();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Empties the search and its results; if a municipality is already held, the proceed
        /// button comes back.
        /// </summary>
        private void GP_Search_Bar_Clear()
        {
            gp_results_cnt.IsVisible = false;
            search_bar.search_bar_entry.Text = string.Empty;
            gp_results.ItemsSource = null;

            if (municipality != null) Nav_AbilitaProcedi();
        }

        private void GP_Search_Bar_ChiudiCerca()
        {
            // Unsubscribing stops a refocus from reopening results until the next API response
            // subscribes the handler again.
            search_bar.Focused -= GP_Search_Bar_Focused;
            gp_results_cnt.IsVisible = false;
        }

        /// <summary>
        /// Tries the cached last-known location first and asks for a fresh fix only when none
        /// exists. It returns null when no location is available or any exception is thrown.
        /// </summary>
        private async Task<Xamarin.Essentials.Location> GetLocation()
        {
            Xamarin.Essentials.Location loc = null;

            try
            {
                loc = await Geolocation.GetLastKnownLocationAsync();

                if (loc == null)
                {
                    // Medium accuracy with the 30-second timeout from
                    // positionRequestTimeoutSeconds.
                    loc = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(positionRequestTimeoutSeconds)));
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GetLocation", e.ToString());
            }

            return loc;
        }

        /// <summary>
        /// One request object is reused. If it is still executing, the new coordinates are dropped,
        /// not queued; callers cancel it first when they want to replace it. The result comes back
        /// through OnApiCallComplete because this page is the callback.
        /// </summary>
        private void QueryNearMunicipality(float lat, float lon)
        {
            if (apiInput == null) apiInput = new ApiNearMunicipalitiesInput();

            if (apiInput.IsExecuting()) return;

            apiInput.lat = lat;
            apiInput.lon = lon;

            apiInput.Execute<ApiNearMunicipalitiesOutput>(this);
        }

        /// <summary>
        /// Upper bound for the fresh location fix in GetLocation.
        /// </summary>
        private const double positionRequestTimeoutSeconds = 30;

        /// <summary>
        /// Single near-municipalities request, cancelled before a selected place is resolved and
        /// when the page disappears.
        /// </summary>
        private ApiNearMunicipalitiesInput apiInput = null;

        /// <summary>
        /// Dispatches on the exact runtime type of the input; any other input type is ignored.
        /// </summary>
        public void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output)
        {
            if (input.GetType() == typeof(ApiNearMunicipalitiesInput))
            {
                OnApiCallCompleteNearMunicipalities((ApiNearMunicipalitiesInput)input, result, (ApiNearMunicipalitiesOutput)output);

            }
            else if (input.GetType() == typeof(ApiInfoPageInput)) {

                OnApiCallCompleteInfoPage((ApiInfoPageInput)input, result, (ApiInfoPageOutput)output);
            }
        }

        private void OnApiCallCompleteNearMunicipalities(ApiNearMunicipalitiesInput input, HttpStatusCode result, ApiNearMunicipalitiesOutput output)
        {
            // Subscribed on every response, success or failure, so the search bar reacts to focus
            // again after a lookup.
            search_bar.Focused += GP_Search_Bar_Focused;

            // A non-OK status shows an error modal and keeps the previous municipality and pin.
            if (result != HttpStatusCode.OK)
            {
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreRicercaComune);

                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallComplete", "http error : " + result.ToString());

                return;
            }

            if (output != null && output.municipalities != null && output.municipalities.Count > 0)
            {
                // With several matches the first in the returned list is used.
                municipality = output.municipalities.First();

                // Old pins are cleared so only the current municipality is marked;
                // Map_SelectedPin_Changed enables the proceed button when a pin becomes selected.
                map.Pins.Clear();

                Pin pin = new Pin
                {

                    Type = PinType.Place,
                    Label = municipality.name,
                    Position = new Position(municipality.centerLat, municipality.centerLon),
                    Tag = municipality.name,
                    Icon = BitmapUtils.GetBitmapDescriptor("map_pin"),
                    IsVisible = true,
                    InfoWindowAnchor = new Xamarin.Forms.Point(0.5, 0.1f),
                };

                map.Pins.Add(pin);

                map.SelectedPin = pin;

                // Centres the map on the municipality with a 5 km radius, animated.
                map.MoveToRegion(MapSpan.FromCenterAndRadius(pin.Position, Distance.FromMeters(5000.0)), true);
            }
            else
            {
                // No match clears the selection and hides the button before the not-found modal
                // appears.
                municipality = null;

                Nav_DisabilitaProcedi();

                ErroreGenerico.DisplayErrorModal(AppResources.ComuneNonTrovato);
            }
        }

        /// <summary>
        /// Hides the overlay first. A non-OK status or null output shows an error modal; blank
        /// content is only logged. Otherwise the HTML goes to the web view model, and the overlay
        /// fades to 0.7 while the web view slides up from one screen height, both over 500 ms.
        /// </summary>
        private void OnApiCallCompleteInfoPage(ApiInfoPageInput input, HttpStatusCode result, ApiInfoPageOutput output) {

            webview_cnt.IsVisible = false;
            webview_cnt.IsEnabled = false;

            if (result != HttpStatusCode.OK)
            {
                webview_cnt.IsVisible = false;
                webview_cnt.IsEnabled = false;
                
                ErroreGenerico.DisplayErrorModal(AppResources.ErroreInfoPage);

                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "http error : " + result.ToString());

                return;
            }

            if (output == null)
            {
                webview_cnt.IsVisible = false;
                webview_cnt.IsEnabled = false;

                ErroreGenerico.DisplayErrorModal(AppResources.ErroreInfoPage);

                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "output is null");

                return;
            }
            else if(string.IsNullOrWhiteSpace(output.content))
            {
                webview_cnt.IsVisible = false;
                webview_cnt.IsEnabled = false;

                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnApiCallCompleteInfoPage", "content is null or empty");

                return;
            }

            WebViewVM webviewVM = (WebViewVM)webview.BindingContext;
            if (webviewVM != null)
            {
                webviewVM.HtmlStr = output.content;
            }

            modaloverlay.Opacity = 0;
            webview.TranslationY = ScreenUtils.DeviceHeight;
            webview_cnt.IsVisible = true;
            webview_cnt.IsEnabled = true;

            webview.TranslateTo(0, 0, 500, Easing.CubicOut);
            modaloverlay.FadeTo(0.7, 500, Easing.CubicOut);
        }

        private void Map_InfoWindow_LongClicked(object sender, InfoWindowLongClickedEventArgs e)
        {

        }

        private void Map_InfoWindow_Clicked(object sender, InfoWindowClickedEventArgs e)
        {

        }

        private void Map_SelectedPin_Changed(object sender, SelectedPinChangedEventArgs e)
        {
            // A null selection means a deselection, which leaves the button as it is.
            if (null == e.SelectedPin) return;

            Nav_AbilitaProcedi();
        }

        private void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            Nav_AbilitaProcedi();
        }

        private void Map_MapClicked(object sender, MapClickedEventArgs e)
        {

        }

        /// <summary>
        /// Pushes a sub-step view. The previous top view gets OnDisappearing and is removed from
        /// the visible children, and the new one is added and gets OnAppearing. Each push restarts
        /// the overlay fade to 0.5 and the frame slide-up, even when the stack is already open.
        /// </summary>
        public void AddNavStep(BaseCV view)
        {
            lock (this)
            {

                nav_stack.Children.Clear();

                if (navStack == null)
                {
                    navStack = new List<BaseCV>();
                }

                if (navStack.Count > 0)
                {
                    navStack[navStack.Count - 1].OnDisappearing();
                }

                navStack.Add(view);

                nav_stack_overlay.Opacity = 0;
                nav_stack_frame.TranslationY = ScreenUtils.DeviceHeight;
                nav_stack_cnt.IsVisible = true;

                nav_stack.Children.Add(view);
                view.OnAppearing();

                nav_stack_overlay.FadeTo(0.5, 500, Easing.CubicOut);
                nav_stack_frame.TranslateTo(0, 0, 500, Easing.CubicOut);
            }

        }

        /// <summary>
        /// Pops the top view. If another remains, it is shown again without animation. When the
        /// stack ends up empty, the overlay is hidden and the proceed button is re-evaluated.
        /// </summary>
        public void RemoveNavStep()
        {
            lock (this)
            {

                nav_stack.Children.Clear();

                if (navStack == null || navStack.Count == 0)
                {
                    nav_stack_cnt.IsVisible = false;
                    Nav_AbilitaProcedi();
                    return;
                }

                BaseCV c = navStack[navStack.Count - 1];
                c.OnDisappearing();
                navStack.RemoveAt(navStack.Count - 1);

                if (navStack.Count > 0)
                {
                    c = navStack[navStack.Count - 1];
                    nav_stack.Children.Add(c);
                    c.OnAppearing();
                    return;
                }

                nav_stack_cnt.IsVisible = false;
                Nav_AbilitaProcedi();
            }

        }

        /// <summary>
        /// Back closes the info view first, then pops a sub-step, then pops the page in change
        /// mode; in first-run mode it is swallowed.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (IsOpenInfoView())
            {
                CloseInfoViewAsync().SafeFireAndForget();
                return;
            }
            
            if (navStack != null && navStack.Count > 0)
            {
                RemoveNavStep();
                return;
            }

            if (isCambia == false)
            {
                // do nothing
                return;
            }
            else
            {
                Pop().SafeFireAndForget();
            }
        }

        private void Nav_DisabilitaProcedi()
        {
            rootViewBindingContext.BtnIsVisible = false;
        }

        /// <summary>
        /// Chooses what proceed does from the municipality, in this order. Household geolocation
        /// opens the addresses step, and enabled streets open the zones step. Child areas leave the
        /// button hidden with no action, and any other municipality saves and goes to the main
        /// page. Each command hides the button before acting, and none can execute while the page
        /// is busy.
        /// </summary>
        private void Nav_AbilitaProcedi()
        {
            if (municipality == null)
            {
                Nav_DisabilitaProcedi();
                return;
            }

            rootViewBindingContext.BtnIsVisible = true;

            if (municipality.geoLocationType == (int)RlmMunicipality.GeolocationType.HOUSEHOLD)
            {
                rootViewBindingContext.ProceedCmd = new Command<string>((val) =>
                {
                    Nav_DisabilitaProcedi();
                    Nav_Procedi_Comune_Utenze();
                },
                (ar) =>
                {
                    return !rootViewBindingContext.IsBusy;
                });
            }
            else if (municipality.streetsEnabled == true)
            {
                rootViewBindingContext.ProceedCmd = new Command<string>((val) =>
                {
                    Nav_DisabilitaProcedi();
                    Nav_Procedi_Comune_Zone_Vie();
                },
                (ar) =>
                {
                    return !rootViewBindingContext.IsBusy;
                });
            }
            else if (municipality.children != null && municipality.children.Count > 0)
            {
                // Municipalities with children that are neither household-located nor
                // street-enabled get no proceed action here.
                Nav_DisabilitaProcedi();
                return;
            }
            else
            {
                rootViewBindingContext.BtnIsVisible = true;
                
                rootViewBindingContext.ProceedCmd = new Command<string>((val) =>
                {
                    Nav_DisabilitaProcedi();
                    SalvaArea();
                    Nav_Procedi_Pagina_Principale();
                },
                (ar) =>
                {
                    return !rootViewBindingContext.IsBusy;
                });
            }

            // Every branch that reaches this point gets the same visible button and label.
            rootViewBindingContext.BtnIsVisible = true;
            rootViewBindingContext.LabelProceedBtn = AppResources.Procedi;
        }

        private void Nav_Procedi_Comune_Zone_Vie()
        {
            if (municipality == null) return;

            // The zones view receives this page so it can reach methods such as AddNavStep and
            // OpenInfoView.
            SelezioneComune_ZoneCV v = new SelezioneComune_ZoneCV(this, municipality);

            AddNavStep(v);
        }

        private void Nav_Procedi_Comune_Utenze()
        {
            if (municipality == null) return;


            SelezioneComune_IndirizziCV v = new SelezioneComune_IndirizziCV(this, municipality);

            AddNavStep(v);
        }

        /// <summary>
        /// Saves the municipality, then its customer; CustomerUpdated is sent only when the
        /// customer save reports success.
        /// </summary>
        private void SalvaArea()
        {
            if (municipality == null) return;

            RlmMunicipality.SaveMunicipality(municipality);

            if (RlmCustomer.SaveCustomer(municipality.customerId, municipality.customerName, municipality.areaLogoUrl))
            {
                Messaging.SendMessage("CustomerUpdated", 0);
            }
            else
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "SalvaArea", "saving customer");
            }
        }

        /// <summary>
        /// The data updater is stopped before the municipality, POI cache, connector status, alarms,
        /// calendar and communications are reset, and started again afterwards, so it only runs against the new
        /// state. Replacing MainPage discards this page.
        /// </summary>
        public void Nav_Procedi_Pagina_Principale()
        {

            DataUpdater.GetInstance().Stop();

            RlmMunicipality.LogMunicipality();

            PrefsHelper.SetLocalizationStatus(true);

            Messaging.SendMessage("MunicipalityUpdated", 0);

            PoiCacheManager.GetInstance().Clear();

            PrefsHelper.SetConnectorStatus(false);

            DependencyService.Get<ICalendarAlarmUtils>().ClearAllAlarms();

            RlmCalendarEntry.DeleteCalendar();

            RlmCommunication.DeleteCommunications();

            DataUpdater.GetInstance().Start();

            // Set before the new AppShell is constructed, so it is already in place when the shell
            // starts.
            AppShell.show_comune = true;
            
            Application.Current.MainPage = new AppShell();
        }

        #region info_
        /// <summary>
        /// A busy guard on the web view model stops overlapping closes. The slide-down is not
        /// awaited, but the fade is, and both last 500 ms, so hiding and clearing the HTML happen
        /// after both finish.
        /// </summary>
        public async Task CloseInfoViewAsync() {
            WebViewVM webviewVM = (WebViewVM)webview.BindingContext;
            if (webviewVM != null)
            {
                if (webviewVM.IsBusy == true) return;
                webviewVM.IsBusy = true;
            }

            webview.TranslateTo(0, ScreenUtils.DeviceHeight, 500, Easing.CubicIn).SafeFireAndForget();
            await modaloverlay.FadeTo(0, 500, Easing.CubicIn);

            webview_cnt.IsVisible = false;
            webview_cnt.IsEnabled = false;

            if (webviewVM != null)
            {
                webviewVM.HtmlStr = "";
                webviewVM.IsBusy = false;
            }
        }

        /// <summary>
        /// Works only for a street that has an info page. It requests the sub-area info template
        /// for that area with this page as callback. The title is set at once; the overlay appears
        /// later, in OnApiCallCompleteInfoPage.
        /// </summary>
        public void OpenInfoView(ZonaVM street) {
            if (street == null || street.HasInfoPage == false) return;

            Hashtable hash = new Hashtable
            {
                { "PAGE_TEMPLATE_TYPE", ApiInfoPageType.SCHEDA_INFORMATIVA_SUBAREA },
                { "AREA_ID", street.AreaId }
            };
            InfosDownload.Download(hash, this);

            WebViewVM webviewVM = (WebViewVM)webview.BindingContext;
            if (webviewVM != null)
            {
                webviewVM.Title = street.Name;
            }
        }

        public bool IsOpenInfoView() {
            // Every closing path sets both flags to false, so either one being false means closed.
            return webview_cnt.IsVisible && webview_cnt.IsEnabled;
        }
        #endregion
    }
}
