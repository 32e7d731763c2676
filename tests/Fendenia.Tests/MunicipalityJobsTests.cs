/*
 * Runs each municipality job on a fresh phone host and checks the screen dump, the alarm list and
 * the log of opened links after each step. Chosen starts a run at the municipality search, with
 * the GPS at a position or off; the position decides which test municipality is found and so which
 * path the later taps follow: zones, address and house number, direct save, or no customer. Only
 * the tutorial test starts earlier, at the first slide. Line, Type and Items read the text screen
 * dump: Line takes the first word of a matching line, Type uses it to address an entry, and Items
 * picks the list rows.
 */
using System.Linq;
using Xunit;

namespace Fendenia.Tests
{
    /// <summary>
    /// The jobs around the municipality on the phone host, from the start: tutorial, choosing and
    /// changing the municipality, its home page, the survey, settings and the error page.
    /// Server data: 101 Valfiorita (zones, forced info page), 102 San Martino del Colle (address
    /// and house number), 103 Roccalta (direct save), 104 Pratolungo (no customer).
    /// </summary>
    public class MunicipalityJobsTests
    {
        [Fact]
        public void AppStartSyncsTheMunicipalityDataAndBackLeadsToTheSearchTab()
        {
            // This position finds Roccalta, which saves on Procedi without asking for a street.
            using var phone = Chosen("45.41 11.15");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            phone.Tap("\"Impostazioni\"");
            phone.Send("wait");
            // The settings page lists the result of the data sync done at start, which must read
            // OK.
            Assert.Contains("- OK", phone.Send("screen"));
            phone.Send("back");
            // The first back returns from settings to the municipality home, and the second leaves
            // the municipality tab for the search tab.
            Assert.Contains("page: ComuneHome", phone.Send("screen"));
            phone.Send("back");
            Assert.Contains("shell tab: \"Cerca\"", phone.Send("screen"));
        }

        [Fact]
        public void TutorialSwipedToTheLastSlideShowsOkThatLeadsToSelection()
        {
            // A new run, unlike Chosen, starts on the first tutorial slide.
            using var phone = new PhoneRun();
            phone.Send("swipe");
            // After one swipe, Salta is still offered; after the third swipe the OK button shows
            // instead.
            Assert.Contains("\"Salta\"", phone.Send("screen"));
            phone.Send("swipe");
            phone.Send("swipe");
            Assert.Contains("button \"OK\"", phone.Send("screen"));
            phone.Tap("\"OK\"");
            Assert.Contains("page: SelezioneComune", phone.Send("screen"));
        }

        [Fact]
        public void PlaceSearchPinAddressAndHouseNumberSaveTheMunicipalityAndOpenComune()
        {
            // With the GPS off, the municipality is found only by typing its name.
            using var phone = Chosen(null);
            Type(phone, "\"Cerca comune", "San");
            phone.Tap("\"San Martino del Colle\"");
            phone.Send("wait");
            // Line takes the first word of the pin's screen line, which the "pin" command uses to
            // tap that marker.
            phone.Send("pin " + Line(phone.Send("screen"), "pin \"San Martino"));
            phone.Tap("\"Procedi\"");
            // This municipality asks for a street and then a house number; "Ro" and "12" narrow
            // the lists down to the items tapped next.
            Type(phone, "\"Cerca\"", "Ro");
            phone.Tap("\"Via Roma\"");
            phone.Tap("\"Procedi\"");
            Type(phone, "\"Cerca\"", "12");
            phone.Tap("item \"12\"");
            phone.Tap("\"Procedi\"");
            // The summary before saving must show both the street and the municipality.
            string summary = phone.Send("screen");
            Assert.Contains("text \"Via Roma\"", summary);
            Assert.Contains("text \"San Martino del Colle\"", summary);
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            string comune = phone.Send("screen");
            Assert.Contains("shell tab: \"Comune\" page: ComuneHome", comune);
            Assert.Contains("text \"San Martino del Colle\"", comune);
        }

