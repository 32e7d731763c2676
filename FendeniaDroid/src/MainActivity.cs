/*
 * Android entry activity that starts the shared Forms app and passes platform events into it
 * through Fendenia.Services.Messaging. OnCreate sets up Forms, Essentials, maps and notification
 * channels, then loads App. Back presses, deep links and notification taps become messages that
 * the shared code handles. Image picking takes two steps: the caller sets
 * PickImageTaskCompletionSource and starts an activity with PickImageId, and OnActivityResult
 * completes that source. Notification extras are read in OnCreate and OnNewIntent, and nav deep
 * links are read in OnResume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

using Android.Net;
using Android.Content;

using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Xamarin.Essentials;
using Fendenia.Droid.Utils;
using Fendenia.Droid.Utils.Notifications;
using static Android.Icu.Text.CaseMap;

namespace Fendenia.Droid
{
    [Activity(Label = "Fendenia", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme.Splash",
        MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        AlwaysRetainTaskState = true, LaunchMode = LaunchMode.SingleInstance,
        RoundIcon = "@mipmap/ic_launcher_round", ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { "it.qualetor.fendenia.connect" }, Categories = new[] { "android.intent.category.DEFAULT" }, DataHost = "connect", DataScheme = "fendenia")]
    [IntentFilter(new[] { "it.qualetor.fendenia.nav" }, Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" }, DataHost = "nav", DataScheme = "fendenia")]
    public class MainActivity : FormsAppCompatActivity
    {
		private const string TAG = "MainActivity";
		// Set in OnCreate after Forms and Essentials are initialised, and holds the most recently
		// created activity.
		public static MainActivity Instance;

		// NotifyApp multiplies this by 1000 for PostDelayed, so 1 gives a delay of 1000 ms.
		private const int NOTIFICATION_DELAY_SECONDS = 1;
		private const bool delayNotifs = true;

		public static readonly int PickImageId = 1000;
		// OnActivityResult completes this once per pick, with JPEG bytes or with null. A completed
		// source can't take a second SetResult, so each pick needs a new one.
		public static TaskCompletionSource<byte[]> PickImageTaskCompletionSource { set; get; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Called before base.OnCreate, which the AndroidX splash API requires.
			AndroidX.Core.SplashScreen.SplashScreen.InstallSplashScreen(this);

			base.OnCreate(savedInstanceState);

			// Set before LoadApplication so Forms uses these layouts for the tab bar and toolbar.
			TabLayoutResource = Resource.Layout.tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			Forms.Init(this, savedInstanceState);
			FormsMaterial.Init(this, savedInstanceState);
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            Instance = this;

            // ApplyOverrideConfiguration reads AppContext from this tracker.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);

            Xamarin.Forms.GoogleMaps.Android.PlatformConfig pc = new Xamarin.Forms.GoogleMaps.Android.PlatformConfig()
            {
                BitmapDescriptorFactory = new CachingNativeBitmapDescriptorFactory()
            };
            Xamarin.FormsGoogleMaps.Init(this, savedInstanceState, pc);

            // Channels are created before the app loads, so they exist before any notification is
            // posted.
            NotitifcationUtils.CreateNotificationChannels(this);

            LoadApplication(new App());

			// Runs after LoadApplication so that a cold start from a notification tap still sends
			// its message, one second later.
			ProcessNotifIntent();
		}

		public override void ApplyOverrideConfiguration(Configuration overrideConfiguration)
		{
			// On API 25 or lower, the override is dropped when the activity's UI mode equals the
			// app context's. In every other case it reaches base.
			if ((int)Android.OS.Build.VERSION.SdkInt <= 25 && Resources.Configuration.UiMode == Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode)
				return;

			base.ApplyOverrideConfiguration(overrideConfiguration);
		}

		// It's required for back button on devices with hardware button
		public override void OnBackPressed()
        {
            // The default back action is not run here. The shared app receives a message and can
            // call SendAppToBackground.
            Fendenia.Services.Messaging.SendBackPressedMsg(this);
        }

        public void SendAppToBackground()
        {
            // Calls the base behaviour that the OnBackPressed override skips.
            base.OnBackPressed();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			// Essentials needs these results to finish its own permission requests.
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            if (requestCode == PickImageId)
            {
                // A cancelled pick or a missing intent completes with null, so an awaiting caller
                // is not left waiting.
                if ((resultCode == Result.Ok) && (intent != null))
                {
                    Android.Net.Uri uri = intent.Data;

                    Stream input = ContentResolver.OpenInputStream(uri);

                    var imageResizer = new ImageResizer();

                    // The stream is passed with limits 1024 and 1024 and quality 90.
                    byte[] bytes = imageResizer.ResizeImageToJpg(input, 1024, 1024, 90);

                    if(PickImageTaskCompletionSource != null)
                        PickImageTaskCompletionSource.SetResult(bytes);
                }
                else
                {
                    if (PickImageTaskCompletionSource != null)
                        PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }

        protected override void OnStart()
        {
			base.OnStart();
        }

        protected override void OnResume()
		{
			base.OnResume();

			if ((this.Intent != null) && (this.Intent.Data != null) && 
				(!string.IsNullOrWhiteSpace(this.Intent.Data.Scheme)) && (!string.IsNullOrWhiteSpace(this.Intent.Data.Query)))
			{
				var uri = this.Intent.Data;

				var host = uri.Host;
				var query = uri.Query;
				var lastPathSegment = uri.LastPathSegment;

				if("nav" == host)
				{
					if (query.Contains("dst"))
					{
						// Takes the text after the first '=', so query "dst=map" gives "map" and
						// "dst=a=b" gives "a". Contains matches "dst" anywhere in the query.
						var destination = query.Split('=').Skip(1).FirstOrDefault();

						if (string.IsNullOrWhiteSpace(destination)) return;

						Fendenia.Services.Messaging.SendMessage("AppNavigationRequested", destination);
					}

					// Clearing the intent stops later resumes from sending the same navigation
					// again.
					this.Intent = null;
				}				
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
        }

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);

			// The intent is replaced so that ProcessNotifIntent and the following OnResume both
			// read the new one.
			this.Intent = intent;

            ProcessNotifIntent();
        }

		private void ProcessNotifIntent()
		{
			var intent = this.Intent;
			if (intent == null) return;

			var extras = intent.Extras;
			if (extras == null) return;
			
			// Only the first key found is handled, checked in this order: barcode,
			// pushcomms-refresh, text, calendar-event-id.
			if (extras.ContainsKey("barcode"))
			{
				var barcode = extras.GetString("barcode");

				NotifyApp((int)Models.NotifType.OPEN_DELIVERY, barcode, true);
			}
			else if (extras.ContainsKey("pushcomms-refresh"))
			{
				bool isGreen = false;
				
				// If the bool extra "isgreen" is absent the flag stays false. It is passed on as "True" or "False".
				if (extras.ContainsKey("isgreen"))
                    isGreen = extras.GetBoolean("isgreen");

                NotifyApp((int)Models.NotifType.REFRESH_DELIVERY_LIST, isGreen.ToString(), true);
            }
			else if (extras.ContainsKey("text"))
            {
				var text = extras.GetString("text");

                NotifyApp((int)Models.NotifType.SHOW_TOAST, text, true);
            }
			else if(extras.ContainsKey("calendar-event-id"))
            {
                // GetInt yields 0 for a missing key. Bin 3 and event 42 give "fendenia-cal-3-42".
                var eventId = extras.GetInt("calendar-event-id");

                var binId = extras.GetInt("calendar-bin-id");

                var hash = $"fendenia-cal-{binId}-{eventId}";

                NotifyApp((int)Models.NotifType.OPEN_COLLECTION, hash, true);
            }
		}

        private void NotifyApp(int type, string param, bool delay)
        {
            // Type is the enum value as a decimal string, for example "3" for a value of 3.
            Dictionary<string, string> prms = new Dictionary<string, string>();
            prms["notif-type"] = type.ToString();
            prms["notif-param"] = param;

            if(delay)
            {          
                // This Handler uses the calling thread's looper, so the message is sent on that
                // thread after the delay.
                var handler = new Handler();
                var runnable = new Action(() =>
                {
                    Fendenia.Services.Messaging.SendNotifMsg(prms);
                });
                handler.PostDelayed(runnable, NOTIFICATION_DELAY_SECONDS * 1000);
            }
            else
            {
                Fendenia.Services.Messaging.SendNotifMsg(prms);
            }
        }
    }
}
