using Xamarin.Forms;

namespace Fendenia.Utils
{
    public class FirebaseAnalyticsUtils
    {

        #region Tracker

        /// <summary>
        /// The event tracker
        /// </summary>
        private static IAnalyticsEventTracker tracker = DependencyService.Get<IAnalyticsEventTracker>();

        /// <summary>
        /// Gets the tracker.
        /// </summary>
        public static IAnalyticsEventTracker Tracker { get { return tracker; } }

        #endregion

    }
}