        [Fact]
        public void ZoneWithInfoPageShowsItOnceBeforeSaving()
        {
            // This position finds Valfiorita, whose zones come up as a list of streets.
            using var phone = Chosen("45.44 10.99");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            phone.Tap("\"Maggiori informazioni\"");
            phone.Send("wait");
            // Maggiori informazioni shows the zone's info page before any street is chosen.
            Assert.Contains("La raccolta nella zona Centro", phone.Send("screen"));
            phone.Send("back");
            phone.Send("wait");
            phone.Tap("\"Corso Italia\"");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            // Picking Corso Italia shows the Centro info page again before saving; after Chiudi,
            // Procedi saves and the home shows the zone.
            Assert.Contains("La raccolta nella zona Centro", phone.Send("screen"));
            phone.Tap("\"Chiudi\"");
            phone.Send("wait");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            string comune = phone.Send("screen");
            Assert.Contains("shell tab: \"Comune\" page: ComuneHome", comune);
            Assert.Contains("text \"Centro\"", comune);
        }

        [Fact]
        public void EmptyOrShortSearchQueriesListNoPlacesAndEveryZone()
        {
            using var phone = Chosen("45.44 10.99");
            Type(phone, "\"Cerca comune", "Va");
            // Two letters are too short for a place search, so no place is listed, while the pin
            // found by GPS is still there.
            Assert.DoesNotContain("Verona, Italia", phone.Send("screen"));
            phone.Send("pin " + Line(phone.Send("screen"), "pin \"Valfiorita"));
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            Type(phone, "\"Cerca\"", "tigli");
            // "tigli" leaves a single street in the list.
            Assert.Single(Items(phone.Send("screen")));
            phone.Tap("\"Svuota la casella di ricerca\"");
            phone.Send("wait");
            string all = phone.Send("screen");
            // Clearing the search lists every zone street, eight in all, and hides Procedi because
            // no street is chosen.
            Assert.Equal(8, Items(all).Count());
            Assert.DoesNotContain("\"Procedi\"", all);
        }

        [Fact]
        public void ChangeMunicipalityClearsTheAlarmsAndReloadsTheData()
        {
            using var phone = Chosen("45.41 11.15");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            // Roccalta's data sets alarms, so the list is not empty before the change.
            Assert.DoesNotContain("no alarms", phone.Send("alarms"));
            phone.Tap("\"Cambia\"");
            phone.Send("wait");
            Type(phone, "\"Cerca comune", "Prato");
            phone.Tap("\"Pratolungo\"");
            phone.Send("wait");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            string comune = phone.Send("screen");
            Assert.Contains("text \"Pratolungo\"", comune);
            Assert.Contains("\"Partecipa al sondaggio\"", comune);
            // Pratolungo has no customer: its home offers the survey, and its alarm list is empty.
            Assert.Contains("no alarms", phone.Send("alarms"));
            // Messages keep none of the old area's notices, and the area chosen again gets its own.
            phone.Send("tab Messaggi");
            Assert.DoesNotContain("Nuovo orario dell'ecocentro", phone.Send("screen"));
            phone.Send("tab Comune");
            phone.Tap("\"Cambia\"");
            phone.Send("wait");
            Type(phone, "\"Cerca comune", "Rocc");
            phone.Tap("\"Roccalta\"");
            phone.Send("wait");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            // Choosing Roccalta again loads its data anew, so its info pages and its notices come
            // back.
            Assert.Contains("item \"Chi siamo\"", phone.Send("screen"));
            phone.Send("tab Messaggi");
            Assert.Contains("Nuovo orario dell'ecocentro", phone.Send("screen"));
        }

        [Fact]
        public void ComuneHomeOpensLinkTemplateAndInlineInfoPagesAndSettings()
        {
            using var phone = Chosen("45.44 10.99");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            // Piazza Garibaldi is in a zone with an info page, so Chiudi is needed before Procedi
            // can save.
            phone.Tap("\"Piazza Garibaldi\"");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            phone.Tap("\"Chiudi\"");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            phone.Tap("\"Sito del Comune\"");
            // A link entry opens outside the app, so it shows in the opened log and not on screen.
            Assert.Contains("/static/comune.html", phone.Send("opened"));
            phone.Tap("\"Comune di Valfiorita\"");
            phone.Send("wait");
            string template = phone.Send("screen");
            // A template entry opens in-app in a web page, while the next entry shows its text
            // inline.
            Assert.Contains("page: WebViewDetailPage", template);
            Assert.Contains("Informazioni sulla raccolta differenziata a Valfiorita", template);
            phone.Send("back");
            phone.Tap("\"Orari ZTL e raccolta\"");
            Assert.Contains("Nel Centro i contenitori si espongono", phone.Send("screen"));
            phone.Send("back");
            phone.Tap("\"Impostazioni\"");
            Assert.Contains("page: ImpostazioniHome", phone.Send("screen"));
        }

