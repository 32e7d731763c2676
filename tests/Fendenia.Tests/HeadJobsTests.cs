/*
 * Drives the Android head in two ways. Whole user-visible flows run through a PhoneRun child
 * process and its text commands; single rules run in process through AndroidHead.Activity. Each
 * flow test starts from Roccalta, a fresh phone whose municipality was found by GPS and saved, and
 * reads results from command output or from the phone's preference file. The rule tests share the
 * in-process Realm database and the notification and alarm managers: Calendar and Push reset or
 * feed that state, and the notification and watchdog tests clear what they posted or scheduled
 * before they end.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using AndroidX.Work;
using Fendenia.Droid.Services;
using Fendenia.Droid.Utils;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Fendenia.Tests
{
    /// <summary>
    /// Jobs of the Android head on the phone host (push messages, notification taps,
    /// reminders, renderers, platform services), and the rules they rest on (next-alarm choice,
    /// notification ids and channels, the alarm watchdog).
    /// </summary>
    public class HeadJobsTests
    {
        [Fact]
        public void PushMessagesPostNotificationsResyncRegisterTheTokenAndRelocalize()
        {
            using var phone = Roccalta();
            phone.Send("push type=1 barcode=8001234500016");
            phone.Send("push type=2 text=Raccolta sospesa sequence=77");
            phone.Send("push type=4 text=generics,communications isGreenAdv=true");
            string posted = phone.Send("notifications");
            // A barcode notification's id is the barcode's low 31 bits: 8001234500016 & 0x7FFFFFFF
            // = 1857911216.
            Assert.Contains("[fendenia_barcode] tag=barcode id=1857911216 ", posted);
            // When a sequence is given, the text notification uses it as its id.
            Assert.Contains("[fendenia_text] tag=text id=77 \"Nuovo messaggio\" \"Raccolta sospesa\"", posted);
            // A communications push with isGreenAdv true gets id 20 on the push_comm channel.
            Assert.Contains("[fendenia_push_comm] tag=pushcomm id=20 ", posted);

            // Connector reset: the connector is downloaded and saved again.
            string synced = Pref(phone, "connector_last_update");
            // Type 3 starts a connector download in the background; wait lets it finish before the
            // timestamp is read again.
            phone.Send("push type=3");
            phone.Send("wait");
            Assert.NotEqual(synced, Pref(phone, "connector_last_update"));
            Assert.Equal("True", Pref(phone, "connector_status"));

            // The new push token is stored and registered in the background, and the resulting
            // registration id is expected to start with hub-.
            phone.Send("token tok-f5");
            phone.Send("wait");
            Assert.Equal("tok-f5", Pref(phone, "registration_gcm_id"));
            Assert.StartsWith("hub-", Pref(phone, "registration_hub_reg_id"));

            // Type 5 sends the app back to municipality selection.
            phone.Send("push type=5");
            Assert.Contains("page: SelezioneComune", phone.Send("screen"));
        }

        [Fact]
        public void NotificationTapsNavigateToWhatEachKindShows()
        {
            using var phone = Roccalta();
            phone.Send("push type=1 barcode=8001234500016");
            // A barcode notification opens the product search page.
            phone.Send("open-notification 1");
            phone.Send("wait");
            Assert.Contains("page: CercaSchedaProdotto", phone.Send("screen"));

            phone.Send("push type=2 text=Raccolta sospesa");
            phone.Send("open-notification 1");
            // A text notification shows its text in an alert instead of a page; OK closes the
            // alert before the next step.
            Assert.Contains("dialog: \"Attenzione\" \"Raccolta sospesa\"", phone.Send("screen"));
            phone.Tap("\"OK\"");

            phone.Send("push type=4 text=communications isGreenAdv=false");
            phone.Send("open-notification 1");
            phone.Send("wait");
            Assert.Contains("page: MessaggiHome", phone.Send("screen"));

            // Reminders come from the alarms scheduled after the first sync, so alarms are fired
            // until one posts a notification with the cal tag.
            FireUntilReminder(phone);
            phone.Send("open-notification 1");
            phone.Send("wait");
            Assert.Contains("page: Calendario", phone.Send("screen"));

            // The notification stays when the app's process ends; its tap starts the app with it.
            phone.Send("push type=1 barcode=8001234500016");
            phone.Send("restart");
            // The tap starts MainActivity anew, with the barcode in the intent's extras.
            Assert.Contains("the app starts with: Intent { flg=0x24000000 cmp=Fendenia.Droid.MainActivity extras=Bundle[{barcode=8001234500016}]", phone.Send("open-notification 1"));
            phone.Send("wait");
            Assert.Contains("page: CercaSchedaProdotto", phone.Send("screen"));
        }

        [Fact]
        public void RemindersScheduledAfterSyncFiredChainedWatchdogAndBoot()
        {
            using var phone = Roccalta();
            string first = phone.Send("alarms");
            // The first sync has already scheduled an alarm with the CALENDAR_ALARM action.
            Assert.Contains("act=it.qualetor.fendenia.CALENDAR_ALARM", first);
            // Reminders are exact only when the user chose precise ones.
            Assert.DoesNotContain(" exact ", first);

            Assert.Contains("[fendenia_calendar_alarm] tag=cal ", FireUntilReminder(phone));
            string next = phone.Send("alarms");
            // Firing a reminder schedules the next group, so the ids carried by the pending alarm
            // change.
            Assert.NotEqual(AlarmIds(first), AlarmIds(next));

            // work all runs the pending WorkManager jobs, the alarm watchdog among them.
            Assert.Contains("ran fendenia-alarms-watchdog-service (FendeniaAlarmWatchdogService)", phone.Send("work all"));

            // The alarms stay when the app's process ends; a reboot drops them and BOOT_COMPLETED
            // schedules the next untriggered entries again.
            phone.Send("restart");
            Assert.Equal(AlarmIds(next), AlarmIds(phone.Send("alarms")));
            Assert.Contains("BOOT_COMPLETED sent", phone.Send("boot"));
            // Boot rebuilds the same group, so the ids match those from before the reboot.
            Assert.Equal(AlarmIds(next), AlarmIds(phone.Send("alarms")));
            phone.Send("tab Servizi");
            phone.Tap("\"Impostazioni\"");
            phone.Tap("\"Notifiche\"");
            // After this switch is toggled, the next alarm listing shows exact alarms.
            phone.Do("toggle", "switch off");
            Assert.Contains(" exact ", phone.Send("alarms"));
        }

        [Fact]
        public void WebViewRenderersRegisterTheBridgeToggleTheLoaderAndHandleLinks()
        {
            using var phone = Roccalta();
            // The info-page web view sends web links out of the app.
            phone.Send("wait");
            phone.Send("select 5");
            phone.Send("wait");
            // On the info page an http link leaves the app through a VIEW intent.
            Assert.Contains("opens another app: Intent { act=android.intent.action.VIEW dat=http://127.0.0.1/x", phone.Send("click http://127.0.0.1/x"));
            phone.Tap("\"Torna indietro\"");

            // The interactive web view: bridge, loader, links.
            phone.Send("tab Servizi");
            phone.Tap("\"Servizi dedicati\"");
            phone.Send("wait");
            // js sends the page's loader message over the bridge: true shows the busy indicator
            // and false hides it.
            phone.Send("js loader true");
            Assert.Contains("busy loading", phone.Send("screen"));
            phone.Send("js loader false");
            Assert.DoesNotContain("busy loading", phone.Send("screen"));
            Assert.Contains("opens another app: Intent { act=android.intent.action.DIAL dat=tel:0451234567", phone.Send("click tel:0451234567"));
            Assert.Contains("intent to the app: Intent { act=it.qualetor.fendenia.nav dat=fendenia://nav?dst=home", phone.Send("click fendenia://nav?dst=home"));
            Assert.Contains("the web view opens http://127.0.0.1/x", phone.Send("click http://127.0.0.1/x"));
        }

        [Fact]
        public void PlatformServicesSendAnalyticsAndOpenTheLocationSettings()
        {
            using var phone = Roccalta();
            // With location off, reporting a map point asks to open the location settings, and Sì
            // sends the user there.
            phone.Send("location off");
            phone.Send("tab Mappe");
            phone.Send("wait");
            phone.Tap("map_poi_report");
            phone.Send("wait");
            phone.Tap("\"Procedi\"");
            Assert.Contains("opens another app: Intent { act=android.settings.LOCATION_SOURCE_SETTINGS", phone.Tap("\"Sì\""));

            // events lists what was logged to analytics during the run, including the device
            // language event and the screen view of the report page.
            string events = phone.Send("events");
            Assert.Contains("fendenia_device_lang Bundle[{deviceUid=", events);
            Assert.Contains("fendenia_screen_view Bundle[{screenName=SegnalaPOI, areaId=103}]", events);
        }

        [Fact]
        public void SearchEntryLosesItsBackgroundAndTheTintEffectColoursTheIcon()
        {
            // Runs in process on the head's activity, so the renderer and effect run through the
            // head's own code without the phone.
            var context = AndroidHead.Activity;
            var entry = (EntryRenderer)Platform.CreateRendererWithContext(new SearchBarEntry(), context);
            Assert.Null(entry.Control.Background);
            // The search entry's native control has no background and a padding of 10 on each
            // side.
            Assert.Equal((10, 10, 10, 10), entry.Control.Padding);

            var image = new Image();
            image.Effects.Add(new Fendenia.Renderers.TintImageEffect { TintColor = Color.Red });
            var icon = new Android.Widget.ImageView(context);
            // Attaching the effect puts a PorterDuff colour filter with the tint colour on the
            // native image view.
            Platform.AttachEffects(image, icon);
            var filter = Assert.IsType<Android.Graphics.PorterDuffColorFilter>(icon.ColorFilter);
            Assert.Equal(Color.Red.ToAndroid(), filter.Color);
        }

        [Fact]
        public void NextAlarmRule_InProgressEntriesFirstElseTheEarliestAlarmWithEntriesOfThatInstant()
        {
            // Each entry lasts an hour, and an entry without its own alarm uses its start as the
            // alarm (see Calendar).
            var now = DateTimeOffset.Now;
            // Entries 1 and 2 started 10 and 50 minutes ago and are still running. Entry 3 is
            // running too, but it has already been triggered, so it is skipped.
            Calendar((1, now.AddMinutes(-10), null, false), (2, now.AddMinutes(-50), null, false), (3, now.AddMinutes(-30), null, true),
                (4, now.AddDays(2), now.AddDays(1), false));
            var next = CalendarAlarmsUtils.GetNextCalendarAlarms(out var ids);
            // Running entries get an alarm three minutes after the call; the range is bounded by
            // now taken before and after the call.
            Assert.InRange(next.Value, now.AddMinutes(3), DateTimeOffset.Now.AddMinutes(3));
            Assert.Equal(new[] { 1, 2 }, ids.OrderBy(i => i));

            // Ordered by alarm, not start: entry 7 starts first but its alarm (its start) is later.
            Calendar((4, now.AddDays(2), now.AddDays(1), false), (5, now.AddDays(2).AddHours(1), now.AddDays(1), false),
                (6, now.AddDays(3), now.AddDays(1).AddHours(1), false), (7, now.AddDays(1).AddHours(2), null, false),
                (8, now.AddHours(2), now.AddHours(1), true));
            // Entries 4 and 5 share the earliest alarm, one day from now, ahead of 6 at one day
            // and one hour and 7 at one day and two hours. Entry 8 would come first but is already
            // triggered.
            Assert.Equal(now.AddDays(1), CalendarAlarmsUtils.GetNextCalendarAlarms(out ids));
            Assert.Equal(new[] { 4, 5 }, ids.OrderBy(i => i));

            Calendar((8, now.AddHours(2), now.AddHours(1), true));
            // With only triggered entries there is no next alarm, and the id list is empty rather
            // than null.
            Assert.Null(CalendarAlarmsUtils.GetNextCalendarAlarms(out ids));
            Assert.Empty(ids);
        }

        [Fact]
        public void NotificationRule_IdsAndChannelsPerKind()
        {
            var notifications = (NotificationManager)AndroidHead.Activity.GetSystemService(Context.NotificationService);
            // Clearing first means the expected list holds only this test's notifications, in
            // posting order.
            notifications.CancelAll();
            Push(("type", "1"), ("barcode", "8001234500016"));
            Push(("type", "1"), ("barcode", "123456"));
            // 4294967373 does not fit in 32 bits; the posted id is 77, which is 4294967373 minus
            // 2^32.
            Push(("type", "2"), ("text", "Ciao"), ("sequence", "4294967373"));
            Push(("type", "4"), ("text", "generics,communications"), ("isGreenAdv", "true"));
            // Any isGreenAdv other than true, even no, gives id 21 instead of 20. A push with
            // generics alone posts nothing.
            Push(("type", "4"), ("text", "communications"), ("isGreenAdv", "no"));
            Push(("type", "4"), ("text", "generics"));

            // Each notification is read back as channel, tag and id.
            var posted = notifications.ActiveNotifications.Select(n => $"{n.Notification.ChannelId} {n.Tag} {n.Id}");
            Assert.Equal(new[]
            {
                "fendenia_barcode barcode " + (8001234500016 & 0x7FFFFFFF), "fendenia_barcode barcode 123456",
                "fendenia_text text 77", "fendenia_push_comm pushcomm 20", "fendenia_push_comm pushcomm 21",
            }, posted);
            notifications.CancelAll();
        }

        [Fact]
        public void WatchdogRule_ReschedulesWhenNothingIsPendingAndRemindersAreOn()
        {
            var context = AndroidHead.Activity;
            var alarms = (AlarmManager)context.GetSystemService(Context.AlarmService);
            Calendar((9, DateTimeOffset.Now.AddDays(1), DateTimeOffset.Now.AddHours(20), false));
            var watchdog = new FendeniaAlarmWatchdogService(context, new WorkerParameters(Guid.NewGuid()));

            // With reminders off and the alarms cleared, the watchdog leaves nothing scheduled.
            PrefsHelper.SetCalendarAlarmsEnabled(false);
            CalendarAlarmsUtils.DisableAlarms();
            watchdog.DoWork();
            Assert.Empty(alarms.Alarms);

            PrefsHelper.SetCalendarAlarmsEnabled(true);
            // With reminders on and nothing pending, the watchdog schedules one alarm, carrying
            // entry 9's id as a string extra.
            watchdog.DoWork();
            Assert.Equal("9", Assert.Single(alarms.Alarms).Operation.Intent.GetStringExtra(FendeniaAlarmReceiver.FENDENIA_EXTRAS_ALARMS_CALENDARS_ID));
            CalendarAlarmsUtils.DisableAlarms();
        }

        // Roccalta (no zones) found by GPS and saved: the Shell on the Comune tab.
        static PhoneRun Roccalta() => PhoneRun.Saved("45.41 11.15");

        /// <summary>
        /// Reads one preference straight from the phone's jprfs JSON file. GetString needs the
        /// value stored as a string, so flags are compared as text such as True.
        /// </summary>
        static string Pref(PhoneRun phone, string key) =>
            JsonDocument.Parse(File.ReadAllText(Path.Combine(phone.DataDir, "prefs_jprfs.json"))).RootElement.GetProperty(key).GetString();

        // Fires the next alarms until one posts a reminder (a bin may have reminders off).
        static string FireUntilReminder(PhoneRun phone)
        {
            string posted = "";
            // Fires at most five alarms and returns the last notifications output, even if no
            // reminder appeared.
            for (int i = 0; i < 5 && !posted.Contains("tag=cal"); i++)
            {
                phone.Send("fire-alarm");
                posted = phone.Send("notifications");
            }
            return posted;
        }

        /// <summary>
        /// Returns the first extras_calendar_alarm_ids=... in an alarm listing, or an empty string
        /// when there is none.
        /// </summary>
        static string AlarmIds(string alarms) => Regex.Match(alarms, "extras_calendar_alarm_ids=[0-9,]+").Value;

        /// <summary>
        /// Calls the push service's handler directly in this process, with the pairs as message
        /// data; ToDictionary throws on a repeated key.
        /// </summary>
        static void Push(params (string key, string value)[] data) =>
            new FendeniaFirebaseMsgService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(data.ToDictionary(d => d.key, d => d.value)));

        // The calendar holds only these entries (id, start, alarm or none, triggered), each an hour long.
        static void Calendar(params (int id, DateTimeOffset start, DateTimeOffset? alarm, bool triggered)[] entries)
        {
            // Every entry goes on bin 3, which Realm's Find returns only if it is already stored.
            // The removal and the adds share one write transaction.
            var realm = RlmDb.getInstance();
            realm.Write(() =>
            {
                realm.RemoveAll<RlmCalendarEntry>();
                // An entry given an alarm also gets an alarm string; the others keep their start
                // as alarm and have no string.
                foreach (var e in entries)
                    realm.Add(new RlmCalendarEntry
                    {
                        calendarEntryId = e.id, binId = 3, bin = realm.Find<RlmBin>(3), start = e.start, end = e.start.AddHours(1),
                        alarm = e.alarm ?? e.start, alarmStr = e.alarm.HasValue ? "-20:30" : null, alarmTriggered = e.triggered,
                    });
            });
        }
    }
}
