/*
 * Drives a phone host through the maps tab, the report of a missing point and the point map opened
 * from a product detail, and checks the screen dumps, the log of opened links and the report file
 * the test server writes. Two tests instead run in process: one calls the point cache directly,
 * and one feeds map pages their API callbacks on the main thread through SearchJobsTests.OnMain.
 * The Valfiorita and Roccalta helpers start each phone test past the municipality choice. Most
 * actions are followed by a "wait" before the screen is read, because the texts the tests look for
 * only show once the loads behind them finish.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Models.Pref;
using Fendenia.Utils.PoiUtils;
using Fendenia.ViewModel;
using Fendenia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Fendenia.Tests
{
    /// <summary>
    /// Maps of collection points, report of a new point, the POI map from a detail on the phone
    /// host; the rules they rest on in-process.
    /// </summary>
    public class MapJobsTests
    {
        [Fact]
        public void MapsTabShowsDownloadedPointsByTabNarrowsThemByBinAndOpensTheirCard()
        {
            // Valfiorita's setup picks Via dei Tigli, so the map opens on the points of that
            // municipality.
            using var phone = Valfiorita();
            phone.Send("tab Mappe");
            phone.Send("wait");
            string map = phone.Send("screen");
            Assert.Contains("pin \"Vetro\"", map);
            Assert.Contains("pin \"Centro di raccolta\"", map);
            // The oil point belongs to the "Economia circolare" tab, so it is absent from the tab
            // the map opens on.
            Assert.DoesNotContain("Olio vegetale", map);

            // A pin stays when any of its bins is selected; the map refilters when the panel closes.
            Filter(phone, "\"Ingombranti\"");
            // With only Ingombranti chosen, the glass pin drops while the collection centre stays,
            // because the centre also takes Ingombranti, as its card shows below.
            map = phone.Send("screen");
            Assert.DoesNotContain("pin \"Vetro\"", map);
            Assert.Contains("pin \"Centro di raccolta\"", map);
            // A second filter pass that taps Vetro brings the glass pin back.
            Filter(phone, "\"Vetro\"");
            Assert.Contains("pin \"Vetro\"", phone.Send("screen"));

            // The "pin" command taps the marker on the given screen line; the card then shows the
            // point's title, its bins and its description.
            phone.Do("pin", "pin \"Centro di raccolta\"");
            phone.Send("wait");
            string card = phone.Send("screen");
            Assert.Contains("\"Centro di raccolta Valfiorita\"", card);
            Assert.Contains("\"Ingombranti\"", card);
            Assert.Contains("Punto di raccolta nel comune di Valfiorita", card);
            // Both buttons open outside the app; the "opened" log must hold a directions link
            // built from the point's coordinates and the point's own static page.
            phone.Tap("\"Indicazioni stradali\"");
            phone.Send("wait");
            phone.Tap("\"Più informazioni\"");
            phone.Send("wait");
            string opened = phone.Send("opened");
            Assert.Contains("https://www.google.com/maps/dir/?api=1&destination=45.43520,10.98110", opened);
            Assert.Contains("/static/punti/valfiorita-centro.html", opened);
            // The info icon in the card opens the how-to-deliver page of the collection centre;
            // Chiudi closes it again.
            phone.Tap("area_info_green");
            phone.Send("wait");
            Assert.Contains("Come conferire: Centro di raccolta", phone.Send("screen"));
            phone.Tap("\"Chiudi\"");
            phone.Send("wait");
            // The two taps on the card's controls leave it closed, so the point's title is no
            // longer on screen.
            phone.Tap("fre_su_verde");
            phone.Tap("fre_giu_verde");
            phone.Send("wait");
            Assert.DoesNotContain("Centro di raccolta Valfiorita", phone.Send("screen"));

            // The other tab swaps the set of points: the oil point shows and the collection centre
            // goes away.
            phone.Tap("\"Economia circolare\"");
            phone.Send("wait");
            map = phone.Send("screen");
            Assert.Contains("pin \"Olio vegetale esausto\"", map);
            Assert.DoesNotContain("pin \"Centro di raccolta\"", map);

            // The fix is set first so that the current-location button has a position to centre
            // on; 11.0 prints as 11 in the centre line.
            phone.Send("location 45.45 11.0");
            phone.Tap("map_curr_loc");
            phone.Send("wait");
            Assert.Contains("map centre 45.45,11", phone.Send("screen"));
        }

        [Fact]
        public void ReportOfANewPointNeedsLocationPhotoAndTextThenSendsAPoiReport()
        {
            // Roccalta has no zones, so the saved run goes straight to the maps tab.
            using var phone = Roccalta();
            phone.Send("tab Mappe");
            phone.Send("wait");
            phone.Tap("map_poi_report");
            phone.Send("wait");
            // The report page names the municipality that the run saved.
            Assert.Contains("Segnala un punto di raccolta che manca sulla mappa di Roccalta", phone.Send("screen"));
            // The third value of the location drives the quality label: 50 shows "Media" here, and
            // 10 shows "Alta" further down.
            phone.Send("location 45.409 11.145 50");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            Assert.Contains("\"Media\"", phone.Send("screen"));
            phone.Do("type", "entry \"Descrivi", "Manca la campana del vetro");
            phone.Tap("\"Invia\"");
            // Text alone is not enough: without a photo, Invia only shows the hint asking for a
            // photo and a description.
            Assert.Contains("aggiungi una foto e una descrizione", phone.Send("screen"));

            // No fix: the send stays blocked; the camera button takes a photo and locates again.
            phone.Send("location off");
            phone.Tap("\"Riprova\"");
            phone.Tap("\"Invia\"");
            phone.Send("wait");
            // After Riprova with the GPS off, the page is still locating, so the report cannot
            // leave yet.
            Assert.Contains("Rilevamento della posizione in corso", phone.Send("screen"));
            phone.Send("location 45.409 11.145 10");
            // The photo path climbs five folders from the test binary to the repository root, the
            // same place SearchJobsTests.Root points to.
            phone.Send("photo " + Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "FendeniaServer", "photos", "can.jpg"));
            phone.Tap("upload");
            phone.Send("wait");
            Assert.Contains("\"Alta\"", phone.Send("screen"));
            phone.Tap("\"Invia\"");
            phone.Send("wait");
            Assert.Contains("page: SchermataGrazie", phone.Send("screen"));
            // The server replacement keeps what it receives in the data folder PhoneRun gives it.
            string report = File.ReadLines(Path.Combine(Path.GetTempPath(), "fendenia-server-" + Environment.ProcessId, "reports.jsonl"))
                .Last(l => l.Contains("Manca la campana del vetro"));
            Assert.Contains("\"type\":20", report);
            // The latitude in the report is the last fix, 45.409, and not the one that was
            // rejected earlier.
            Assert.Contains("\"lat\":45.409", report);
        }

        [Fact]
        public void PoiMapFromAProductDetailShowsThePointsOfItsPreselectedBins()
        {
            using var phone = Valfiorita();
            phone.Send("tab Cerca");
            // The scanned product's first detail, once expanded, links to a map limited to the
            // bins of that detail.
            phone.Send("scan 8001234500016");
            phone.Send("wait");
            phone.Tap("acc_arr");
            phone.Tap("Vedi i punti di raccolta sulla mappa");
            phone.Send("wait");
            string map = phone.Send("screen");
            Assert.Contains("page: MappaPoi", map);
            Assert.Contains("pin \"Centro di raccolta\"", map);
            // The glass pin is absent because the map starts filtered to the detail's preselected
            // bins, and the collection centre is among them.
            Assert.DoesNotContain("pin \"Vetro\"", map);

            phone.Send("back");
            phone.Send("wait");
            // Two backs leave the map and then the product, which returns the run to the search
            // tab for the next scan.
            phone.Send("back");
            phone.Send("wait");
            phone.Send("scan 8001234500030");
            phone.Send("wait");
            // nth: 1 taps the second expander, the one of the detail whose bins lead to the oil
            // point.
            phone.Do("tap", "acc_arr", nth: 1);
            phone.Tap("Vedi i punti di raccolta sulla mappa");
            phone.Send("wait");
            map = phone.Send("screen");
            Assert.Contains("page: MappaPoi", map);
            Assert.Contains("pin \"Olio vegetale esausto\"", map);
            Assert.DoesNotContain("pin \"Centro di raccolta\"", map);
        }

        [Fact]
        public void PoisAreNotUpdatedWhileTheCacheIsFreshOrTheConnectorIsOff()
        {
            _ = AndroidHead.Activity; // Forms started, as the request's device info needs
            int notUpdated = 0;
            object me = new object();
            // Each PoisNotUpdated message adds one to the counter, so the asserts below count the
            // refusals to download.
            MessagingCenter.Subscribe<string, int>(me, "PoisNotUpdated", (s, a) => notUpdated++);
            string apiUrl = Environment.GetEnvironmentVariable("FENDENIA_API_URL");
            // Points any download that starts at another local address for this test only; the
            // finally block restores the earlier value.
            Environment.SetEnvironmentVariable("FENDENIA_API_URL", "http://127.0.0.1:9");
            try
            {
                PrefsHelper.SetConnectorStatus(true);
                // Marking the points as just updated makes the cache fresh, so even with the
                // connector on the first call refuses: the count becomes 1.
                PrefsHelper.SetPOIsUpdateDate();
                PoiCacheManager.GetInstance().UpdateIfExpired();
                Assert.Equal(1, notUpdated);

                // The last update is set 30 minutes back in the "jprfs" store, and the connector
                // is turned off, so the refusal this time comes from the connector: the count
                // becomes 2.
                Preferences.Set("pois_last_update", DateTime.UtcNow.AddMinutes(-30), "jprfs");
                PrefsHelper.SetConnectorStatus(false);
                PoiCacheManager.GetInstance().UpdateIfExpired();
                Assert.Equal(2, notUpdated);

                // Expired with the connector on: the download starts instead.
                PrefsHelper.SetConnectorStatus(true);
                PoiCacheManager.GetInstance().UpdateIfExpired();
                // The count stays at 2 because this call sends no refusal message.
                Assert.Equal(2, notUpdated);
            }
            finally
            {
                Environment.SetEnvironmentVariable("FENDENIA_API_URL", apiUrl); // the in-process tests' silent server stays
                MessagingCenter.Unsubscribe<string, int>(me, "PoisNotUpdated");
            }
        }

        [Fact]
        public void ALateInfoPageOfAnotherPointLeavesTheOpenCardAsItIs()
        {
            // The same check runs on the home map and on the point map, each paired with the
            // details view model of its own page.
            foreach (var (map, details) in SearchJobsTests.OnMain(() =>
            {
                var home = new MappeHome();
                var poiMap = new MappaPoi();
                return new (IApiCallback, MapsPoiDetailsVM)[]
                {
                    (home, ((MapsHomeVM)home.BindingContext).PoiDetailsBC),
                    (poiMap, ((MapsVM)poiMap.BindingContext).PoiDetailsBC),
                };
            }))
            {
                // Point 1 was tapped, then point 2, whose page came back first.
                SearchJobsTests.OnMain(() =>
                {
                    // The details show point 2, so the later answer for point 1 must not replace
                    // its text: ExtendedInfo stays "Punto 2".
                    details.PoiId = 2;
                    map.OnApiCallComplete(PoiInfoPage(2), HttpStatusCode.OK, new ApiInfoPageOutput { content = "Punto 2" });
                    map.OnApiCallComplete(PoiInfoPage(1), HttpStatusCode.OK, new ApiInfoPageOutput { content = "Punto 1" });
                    return 0;
                });
                Assert.Equal("Punto 2", details.ExtendedInfo);
            }
        }

        /// <summary>
        /// The poiId in the input is what tells an answer for one point apart from an answer for
        /// another.
        /// </summary>
        static ApiInfoPageInput PoiInfoPage(int poiId) =>
            new ApiInfoPageInput { templateType = (int)ApiInfoPageType.SCHEDA_INFORMATIVA_POI, poiId = poiId };

        static void Filter(PhoneRun phone, string bin)
        {
            // Opens the panel, toggles the bin and closes the panel; per the note above, the map
            // only refilters on that close.
            phone.Tap("map_filters");
            phone.Send("wait");
            phone.Tap(bin);
            phone.Tap("Chiudi i filtri");
            phone.Send("wait");
        }

        // Valfiorita has zones: found by GPS, then a street of Borgo Nord.
        static PhoneRun Valfiorita()
        {
            // Saved starts at the given GPS fix; the street pick and Procedi then save the zone
            // that holds that street.
            var phone = PhoneRun.Saved("45.44 10.99");
            phone.Do("select", "Via dei Tigli");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            return phone;
        }

        // Roccalta has no zones: found by GPS, saved by Procedi.
        static PhoneRun Roccalta() => PhoneRun.Saved("45.41 11.15");
    }
}
