using Fendenia.Utils;
using Fendenia.Utils.GeoLocation;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Fendenia.Views
{
    public class BaseContentPage : ContentPage
    {

        private const string TAG = "BaseContentPage";

        private bool subscrToBackEvent;

        public BaseContentPage() : base()
        {

            // On iOS this keeps content inside the safe area, clear of the notch and home
            // indicator.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();

            string pageName = GetType().Name;
            FirebaseAnalyticsUtils.Tracker.SendScreenEvent(pageName);

            LocationUtils.SaveLastKnownLocation();

            if (ShouldRegisterForBackPressed())
            {
                // Each appearing page subscribes, but the handler forwards the press to the
                // topmost page, so which page receives it doesn't matter.
                MessagingCenter.Subscribe<object>(this, "BackPressed", (source) =>
                {
                    try
                    {
                        BaseContentPage basePage;
                        if (Shell.Current == null)
                        {
                            // A modal page on top (the error page) gets the press first, as with the Shell.
                            // This cast throws if MainPage isn't a BaseContentPage; the catch
                            // below logs the exception instead of letting it escape the messaging
                            // callback.
                            basePage = (BaseContentPage)(App.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.Current.MainPage);
                            if (basePage != null)
                            {
                                basePage.OnBackPressed();
                            }
                        }
                        else
                        {

                            // First check if we have some modal pages
                            basePage = (BaseContentPage)Shell.Current.Navigation.ModalStack.LastOrDefault();
                            if (basePage != null)
                            {
                                basePage.OnBackPressed();
                            }
                            else
                            {
                                // Check also if we have more then one currently visible page
                                basePage = (BaseContentPage)Shell.Current.Navigation.NavigationStack.LastOrDefault();
                                if (basePage != null)
                                {
                                    basePage.OnBackPressed();
                                }
                                else
                                {
                                    // we really have nothing on navigation stack, so just us shell
                                    OnBackPressed();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.ERROR, TAG, "MessagingCenter.Subscribe", ex.ToString());
                        FirebaseExceptionLogger.LogException(ex);
                    }
                });
                // Stops a second OnAppearing, for example one made through OnAppearingOverride,
                // from adding a duplicate subscription.
                subscrToBackEvent = true;

            }
        }

        protected override void OnDisappearing()
        {

            base.OnDisappearing();

            // Removing the subscription here keeps a hidden page from reacting to back presses and
            // lets it subscribe again the next time it appears.
            MessagingCenter.Unsubscribe<object>(this, "BackPressed");
            subscrToBackEvent = false;
        }

        /// <summary>
        /// Empty by default; subclasses override this to handle the device back button.
        /// </summary>
        protected virtual void OnBackPressed()
        {
        }

        /// <summary>
        /// Public entry point for code outside the page to run the protected appearing logic:
        /// analytics, location save and back subscription.
        /// </summary>
        public void OnAppearingOverride()
        {
            OnAppearing();
        }

        public void OnDisappearingOverride()
        {
            OnDisappearing();
        }

        /// <summary>
        /// Returns true if page should be registered for additional back pressed
        /// </summary>
        private bool ShouldRegisterForBackPressed()
        {
            if (subscrToBackEvent)
                return false;
            return true;
        }
    }
}
