using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Fendenia.Api.Output;
using Fendenia.Droid;
using Fendenia.Droid.Renderers;
using Fendenia.Droid.Services;
using Fendenia.Droid.Utils;
using Fendenia.Models.Db;
using Fendenia.Renderers;
using Fendenia.Utils;
using Fendenia.Utils.GeoLocation;
using Fendenia.Utils.Localization;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Fendenia.Tests
{
    /// <summary>
    /// The Android head started once per test process as Android starts it: MainActivity created
    /// and taken through OnCreate/OnStart/OnResume on a main thread that then keeps running the
    /// main loop.
    /// </summary>
    internal static class AndroidHead
    {
        private static readonly Lazy<MainActivity> activity = new Lazy<MainActivity>(Start);

        public static MainActivity Activity => activity.Value;

        private static MainActivity Start()
        {
            MainActivity started = null;
            Exception failure = null;
            var ready = new ManualResetEventSlim();
            var main = new Thread(() =>
            {
                Looper.PrepareMainLooper();
                try
                {
                    started = new MainActivity();
                    started.PerformCreate(null);
                    started.PerformStart();
                    started.PerformResume();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                ready.Set();
                while (true)
                {
                    try { Looper.MainLooper.RunFor(TimeSpan.FromSeconds(1)); }
                    catch (Exception e) { Console.Error.WriteLine(e); }
                }
            });
            main.IsBackground = true;
            main.Start();
            ready.Wait();
            if (failure != null)
                throw new InvalidOperationException("MainActivity did not start", failure);
            return started;
        }
    }

    public class AndroidHeadTests
    {
        [Fact]
        public void Job29_AfterMainActivityStartsEachPlatformServiceResolvesToTheHeadsClass()
        {
            Assert.NotNull(AndroidHead.Activity);

            Assert.IsType<AnalyticsEventTracker>(DependencyService.Get<IAnalyticsEventTracker>());
            Assert.IsType<CalendarAlarmUtilsImpl>(DependencyService.Get<ICalendarAlarmUtils>());
            Assert.IsType<GeoLocationUtils>(DependencyService.Get<IGeoLocationUtils>());
            Assert.IsType<SystemUtils>(DependencyService.Get<ISystemUtils>());
            Assert.IsType<UiUtils>(DependencyService.Get<IUiUtils>());
            Assert.IsType<FirebaseUtils>(DependencyService.Get<IFirebaseUtils>());
            Assert.IsType<ImageResizer>(DependencyService.Get<IImageResizer>());
            Assert.IsType<Localize>(DependencyService.Get<ILocalize>());
            Assert.IsType<BaseUrl>(DependencyService.Get<IBaseUrl>());
            Assert.IsType<PlatformUtils>(DependencyService.Get<IPlatformUtils>());
            Assert.IsType<PhotoPickerService>(DependencyService.Get<IPhotoPickerService>());
        }

        [Fact]
        public void DeviceUidRule_PushServiceAndAppUseTheSameUid()
        {
            Assert.NotNull(AndroidHead.Activity);

            Assert.False(string.IsNullOrWhiteSpace(SystemUtils.DeviceUidAndroid));
            Assert.Equal(SystemUtils.DeviceUidAndroid, DependencyService.Get<ISystemUtils>().DeviceUid);
            // App.OnStart stored the uid it compares.
            Assert.Equal(SystemUtils.DeviceUidAndroid, Fendenia.Models.Pref.PrefsHelper.GetCurrDeviceUid());
        }

        [Fact]
        public void Job28_SharedViewsGetTheHeadsRenderersAndTheTintEffect()
        {
            var context = AndroidHead.Activity;

            Assert.IsType<ExtraInfoWebViewRenderer>(Platform.CreateRendererWithContext(new ExtraInfoWebView(), context));
            Assert.IsType<InfoPagesWebViewRenderer>(Platform.CreateRendererWithContext(new InfoPagesWebView(), context));
            Assert.IsType<ExtendedSearchBarRenderer>(Platform.CreateRendererWithContext(new SearchBar(), context));
            Assert.Equal("SearchBarEntryRenderer", Platform.CreateRendererWithContext(new SearchBarEntry(), context).GetType().Name);
            Assert.IsType<Fendenia.Droid.Renderers.TintImageEffect>(Effect.Resolve("Fendenia.TintImageEffect"));
        }

        [Fact]
        public void Job18_PageCallsOnTheBridgeReachTheInteractiveWebViewActions()
        {
            var webView = new InteractiveWebView();
            var renderer = (InteractiveWebViewRenderer)Platform.CreateRendererWithContext(webView, AndroidHead.Activity);
            var got = new List<string>();
            webView.RegisterCheckCodiceAction(code => got.Add("code:" + code));
            webView.RegisterQRAction(() => got.Add("qr"));

            renderer.Control.InvokeJavascriptInterface("AndroidBridge", "checkCode", "ABC123");
            renderer.Control.InvokeJavascriptInterface("AndroidBridge", "qrScan");

            Assert.Equal(new[] { "code:ABC123", "qr" }, got);
        }

        [Fact]
        public void Job27_ACalendarEntryGetsItsAlarmAndFiringItPostsTheCalNotification()
        {
            var context = AndroidHead.Activity;
            Realm realm = RlmDb.getInstance();
            realm.Write(() =>
            {
                realm.RemoveAll<RlmCalendarEntry>();
                realm.RemoveAll<RlmBin>();
            });
            byte[] icon = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
            RlmBin.SaveBins(new List<ApiVirtualBin> { new ApiVirtualBin { id = 7, desc = "Carta", color = unchecked((int)0xFF336699), icon = icon } });
            RlmCalendarEntry.SaveCalendar(new List<ApiCalendarEntry>
            {
                new ApiCalendarEntry { id = 70, vBinId = 7, day = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"), start = "20:00", end = "23:00", alarm = "19:00" },
            });
            RlmCalendarEntry entry = realm.All<RlmCalendarEntry>().Single();
            var alarms = (AlarmManager)context.GetSystemService(Context.AlarmService);
            var notifications = (NotificationManager)context.GetSystemService(Context.NotificationService);

            // Reminders are exact only when the user chose precise ones.
            Fendenia.Models.Pref.PrefsHelper.SetCalendarAlarmsPrecise(false);
            DependencyService.Get<ICalendarAlarmUtils>().ScheduleAllAlarms();
            Assert.False(Assert.Single(alarms.Alarms).Exact);
            Fendenia.Models.Pref.PrefsHelper.SetCalendarAlarmsPrecise(true);
            DependencyService.Get<ICalendarAlarmUtils>().ScheduleAllAlarms();

            ScheduledAlarm alarm = Assert.Single(alarms.Alarms);
            Assert.True(alarm.Exact);
            Assert.Equal(DateTime.Today.AddDays(3).AddHours(19), alarm.TriggerTime.LocalDateTime);
            Assert.Equal(entry.calendarEntryId.ToString(), alarm.Operation.Intent.GetStringExtra(FendeniaAlarmReceiver.FENDENIA_EXTRAS_ALARMS_CALENDARS_ID));

            alarms.FireNext();

            PostedNotification posted = Assert.Single(notifications.ActiveNotifications, n => n.Tag == "cal");
            Assert.Equal(entry.calendarEntryId, posted.Id);
            Assert.Equal("Carta", posted.Notification.ContentTitle);
            Assert.True(entry.alarmTriggered);
            Assert.Empty(alarms.Alarms);
        }
    }
}
