/*
 * Provides a city search bar backed by the Places web service, plus a static helper that fetches
 * one place's coordinates. Each text change in the bar starts an autocomplete request without
 * waiting for earlier ones. Both the bar and the helper use the shared HttpClient and the base
 * address from Places. Answers are handed on, on the main thread, only while the entry still shows
 * the text they were asked for.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Fendenia.Renderers;
using Fendenia.Utils.Command;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Fendenia.Utils.GooglePlaces.PlacesSearchBar
{
    public enum PlaceType
    {
        Cities
    }

    public enum GoogleAPILanguage
    {
        Bulgarian,
        ChineseSimplified,
        English,
        French,
        German,
        Italian,
        Romanian,
        Russian,
        Spanish,
        Ukrainian,
        Unset
    }

    public class Place
    {
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    /// <summary>
    /// Calls the Places web service: the service's own address, or FENDENIA_PLACES_URL when set.
    /// </summary>
    public static class Places
    {
        private const string TAG = "Places";
        /// <summary>
        /// One client for every request, shared by PlacesBar searches and GetPlace.
        /// </summary>
        internal static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Evaluated on each access, not cached here.
        /// </summary>
        internal static string BaseUrl =>
            SysConstants.Setting("FENDENIA_PLACES_URL", "https://maps.googleapis.com/maps/api/place");

        /// <summary>
        /// Asks only for the geometry field; returns null when the answer has no
        /// result.geometry.location, or when the request or parsing throws, after logging the
        /// error.
        /// </summary>
        public static async Task<Place> GetPlace(string placeId, string apiKey, Guid session)
        {
            try
            {
                string url = BaseUrl + "/details/json?placeid=" + Uri.EscapeDataString(placeId)
                    + "&key=" + Uri.EscapeDataString(apiKey) + "&sessiontoken=" + session + "&fields=geometry";
                JObject json = JObject.Parse(await client.GetStringAsync(url));
                JToken location = json["result"]?["geometry"]?["location"];
                if (location == null)
                    return null;
                return new Place { Latitude = location.Value<double>("lat"), Longitude = location.Value<double>("lng") };
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GetPlace", ex.ToString());
                return null;
            }
        }
    }

    /// <summary>
    /// Search bar that asks Places autocomplete for the typed text and raises PlacesRetrieved with
    /// the predictions; the image clears the text when clearing is enabled.
    /// </summary>
    public class PlacesBar : ContentView
    {
        private const string TAG = "PlacesBar";

        public string ApiKey { get; set; }
        public PlaceType Type { get; set; }
        /// <summary>
        /// Counted after trimming: with 2, " a " sends nothing and "ab" is searched.
        /// </summary>
        public int MinimumSearchText { get; set; } = 2;
        public string Language { get; set; }
        public LocationBias Bias { get; set; }
        /// <summary>
        /// Made once per bar and sent with every autocomplete request of that bar.
        /// </summary>
        public Guid SessionGuid { get; set; } = Guid.NewGuid();

        public SearchBarEntry search_bar_entry { get; }
        public Image search_bar_image { get; }

        public event EventHandler<AutoCompleteResult> PlacesRetrieved;
        /// <summary>
        /// Hides ContentView.Focused; raised when the inner entry gains focus, with this bar as
        /// sender.
        /// </summary>
        public new event EventHandler<FocusEventArgs> Focused;

        /// <summary>
        /// Read by the image's tap handler; after DisableClear a tap leaves the text as it is.
        /// </summary>
        private bool clearEnabled = true;

        public PlacesBar()
        {
            search_bar_entry = new SearchBarEntry { HorizontalOptions = LayoutOptions.FillAndExpand };
            search_bar_image = new Image { Source = "search_bar_default" };
            var clear = new TapGestureRecognizer();
            clear.Tapped += (s, e) => { if (clearEnabled) search_bar_entry.Text = string.Empty; };
            search_bar_image.GestureRecognizers.Add(clear);
            // Not awaited, so requests can overlap; Search drops answers for text that has since
            // changed.
            search_bar_entry.TextChanged += (s, e) => Search(e.NewTextValue).SafeFireAndForget();
            search_bar_entry.Focused += (s, e) => Focused?.Invoke(this, e);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { search_bar_entry, search_bar_image }
            };
        }

        public void DisableClear()
        {
            clearEnabled = false;
        }

        public void EnableClear()
        {
            clearEnabled = true;
        }

        private async Task Search(string text)
        {
            // Null, whitespace-only or too short text sends no request and raises no event.
            if (string.IsNullOrWhiteSpace(text) || text.Trim().Length < MinimumSearchText)
                return;
            // The types filter is fixed to (cities). Bias is appended by its string form and
            // Language without escaping.
            string url = Places.BaseUrl + "/autocomplete/json?input=" + Uri.EscapeDataString(text.Trim())
                + "&types=(cities)&key=" + Uri.EscapeDataString(ApiKey ?? "")
                + "&language=" + Language + Bias + "&sessiontoken=" + SessionGuid;
            // A failed request or parse throws here and is logged by SafeFireAndForget; no event
            // is raised.
            AutoCompleteResult result = AutoCompleteResult.FromJson(JObject.Parse(await Places.client.GetStringAsync(url)));
            // Drops an answer that arrives after the text has changed again.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Compares against the untrimmed text this search started with, so any later edit,
                // even an added space, drops this answer.
                if (search_bar_entry.Text == text)
                    PlacesRetrieved?.Invoke(this, result);
            });
        }
    }
}
