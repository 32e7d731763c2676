/*
 * Android implementation of the calendar alarm interface, registered through the Xamarin.Forms
 * dependency service, which forwards global scheduling to CalendarAlarmsUtils and per-bin
 * scheduling to RlmBin.
 */
using Fendenia.Models.Db;
using Fendenia.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.CalendarAlarmUtilsImpl))]
namespace Fendenia.Droid.Utils
{ 
    public class CalendarAlarmUtilsImpl : ICalendarAlarmUtils
    {
        public void ScheduleAllAlarms(bool clearPrevious)
        {
            CalendarAlarmsUtils.EnableAlarms(clearPrevious);
        }

        public void ClearAllAlarms()
        {
            CalendarAlarmsUtils.DisableAlarms();
            // Clearing also removes every notification the app is showing, not only calendar ones.
            CalendarAlarmsUtils.CancelAlarmNotifications();
        }

        public void ScheduleBinAlarms(int binId)
        {
            RlmBin.EnbaleBinAlarms(binId, true);
        }

        public void ClearBinAlarms(int binId)
        {
            RlmBin.EnbaleBinAlarms(binId, false);
        }

    }
}
