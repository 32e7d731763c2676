/*
 * Plain data types for Places autocomplete replies and request fragments.
 * AutoCompleteResult.FromJson walks the "predictions" array of a parsed JSON reply and builds an
 * AutoCompletePrediction for each entry, keeping the non-null ones, while AddressComponent reads a
 * single address part. Components and LocationBias render themselves through ToString as
 * query-string fragments that begin with "&", ready to append to a request URL.
 * GoogleAPILanguageHelper maps the language enum to a two-letter code.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fendenia.Utils.GooglePlaces.PlacesSearchBar
{
    /// <summary>
    /// One address part, holding its long and short names and the type tags attached to it.
    /// </summary>
    public class AddressComponent
    {
        public string LongName { get; }
        public string ShortName { get; }

        public IReadOnlyCollection<string> Types { get; }

        public AddressComponent(string longcomp, string shortcomp, IEnumerable<string> types)
        {
            LongName = longcomp;
            ShortName = shortcomp;

            // Copying into a new list before wrapping it means later changes to the caller's
            // sequence do not show through Types.
            Types = new List<string>(types).AsReadOnly();
        }

        /// <summary>
        /// Reads the long_name, short_name and types keys. Each entry of the types array is read
        /// here, because the constructor copies the sequence right away.
        /// </summary>
        public static AddressComponent FromJSON(JObject json)
        {
            return new AddressComponent(json["long_name"].Value<string>(),
                                        json["short_name"].Value<string>(),
                                        json["types"].Value<JArray>().Select(p => p.Value<string>()));
        }

        /// <summary>
        /// Prefers the long name and falls back to the short name when the long one is null or
        /// whitespace. When both are missing it returns an empty string rather than null.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(LongName))
            {
                return LongName;
            }
            return ShortName ?? string.Empty;
        }
    }

    public class AutoCompletePrediction
    {
        #region Public Properties

        public string Description { get; set; }

        public string ID { get; set; }

        public string Place_ID { get; set; }

        public string Reference { get; set; }

        public string MainText { get; set; }

        public string SecondaryText { get; set; }

        public List<string> Terms { get; set; }

        public List<string> Types { get; set; }

        #endregion

        /// <summary>
        /// Only Place_ID, MainText and SecondaryText are filled. The object is created before any
        /// field is read, so an exception from a missing key is swallowed and the partly filled
        /// object is returned. The other properties keep their defaults.
        /// </summary>
        public static AutoCompletePrediction FromJson(JObject json)
        {
            AutoCompletePrediction rs = null;

            try
            {
                rs = new AutoCompletePrediction();

                rs.Place_ID = json["place_id"].Value<string>();
                rs.MainText =
                    json["structured_formatting"]["main_text"].Value<string>();
                rs.SecondaryText =
                    json["structured_formatting"]["secondary_text"].Value<string>();
            }
            catch (Exception)
            { }

            return rs;
        }
    }

    public class AutoCompleteResult : EventArgs
    {
        #region Public Properties

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("predictions")]
        public
            List<AutoCompletePrediction> AutoCompletePlaces
        { get; set; }

        #endregion

        /// <summary>
        /// Builds a fresh list and skips any prediction whose FromJson returns null, so
        /// AutoCompletePlaces holds only parsed entries.
        /// </summary>
        public static AutoCompleteResult FromJson(JObject result)
        {
            AutoCompleteResult rs = new AutoCompleteResult();

            rs.Status = result["status"].Value<string>();

            rs.AutoCompletePlaces = new List<AutoCompletePrediction>();
            foreach (JToken prediction in result["predictions"].Value<JArray>())
            {
                AutoCompletePrediction autoCompletePlace =
                    AutoCompletePrediction.FromJson(prediction.Value<JObject>());
                if (autoCompletePlace != null)
                {
                    rs.AutoCompletePlaces.Add(autoCompletePlace);
                }
            }

            return rs;
        }
    }

    public class Components
    {
        private string components;
        /// <summary>
        /// Holds a raw filter string, which ToString prefixes as is, without encoding; for example
        /// "country:it" becomes "&amp;components=country:it".
        /// </summary>
        public Components(string components)
        {
            this.components = components;
        }

        public override string ToString()
        {
            return "&components=" + components;
        }
    }

    class GoogleAPILanguageHelper
    {
        /// <summary>
        /// Unset, and any value without its own case, falls back to "it", the same default the
        /// localization helpers use.
        /// </summary>
        public static string ToAPIString(GoogleAPILanguage lng)
        {
            switch (lng)
            {
                case GoogleAPILanguage.Bulgarian: return "bg";
                case GoogleAPILanguage.ChineseSimplified: return "zh";
                case GoogleAPILanguage.English: return "en";
                case GoogleAPILanguage.French: return "fr";
                case GoogleAPILanguage.German: return "de";
                case GoogleAPILanguage.Italian: return "it";
                case GoogleAPILanguage.Romanian: return "ro";
                case GoogleAPILanguage.Russian: return "ru";
                case GoogleAPILanguage.Spanish: return "es";
                case GoogleAPILanguage.Ukrainian: return "uk";
                case GoogleAPILanguage.Unset: return "it";
            }
            return "it";
        }
    }

    public class LocationBias
    {
        public readonly double latitude;
        public readonly double longitude;
        public readonly int radius;

        public LocationBias(double latitude, double longitude, int radius)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.radius = radius;
        }

        /// <summary>
        /// For latitude 45.5, longitude 9.25 and radius 500 this yields
        /// "&amp;location=45.5,9.25&amp;radius=500".
        /// </summary>
        public override string ToString()
        {
            // Make sure dots are used as decimal separators instead of commas.
            string lat = latitude.ToString(CultureInfo.InvariantCulture);
            string lng = longitude.ToString(CultureInfo.InvariantCulture);
            return string.Format("&location={0},{1}&radius={2}", lat, lng, radius);
        }
    }
}
