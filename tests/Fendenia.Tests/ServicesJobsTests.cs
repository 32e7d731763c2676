/*
 * Drives the app end to end through a PhoneRun host. Each test sends text commands such as tab,
 * tap, select, js, push, scan, photo, cookie and wait, then asserts on the text the host sends
 * back. Other tests call storage and helper code directly against the Realm database and
 * preferences, after clearing the table they use, because every test in the run shares one data
 * folder and the tests run one at a time. Roccalta and Valfiorita bring a fresh run to the main
 * Shell with a saved municipality. Line picks a numbered line out of a screen dump.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Fendenia.Api.Output;
using Fendenia.Droid.Renderers;
using Fendenia.Frag;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Renderers;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Views;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Fendenia.Tests
{
    /// <summary>
    /// Messages, services, web-view services, calendar, notification settings, environmental
    /// reports and personal code: on the phone host from the start, and the
    /// rules they rest on.
    /// </summary>
    public class ServicesJobsTests
    {
        /// <summary>
        /// The path is resolved from the test build output, five folders up, to a photo of the stub
        /// server. The photo command queues it before a picture or upload is taken.
        /// </summary>
        static readonly string Photo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/FendeniaServer/photos/can.jpg"));

        [Fact]
        public void NoticesAndNewsOpenTheirDetailsAndACommunicationsPushOpensTheList()
        {
            // The using declaration disposes the run when the test ends.
            using var phone = Roccalta();
            phone.Send("tab Messaggi");
            phone.Do("select", "Nuovo orario dell'ecocentro");
            // A notice opens AvvisiDettaglio, and back returns to the list so that the news filter
            // can be tapped next.
            Assert.Contains("page: AvvisiDettaglio", phone.Send("screen"));
            phone.Send("back");
            phone.Tap("\"Notizia\"");
            phone.Do("select", "Apre la Bottega del riuso");
            Assert.Contains("page: NotizieDettaglio", phone.Send("screen"));
            phone.Send("back");

            // Switching to another tab first means that landing on MessaggiHome afterwards can
            // only come from opening the notification.
            phone.Send("tab Comune");
            // The simulated push carries type 4. The app must turn it into a visible notification,
            // numbered 1, before open-notification can use it.
            phone.Send("push type=4 text=communications");
            Assert.Contains("Nuova comunicazione", phone.Send("notifications"));
            phone.Send("open-notification 1");
            phone.Send("wait");
            string screen = phone.Send("screen");
            Assert.Contains("page: MessaggiHome", screen);
            Assert.Contains("Nuovo orario dell'ecocentro", screen);
        }

        [Fact]
        public void ServicesListShowsCalendarReportsAndAnActivatedServiceWithItsChildren()
        {
            using var phone = Valfiorita();
            phone.Send("tab Servizi");
            string list = phone.Send("screen");
            Assert.Contains("Calendario della raccolta", list);
            Assert.Contains("Segnalazione ambientale", list);
            // Ecosportello is missing until its activation code has been checked.
            Assert.DoesNotContain("Ecosportello", list);

            phone.Tap("Servizi dedicati");
            Assert.Contains("static/attivazione.html", phone.Send("screen"));
            // A valid code moves the web view from the activation page to the service's own start
            // page.
            phone.Send("js checkCode ECO-2024");
            phone.Send("wait");
            Assert.Contains("static/ecosportello/index.html", phone.Send("screen"));
            // updateToken hands the app a token. backToApp then returns to Servizi, where the
            // activated service and its child entry appear.
            phone.Send("js updateToken T1");
            phone.Send("js backToApp");
            phone.Send("wait");
            list = phone.Send("screen");
            Assert.Contains("page: Servizi", list);
            Assert.Contains("Ecosportello", list);
            Assert.Contains("Prenota un ritiro", list);

            // After a logout the token comes back as the page's cookie, found when it loads.
            phone.Tap("\"Ecosportello\"");
            // Logging out hides the child entry, which shows that activation depends on the stored
            // token.
            phone.Send("js logout");
            phone.Send("wait");
            Assert.DoesNotContain("Prenota un ritiro", phone.Send("screen"));
            // The token is placed as a cookie on the service host. The app must pick it up when
            // the page loads, without any updateToken call.
            phone.Send("cookie 127.0.0.1 ECO_TOKEN=T2");
            phone.Tap("\"Ecosportello\"");
            phone.Send("wait");
            // The app's DeviceInfo cookie comes after the token cookie in the cookie string for
            // the page.
            Assert.Contains("ECO_TOKEN=T2; DeviceInfo=", phone.Send("cookies 127.0.0.1/static/ecosportello/index.html"));
            phone.Send("js backToApp");
            phone.Send("wait");
            Assert.Contains("Prenota un ritiro", phone.Send("screen"));
        }

        [Fact]
        public void TheServicePageCallsReachTheApp()
        {
            using var phone = Roccalta();
            phone.Send("tab Servizi");
            phone.Tap("Servizi dedicati");
            // A wrong code gives an error dialog, which must be dismissed with OK before the next
            // call.
            phone.Send("js checkCode WRONG");
            phone.Send("wait");
            Assert.Contains("Codice non valido", phone.Send("screen"));
            phone.Tap("\"OK\"");
            phone.Send("js checkCode tari-55");
            phone.Send("wait");
            Assert.Contains("static/tariffa.html", phone.Send("screen"));

            phone.Send("js qrScan");
            phone.Send("wait");
            Assert.Contains("scanner camera scanning", phone.Send("screen"));
            // The scan command returns the JavaScript the app runs back into the page, carrying
            // the scanned text.
            Assert.Contains("QrCallback('Q-42')", phone.Send("scan Q-42 qr"));
            // The launcher output shows the address the app opened from the argument of
            // openExternal.
            Assert.Contains("[launcher] https://example.org/a", phone.Send("js openExternal aHR0cHM6Ly9leGFtcGxlLm9yZy9h"));
            // A photo is queued before each picture call. Each call answers with a JPEG data URL
            // passed to PictureCallback.
            phone.Send("photo " + Photo);
            Assert.Contains("PictureCallback('data:image/jpeg;base64,", phone.Send("js takePicture"));
            phone.Send("photo " + Photo);
            Assert.Contains("PictureCallback('data:image/jpeg;base64,", phone.Send("js takePictureCamera"));
            phone.Send("js logout");
            phone.Send("wait");
            Assert.Contains("La mia tariffa", phone.Send("screen"));
        }

        [Fact]
        public void CalendarWeeksBinInfoAndTheReminderNotificationOpensIt()
        {
            using var phone = Valfiorita();
            phone.Send("tab Servizi");
            phone.Tap("Calendario della raccolta");
            string week = phone.Send("screen");
            Assert.Contains("page: Calendario", week);
            Assert.Contains("Organico", week);
            phone.Tap("settimana successiva");
            // The week header line, the first numbered line holding "Dal ", must change after
            // moving to the next week.
            Assert.NotEqual(Line(week, "Dal "), Line(phone.Send("screen"), "Dal "));
            phone.Tap("\"Organico\"");
            phone.Send("wait");
            // Tapping a bin in the week opens its disposal info page.
            Assert.Contains("Come conferire: Organico", phone.Send("screen"));

            phone.Send("tab Comune");
            // The calendar reminder alarm fires from another tab. Opening its notification must
            // land on Calendario.
            phone.Send("fire-alarm");
            phone.Send("open-notification 1");
            phone.Send("wait");
            Assert.Contains("page: Calendario", phone.Send("screen"));
        }

        [Fact]
        public void NotificationSettingsClearAndScheduleAlarmsAndMuteBins()
        {
            using var phone = Roccalta();
            phone.Send("tab Servizi");
            phone.Tap("\"Impostazioni\"");
            phone.Tap("\"Notifiche\"");
            string settings = phone.Send("screen");
            // Roccalta's settings list no Vetro bin.
            Assert.DoesNotContain("Vetro", settings);
            // Turning the switch on removes every alarm, and turning it off schedules the calendar
            // alarm again.
            phone.Do("toggle", "switch on");
            Assert.Contains("no alarms", phone.Send("alarms"));
            phone.Do("toggle", "switch off");
            Assert.Contains("CALENDAR_ALARM", phone.Send("alarms"));

            foreach (string bin in new[] { "Ingombranti", "Organico", "Plastica e metalli", "Secco residuo" })
                phone.Send("toggle " + (int.Parse(Line(phone.Send("screen"), bin).Split(' ')[0]) + 1));
            // With these bins muted, the fired alarm must post no notification.
            phone.Send("fire-alarm");
            Assert.Contains("no notifications", phone.Send("notifications"));
        }

        [Fact]
        public void EnvironmentalReportIsSentWithItsCategoryAndThanked()
        {
            using var phone = Valfiorita();
            phone.Send("tab Servizi");
            phone.Tap("Segnalazione ambientale");
            phone.Send("wait");
            // Procedi leads from the intro to the category list.
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            phone.Tap("Cassonetto danneggiato");
            // The photo is queued before "image upload" is tapped, so the upload takes it.
            phone.Send("photo " + Photo);
            phone.Tap("image upload");
            phone.Do("type", "Descrivi il problema", "Cassonetto rotto");
            phone.Tap("\"Invia\"");
            phone.Send("wait");
            // A sent report shows the thank-you page, and Chiudi returns to Servizi.
            Assert.Contains("page: SchermataGrazie", phone.Send("screen"));
            phone.Tap("\"Chiudi\"");
            Assert.Contains("page: Servizi", phone.Send("screen"));
        }

        [Fact]
        public void PersonalCodeIsScannedShownAsBarcodeAndDeleted()
        {
            using var phone = Roccalta();
            phone.Send("tab Servizi");
            phone.Tap("Registra il tuo codice");
            phone.Send("wait");
            phone.Tap("Aggiungi codice");
            phone.Send("wait");
            // An EAN-13 code is scanned. Once saved, it is drawn as an EAN_13 barcode.
            phone.Send("scan 8001234500016 ean13");
            phone.Tap("\"Salva\"");
            phone.Send("wait");
            Assert.Contains("[barcode EAN_13 8001234500016]", phone.Send("screen"));
            phone.Tap("Rimuovi codice");
            phone.Send("wait");
            // Removing the code brings the empty state back.
            Assert.Contains("Aggiungi codice", phone.Send("screen"));
        }

        [Fact]
        public void WebServiceSaveRules_MissingDisabledNewCodeDeactivatesNewCookieDropsTokenChildrenLinked()
        {
            // Svc builds an API service whose name and start URL derive from its key, with
            // optional code, cookie name and children.
            ApiWebviewService Svc(string key, string code, string cookie, params ApiWebviewService[] children) =>
                new ApiWebviewService { uniqueKey = key, name = key, startUrl = "http://h/" + key, activationCode = code, tokenCookieName = cookie, childServices = children };
            Realm realm = RlmDb.getInstance();
            // The table is emptied so that only the services saved below exist.
            realm.Write(() => realm.RemoveAll<RlmWebviewService>());

            // Service a has an activation code, so it starts not activated. Service b has none, so
            // it is activated and enabled at once. The child a1 is linked under a.
            Assert.True(RlmWebviewService.SaveWebviewServices(new List<ApiWebviewService> { Svc("a", "X", "C1", Svc("a1", null, "C1")), Svc("b", null, null) }));
            RlmWebviewService a = realm.Find<RlmWebviewService>("a"), b = realm.Find<RlmWebviewService>("b");
            Assert.False(a.activated);
            Assert.True(b.activated && b.enabled);
            Assert.Equal("a1", Assert.Single(a.children).uniqueKey);
            // Simulates a completed activation that stored a token.
            realm.Write(() => { a.activated = true; a.tokenCookieValue = "tok"; });

            // Saving again with the same code and cookie name keeps the activation and the token.
            // Service b is now missing from the list, so it stays stored but is disabled.
            RlmWebviewService.SaveWebviewServices(new List<ApiWebviewService> { Svc("a", "X", "C1", Svc("a1", null, "C1")) });
            Assert.True(a.activated);
            Assert.Equal("tok", a.tokenCookieValue);
            Assert.False(b.enabled);

            // Here both the code and the cookie name change, so a loses its activation and its
            // token. Child a1 is no longer listed and is disabled.
            RlmWebviewService.SaveWebviewServices(new List<ApiWebviewService> { Svc("a", "Y", "C2") });
            Assert.False(a.activated);
            Assert.Null(a.tokenCookieValue);
            Assert.False(realm.Find<RlmWebviewService>("a1").enabled);
        }

        [Fact]
        public void WeekBoundsFollowTheCultureFirstDay()
        {
            var saved = CultureInfo.CurrentCulture;
            try
            {
                // A Wednesday. Under it-IT the week runs Monday to Sunday. Under en-US it runs
                // Sunday to Saturday, one day earlier.
                var wednesday = new DateTimeOffset(2026, 12, 16, 15, 0, 0, TimeSpan.Zero);
                CultureInfo.CurrentCulture = new CultureInfo("it-IT");
                CalendarDateUtils.GetFirstAndLastDayOfWeek(wednesday, out var first, out var last);
                Assert.Equal((new DateTime(2026, 12, 14), new DateTime(2026, 12, 20)), (first.Date, last.Date));
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                CalendarDateUtils.GetFirstAndLastDayOfWeek(wednesday, out first, out last);
                Assert.Equal((new DateTime(2026, 12, 13), new DateTime(2026, 12, 19)), (first.Date, last.Date));
            }
            finally
            {
                // Restoring the culture keeps the next tests on the culture they started with.
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void CommunicationsNewerThanTheStoredRowversionAreSavedKeepingTheReadFlag()
        {
            // Out builds a download result holding one communication with id 900, stamped with the
            // given max rowversion.
            ApiCommunicationsOutput Out(ulong rv, string title) => new ApiCommunicationsOutput
            {
                maxRowversion = rv,
                communications = new List<ApiCommunication> { new ApiCommunication { id = 900, type = 0, title = title, plainText = "p", date = "2026-12-01T09:00:00" } },
            };
            Realm realm = RlmDb.getInstance();
            realm.Write(() => realm.RemoveAll<RlmCommunication>());
            // The stored rowversion starts at 5. Only results above the stored value are saved.
            PrefsHelper.SetCommunicationsRowversion(5);
            var download = CommunicationsDownload.GetInstance();

            // 7 is greater than 5, so communication 900 is stored and the stored rowversion
            // becomes 7.
            download.OnApiCallComplete(null, System.Net.HttpStatusCode.OK, Out(7, "first"));
            Assert.Equal("first", realm.Find<RlmCommunication>(900).title);
            Assert.Equal(7, PrefsHelper.GetCommunicationsRowversion());
            RlmCommunication.SetCommReadState(900, true);

            // Results at 7, equal to the stored value, and at 6, older, change nothing.
            download.OnApiCallComplete(null, System.Net.HttpStatusCode.OK, Out(7, "equal"));
            download.OnApiCallComplete(null, System.Net.HttpStatusCode.OK, Out(6, "older"));
            Assert.Equal("first", realm.Find<RlmCommunication>(900).title);

            // At 9 the title is replaced but the read flag set earlier survives, and the stored
            // rowversion moves to 9.
            download.OnApiCallComplete(null, System.Net.HttpStatusCode.OK, Out(9, "newer"));
            RlmCommunication stored = realm.Find<RlmCommunication>(900);
            Assert.True(stored.read && stored.title == "newer");
            Assert.Equal(9, PrefsHelper.GetCommunicationsRowversion());
        }

        [Fact]
        public void MessagesOpenOnNewsOnlyWhenThereAreNoNoticesButSomeNews()
        {
            // The discarded read of AndroidHead.Activity happens before any page is built.
            _ = AndroidHead.Activity;
            Realm realm = RlmDb.getInstance();
            // Opened builds a fresh MessaggiHome and reports the type of the single view in its
            // tab container.
            Type Opened() => new MessaggiHome().FindByName<StackLayout>("messaggi_tab_container").Children.Single().GetType();
            RlmCommunication Comm(int id, int type) => new RlmCommunication { commId = id, type = type, title = "t", plainText = "p", date = DateTimeOffset.Now };

            realm.Write(() => realm.RemoveAll<RlmCommunication>());
            // With no communications, the notices view opens.
            Assert.Equal(typeof(MessaggiAvvisiCV), Opened());
            realm.Write(() => realm.Add(Comm(1, 1)));
            // A single type 1 communication alone opens the news view. Adding a type 2 one brings
            // back the notices view.
            Assert.Equal(typeof(MessaggiNotizieCV), Opened());
            realm.Write(() => realm.Add(Comm(2, 2)));
            Assert.Equal(typeof(MessaggiAvvisiCV), Opened());
        }

        [Fact]
        public void ServicePageSetsTheInfoCookiesAndStoresThePageTokenOnTheParent()
        {
            _ = AndroidHead.Activity;
            Realm realm = RlmDb.getInstance();
            realm.Write(() => realm.RemoveAll<RlmWebviewService>());
            // Parent p and child c share the token cookie name, so a token read on the child's
            // page is stored on the parent.
            RlmWebviewService.SaveWebviewServices(new List<ApiWebviewService> { new ApiWebviewService
            {
                uniqueKey = "p", startUrl = "http://svc.test/app/p.html", tokenCookieName = "P_TOKEN",
                childServices = new[] { new ApiWebviewService { uniqueKey = "c", startUrl = "http://svc.test/app/c.html", tokenCookieName = "P_TOKEN" } },
            } });

            var page = new ServiziWebview(false, "c");
            // Creating the renderer must already have set the DeviceInfo and FendeniaInfo cookies
            // for the child's URL.
            var renderer = (InteractiveWebViewRenderer)Platform.CreateRendererWithContext(page.FindByName<InteractiveWebView>("webview"), AndroidHead.Activity);
            string cookies = Android.Webkit.CookieManager.Instance.GetCookie("http://svc.test/app/c.html");
            Assert.Contains("DeviceInfo=", cookies);
            Assert.Contains("FendeniaInfo=", cookies);

            Android.Webkit.CookieManager.Instance.SetCookie("svc.test", "P_TOKEN=abc; Path=/app");
            // FirePageFinished on the child's URL reads P_TOKEN from the host's cookies and saves
            // it on p.
            renderer.Control.FirePageFinished("http://svc.test/app/c.html");
            Assert.Equal("abc", realm.Find<RlmWebviewService>("p").tokenCookieValue);
            // A value holding '=' (base64 padding) is kept whole.
            Android.Webkit.CookieManager.Instance.SetCookie("svc.test", "P_TOKEN=YWJj==; Path=/app");
            renderer.Control.FirePageFinished("http://svc.test/app/c.html");
            Assert.Equal("YWJj==", realm.Find<RlmWebviewService>("p").tokenCookieValue);

            // Opened on the activation page, the view gets its cookie name only after activation.
            Xamarin.Essentials.Preferences.Set("webviewServicesActivationPage", "http://svc.test/app/start.html", "jprfs");
            // true opens the view on the activation page, for service p.
            var start = new ServiziWebview(true, "p");
            var startView = start.FindByName<InteractiveWebView>("webview");
            var startRenderer = (InteractiveWebViewRenderer)Platform.CreateRendererWithContext(startView, AndroidHead.Activity);
            // The cookie name is given only now. The later page-finished event must still read
            // P_TOKEN and store it on p.
            startView.SetTokenCookieName("P_TOKEN");
            Android.Webkit.CookieManager.Instance.SetCookie("svc.test", "P_TOKEN=xyz; Path=/app");
            startRenderer.Control.FirePageFinished("http://svc.test/app/p.html");
            Assert.Equal("xyz", realm.Find<RlmWebviewService>("p").tokenCookieValue);
        }

        // Roccalta has no zones: found by GPS and saved by Procedi; the Shell opens.
        static PhoneRun Roccalta() => PhoneRun.Saved("45.41 11.15");

        // Valfiorita has zones: Via Roma (Centro), whose info page shows once before saving.
        static PhoneRun Valfiorita()
        {
            // The coordinates pick Valfiorita. Choosing Via Roma and tapping Procedi shows the
            // zone info page. Chiudi closes it, and a second Procedi saves.
            var phone = PhoneRun.Saved("45.44 10.99");
            phone.Do("select", "\"Via Roma\"");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            phone.Tap("\"Chiudi\"");
            phone.Tap("\"Procedi\"");
            phone.Send("wait");
            return phone;
        }

        /// <summary>
        /// Line keeps only trimmed lines that start with a digit, so an empty line gives a NUL
        /// character and is skipped. First throws when nothing matches, which fails the calling
        /// test.
        /// </summary>
        static string Line(string screen, string text) =>
            screen.Split('\n').First(l => l.Contains(text) && char.IsDigit(l.TrimStart().FirstOrDefault())).Trim();
    }
}
