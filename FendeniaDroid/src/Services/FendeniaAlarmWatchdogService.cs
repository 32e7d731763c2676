/*
 * WorkManager worker that, when calendar alarms are enabled in preferences, checks for scheduled
 * alarms and calls EnableAlarms(false) if there are none. Both return paths report success, and
 * stopping does nothing.
 */
using Android.Content;
using AndroidX.Work;
using Fendenia.Droid.Utils;
using Fendenia.Models.Pref;

namespace Fendenia.Droid.Services
{
    public class FendeniaAlarmWatchdogService : Worker
    {
        public FendeniaAlarmWatchdogService(Context appContext, WorkerParameters prms) : base(appContext, prms)
        { }

        public override ListenableWorker.Result DoWork()
        {
            if (!PrefsHelper.GetCalendarAlarmsEnabled())
                return ListenableWorker.Result.InvokeSuccess();            

            if (!CalendarAlarmsUtils.HasScheduledAlarms())
                CalendarAlarmsUtils.EnableAlarms(false);

            return ListenableWorker.Result.InvokeSuccess();
        }

        public override void OnStopped()
        {
            // ignored
        }
    }
}
