/*
 * Starts the Android head's MainActivity once per test process and checks what that start leaves
 * behind. AndroidHead.Activity runs Start on first access, and Start blocks until the lifecycle
 * calls have run, rethrowing any failure. The tests read Activity only for that side effect. They
 * then check that DependencyService resolves each platform interface to the head's class, and that
 * the stored device uid matches the one SystemUtils reports.
 */
using System;
using System.Threading;
using Android.OS;
using Fendenia.Droid;
using Fendenia.Droid.Utils;
using Fendenia.Utils;
using Fendenia.Utils.GeoLocation;
using Fendenia.Utils.Localization;
using Xamarin.Forms;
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
        /// <summary>
        /// Lazy in its default thread-safe mode runs Start at most once, even when parallel tests
        /// touch Activity. An exception from Start is cached and rethrown on every later access.
        /// </summary>
        private static readonly Lazy<MainActivity> activity = new Lazy<MainActivity>(Start);

        public static MainActivity Activity => activity.Value;

        private static MainActivity Start()
        {
            MainActivity started = null;
            Exception failure = null;
            var ready = new ManualResetEventSlim();
            var main = new Thread(() =>
            {
                // Preparing the main looper here makes this thread the process's main thread, so
                // the lifecycle calls and anything they post run on it.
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
                    // Kept rather than thrown so ready is still set and the waiting caller can
                    // rethrow it.
                    failure = e;
                }
                ready.Set();
                // The loop never ends, so work posted to the main looper keeps running for the
                // rest of the process. Each pass lasts at most one second and its exceptions are
                // only logged, so one failing callback does not stop the loop.
                while (true)
                {
                    try { Looper.MainLooper.RunFor(TimeSpan.FromSeconds(1)); }
                    catch (Exception e) { Console.Error.WriteLine(e); }
                }
            });
            // Background, so this endless thread does not keep the test process alive.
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
        public void AfterMainActivityStartsEachPlatformServiceResolvesToTheHeadsClass()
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
            // App.OnStart stored the uid it compares.
            Assert.Equal(SystemUtils.DeviceUidAndroid, Fendenia.Models.Pref.PrefsHelper.GetCurrDeviceUid());
        }
    }
}
