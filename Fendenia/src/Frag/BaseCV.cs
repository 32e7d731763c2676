/*
 * A Xamarin.Forms view base class whose OnAppearing, when called, reports the runtime subclass
 * name as an analytics screen event and saves the last known location.
 */
using Xamarin.Forms;

using Fendenia.Utils;
using Fendenia.Utils.GeoLocation;

namespace Fendenia.Frag
{
    public class BaseCV : ContentView
    {
        private const string TAG = "BaseCV";

        public BaseCV()
        {
        }

        public virtual void OnAppearing()
        {
            string thisName = GetType().Name;
            FirebaseAnalyticsUtils.Tracker.SendScreenEvent(thisName);
            LocationUtils.SaveLastKnownLocation();
        }

        public virtual void OnDisappearing()
        {
        }
    }
}
