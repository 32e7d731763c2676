/*
 * Runs the app's lifecycle and routes push notifications. The constructor registers the calendar
 * route, loads language data and subscribes to notification messages. OnStart and OnResume choose
 * the root page from stored preferences and start the shared DataUpdater, which OnSleep stops.
 * Notification dictionaries are dispatched by a numeric type to Shell helpers. Each helper either
 * pops an already-open tab to its root and sends a message, or navigates to a route that carries
 * the parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendenia.Services;
using Fendenia.Utils.Command;
using Fendenia.Views;
using Xamarin.Forms;

namespace Fendenia
{
    public partial class App : Application
    {
        private const string TAG = "App";

        /// <summary>
        /// Raised only on iOS, from OnResume, with a null sender; OnSleepHandler is its counterpart
        /// in OnSleep.
        /// </summary>
        public EventHandler OnResumeHandler;
        public EventHandler OnSleepHandler;

        public App()
        {
            InitializeComponent();

            RegisterRoutes();

            Utils.Localization.LangUtils.LoadLang();

            SubscribeToNotifEvents();
        }

        protected override void OnStart()
        {
            // Handle when your app starts

            string currClassName = GetType().Name;

            // log Lang current event
            Utils.FirebaseAnalyticsUtils.Tracker.SendLangEvent(currClassName);

            // docs: https://docs.microsoft.com/en-us/xamarin/essentials/version-tracking
            if (Models.Pref.PrefsHelper.IsAppUpdate())
            {
                // reset connector status
                Models.Pref.PrefsHelper.SetConnectorStatus(false);
            }
            // update App build number
            Models.Pref.PrefsHelper.UpdateAppBuildNumber();

            // reset registryHubId if present device UID change
            string lastDeviceUid = Models.Pref.PrefsHelper.GetCurrDeviceUid();
            // An empty stored UID counts as a change, so on first launch the current device UID is
            // stored and the registration hub id is cleared.
            if (string.IsNullOrWhiteSpace(lastDeviceUid) || (lastDeviceUid != Utils.SysUtils.deviceUid))
            {
                Models.Pref.PrefsHelper.SetCurrDeviceUid(Utils.SysUtils.deviceUid);
                // reset Registration Hub UID
                Models.Pref.PrefsHelper.SetRegistrationHubId("");
            }

            // The updater starts before the root page is chosen; OnSleep stops it and OnResume
            // restarts it.
            DataUpdater.GetInstance().Start();
            // Tutorial not yet shown gives Tutorial; shown with localization status false gives
            // SelezioneComune(false); shown with status true gives AppShell.
            if (Models.Pref.PrefsHelper.GetTutorialScreenShown())
            {
                if (Models.Pref.PrefsHelper.GetLocalizationStatus())
                {
                    MainPage = new AppShell();
                }
                else
                {
                    MainPage = new SelezioneComune(false);
                }
            }
            else
            {
                MainPage = new Tutorial();
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            DataUpdater.GetInstance().Stop();

            if (Device.RuntimePlatform == Device.iOS)
            {
                OnSleepHandler?.Invoke(null, new EventArgs());
            }
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            bool bLocStatus = Models.Pref.PrefsHelper.GetLocalizationStatus();
            // With localization status false and a root that is missing or neither Tutorial nor
            // SelezioneComune, the root becomes SelezioneComune and the early return leaves
            // DataUpdater stopped from OnSleep.
            if (!bLocStatus)
            {
                // reset os
                Page currentPage = Application.Current?.MainPage;
                if ((currentPage == null) ||
                    !((currentPage is Tutorial) || ((currentPage is SelezioneComune))) )
                {
                    MainPage = new SelezioneComune(false);
                    return;
                }
            }

            DataUpdater.GetInstance().Start();

            if (Device.RuntimePlatform == Device.iOS)
            {
                OnResumeHandler?.Invoke(null, new EventArgs());
            }
        }

        private void SubscribeToNotifEvents()
        {
            // Both calls use "Messaging" as subscriber, so unsubscribing first stops a repeated
            // constructor run from adding a second callback; the final argument limits delivery to
            // messages whose sender is "Messaging".
            MessagingCenter.Unsubscribe<string, Dictionary<string, string>>("Messaging", "Notification");
            MessagingCenter.Subscribe<string, Dictionary<string, string>>("Messaging", "Notification", (sender, arg) =>
            {
                ProcessNotifEvent(arg);
            }, "Messaging");
        }

        private void ProcessNotifEvent(Dictionary<string, string> prms)
        {
            if (prms == null)
                return;
            // Both keys must be present or the message is ignored; notif-type must hold an integer
            // text for int.Parse.
            if (!prms.ContainsKey("notif-type") || !prms.ContainsKey("notif-param"))
                return;
            // SWITCH
            int type = int.Parse(prms["notif-type"]);
            string prm = prms["notif-param"];

            // check Org Enabled
            bool bLocStatus = Models.Pref.PrefsHelper.GetLocalizationStatus();
            // Types 1, 2, 3 and 5 act only when localization status is true, type 4 only when it
            // is false, and other values do nothing. For example, type "2" with param "123" and
            // status true leads to the search page with barcode 123.
            switch (type)
            {
                case 1:
                    if (bLocStatus)
                        DebugShowNotifAlert(prm);
                    break;
                case 2:
                    if (bLocStatus)
                        NavBarcode(prm).SafeFireAndForget();
                    break;
                case 3:
                    if (bLocStatus)
                        NavPushComms(prm).SafeFireAndForget();
                    break;
                case 4:
                    if (!bLocStatus)
                    {
                        // Stop data updater and default to SelectMunicipality
                        DataUpdater.GetInstance().Stop();
                        MainPage = new SelezioneComune(false);
                    }
                    break;
                case 5:
                    if (bLocStatus)
                        NavCalendar(prm).SafeFireAndForget();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A location such as "//tabbar/cerca/cerca_home" splits into segments that include
        /// "cerca_home". In that case the stack is popped and the barcode goes by message to the
        /// open page; otherwise it travels as a query parameter.
        /// </summary>
        async Task NavBarcode(string prm)
        {
            // are we in the search page?
            if (Shell.Current.CurrentState.Location.OriginalString.Split('/').Contains("cerca_home"))
            {
                // return first page
                await Shell.Current.Navigation.PopToRootAsync();
                // Send barcode event
                Services.Messaging.SendBarcodeMsg("Messaging", prm);
            }
            else
            {
                // go to search page with param = bar_code
                await Shell.Current.GoToAsync("//tabbar/cerca/cerca_home?barcode=" + prm);
            }
        }

        /// <summary>
        /// Same pattern as NavBarcode, checking for the "messaggi_home" segment and passing the
        /// parameter as "green".
        /// </summary>
        async Task NavPushComms(string prm)
        {
            // are we in the message list?
            if (Shell.Current.CurrentState.Location.OriginalString.Split('/').Contains("messaggi_home"))
            {
                // return first page
                await Shell.Current.Navigation.PopToRootAsync();
                // Send comms event
                Services.Messaging.SendCommsMsg("Messaging", prm);
            }
            else
            {
                // go to message list with param
                await Shell.Current.GoToAsync("//tabbar/messaggi/messaggi_home?green=" + prm);
            }
        }

        /// <summary>
        /// Unlike the other helpers, this always ends by navigating to the calendar route
        /// registered in RegisterRoutes; popping first happens only when already inside
        /// servizi_home.
        /// </summary>
        async Task NavCalendar(string prm)
        {
            // are we in the services page?
            if (Shell.Current.CurrentState.Location.OriginalString.Split('/').Contains("servizi_home"))
            {
                // return first page
                await Shell.Current.Navigation.PopToRootAsync();
            }
            // go to calendar with param = calendar event
            await Shell.Current.GoToAsync("//tabbar/servizi/servizi_home/calendar?calEvent=" + prm);
        }

        /// <summary>
        /// DEBUG ONLY !!!!
        /// show a Notification Alert
        /// </summary>
        /// <param name="msg"></param>
        private void DebugShowNotifAlert(string msg)
        {
            // Takes the top of the root page's navigation stack, falling back to MainPage when
            // that entry is null; the alert task is discarded.
            Page currPage = Application.Current.MainPage.Navigation.NavigationStack.Last();
            if (currPage == null)
                currPage = Application.Current.MainPage;
            _ = Utils.Alert.DisplayAlert(currPage, Utils.Alert.AlertType.ALERT, msg);
        }


        private void RegisterRoutes()
        {
            // register popped-page routes
            Routing.RegisterRoute("calendar", typeof(Fendenia.Views.Calendario));
        }

        /// <summary>
        /// Navigates only when no location segment is "cerca_home", so a page pushed above the
        /// search home does not trigger navigation.
        /// </summary>
        public async Task NavHome()
        {
            if (!Shell.Current.CurrentState.Location.OriginalString.Split('/').Contains("cerca_home"))
            {
                await Shell.Current.GoToAsync("//tabbar/cerca/cerca_home");
            }
        }

    }
}
