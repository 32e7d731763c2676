namespace Fendenia.Utils
{
    /// <summary>
    /// Collection reminders scheduled by the platform (DependencyService).
    /// </summary>
    public interface ICalendarAlarmUtils
    {
        void ScheduleAllAlarms(bool clearPrevious = true);
        void ClearAllAlarms();
        void ScheduleBinAlarms(int binId);
        void ClearBinAlarms(int binId);
    }
}