        [Fact]
        public void UnregisteredMunicipalityOffersSupportMailAndTheSurveyWebView()
        {
            // This position finds a municipality with no customer, whose home offers a support
            // mail and the survey.
            using var phone = Chosen("45.60 11.40");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            phone.Tap("\"scrivi al supporto\"");
            Assert.Contains("mailto:supporto@helpdesk.example", phone.Send("opened"));
            phone.Tap("\"Partecipa al sondaggio\"");
            phone.Send("wait");
            string survey = phone.Send("screen");
            Assert.Contains("page: SondaggioWebview", survey);
            Assert.Contains("web https://survey-prod.example/Step0New.aspx", survey);
            // The "js" command runs the survey page's call back to the app, which closes the web
            // view and returns to the municipality home.
            phone.Send("js backToApp");
            phone.Send("wait");
            Assert.Contains("page: ComuneHome", phone.Send("screen"));
        }

        [Fact]
        public void SettingsShowInfoPagesAndANewLanguageAfterTheRestart()
        {
            using var phone = Chosen("45.41 11.15");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            phone.Tap("\"Impostazioni\"");
            string home = phone.Send("screen");
            Assert.Contains("UID: ", home);
            // The settings line must look like hh:mm, then E or A, then a number.
            Assert.Matches(@"\d\d:\d\d [EA] \d+", home);
            phone.Tap("\"Partner\"");
            phone.Send("wait");
            Assert.Contains("Note legali", phone.Send("screen"));
            phone.Send("back");
            phone.Tap("\"Informazioni su Fendenia\"");
            phone.Send("wait");
            Assert.Contains("L'app ti aiuta a differenziare", phone.Send("screen"));
            phone.Send("back");
            // Picking another language and then the first one again keeps the first one.
            phone.Tap("\"Lingua\"");
            phone.Tap("\"Deutsch\"");
            phone.Tap("\"Italiano\"");
            phone.Send("back");
            phone.Tap("\"Lingua\"");
            phone.Tap("\"Deutsch\"");
            phone.Send("back");
            // The restart prompt already speaks German.
            Assert.Contains("Starte die App neu", phone.Send("screen"));
            phone.Tap("\"OK\"");
            // A page opened before the restart takes the new language too.
            phone.Tap("\"Lingua\"");
            Assert.Contains("text \"Einstellungen\"", phone.Send("screen"));
            phone.Send("back");
            phone.Send("restart");
            // After the restart the tab bar is German, with Suchen as the selected tab.
            Assert.Contains("tab bar: [Suchen] | Gemeinde", phone.Send("screen"));
        }

        [Fact]
        public void FailedSearchShowsTheErrorPageThatCloseAndBackDismiss()
        {
            // No municipality exists at this position, so the search fails at once and opens the
            // generic error modal.
            using var phone = Chosen("41.9 12.5");
            Assert.Contains("modal: ErroreGenerico", phone.Send("screen"));
            phone.Tap("\"Chiudi\"");
            Assert.DoesNotContain("modal:", phone.Send("screen"));
            phone.Send("restart");
            phone.Send("location 41.9 12.5");
            // After the restart the button retries the search with the same fix; now the page
            // shows "Nessun comune trovato", and back must leave no modal behind.
            phone.Tap("zebra_white");
            phone.Send("wait");
            Assert.Contains("Nessun comune trovato", phone.Send("screen"));
            phone.Send("back");
            Assert.DoesNotContain("modal:", phone.Send("screen"));
        }

        // Past the tutorial to the municipality search, with the GPS at the position (or off).
        static PhoneRun Chosen(string position) => PhoneRun.Found(position ?? "off");

        /// <summary>
        /// Returns the first word of the first line holding the text, for example "12" for a line
        /// "12 entry "Cerca""; First throws when no line matches.
        /// </summary>
        static string Line(string screen, string text) =>
            screen.Split('\n').First(l => l.Contains(text)).Trim().Split(' ')[0];

        /// <summary>
        /// Reads the screen afresh, so the entry's word is current, types the text into it and
        /// waits for the list to update.
        /// </summary>
        static void Type(PhoneRun phone, string entry, string text)
        {
            phone.Send($"type {Line(phone.Send("screen"), "entry " + entry)} {text}");
            phone.Send("wait");
        }

        /// <summary>
        /// Keeps the list rows; the leading space matches only "item" as a separate word.
        /// </summary>
        static System.Collections.Generic.IEnumerable<string> Items(string screen) =>
            screen.Split('\n').Where(l => l.Contains(" item \""));
    }
}
