/*
 * Schedules one wake-up broadcast to FendeniaAlarmReceiver for the next calendar alarm time and
 * passes the ids of the events due then. It can also cancel that broadcast or check whether it
 * exists. All three methods build the same PendingIntent, with the same receiver, action and
 * request code -1, so they all act on one shared alarm slot. EnableAlarms also starts the watchdog
 * service and stores the scheduled time in preferences, and DisableAlarms clears that stored
 * value.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Fendenia.Droid.Services;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Utils;
using Plugin.CurrentActivity;

namespace Fendenia.Droid.Utils
{
    public class CalendarAlarmsScheduler
    {
        private const String TAG = "CalendarAlarmsScheduler";

        /// <summary>
        /// With clearPrevious the existing PendingIntent is cancelled first. Without it,
        /// UpdateCurrent still replaces the extras on the shared intent, and setting the alarm
        /// again replaces the earlier one.
        /// </summary>
        public static void EnableAlarms(bool clearPrevious)
        {
            // clear previous alarms
            if (clearPrevious)
            {
                DisableAlarms();
            }

            // search next calendar alarms
            var nextDate = CalendarAlarmsUtils.GetNextCalendarAlarms(out var nextEventIds);
            // When nothing is upcoming the method returns before scheduling. After a clearPrevious
            // call this leaves no alarm and an empty stored value.
            if (!nextDate.HasValue || nextEventIds == null || nextEventIds.Count == 0)
            {
                return;
            }

            Context context = CrossCurrentActivity.Current.AppContext;
            Intent intent = new Intent(context, typeof(FendeniaAlarmReceiver));
            intent.SetAction(FendeniaAlarmReceiver.FENDENIA_ALARM_ID);
            // Ids travel as one comma-joined string, so ids 12 and 15 become "12,15".
            var calendarEventIds = string.Join(",", nextEventIds);
            intent.PutExtra(FendeniaAlarmReceiver.FENDENIA_EXTRAS_ALARMS_CALENDARS_ID, calendarEventIds);
            PendingIntent pending = PendingIntent.GetBroadcast(context, -1, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            long nexAlarmDateMillyseconds = nextDate.Value.ToLocalTime().ToUnixTimeMilliseconds();

            long nowMillis = DateTimeOffset.Now.ToLocalTime().ToUnixTimeMilliseconds();
            // A time that is not after now is moved one minute ahead: a next time of 990,000 ms
            // with now at 1,000,000 ms gives 1,060,000.
            long mExtAlarmTime = ((nexAlarmDateMillyseconds - nowMillis) > 0) ? nexAlarmDateMillyseconds : nowMillis + 60000;

            string setExact;
            // Any exception on the precise path, including one from reading the preference, falls
            // back to the inexact call. The letter records which call succeeded: E for exact, A
            // for inexact.
            try
            {
                if (PrefsHelper.GetCalendarAlarmsPrecise())
                {
                    alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, mExtAlarmTime, pending);
                    setExact = "E";
                }
                else
                {
                    // Inexact unless the user chose precise reminders.
                    alarmManager.SetAndAllowWhileIdle(AlarmType.RtcWakeup, mExtAlarmTime, pending);
                    setExact = "A";
                }
            }
            catch
            {
                alarmManager.SetAndAllowWhileIdle(AlarmType.RtcWakeup, mExtAlarmTime, pending);
                setExact = "A";
            }

            // save last scheduled date
            CalendarAlarmsWatchdog.StartAlarmsWatchdogService();
            // The stored value is the event time in local "dd/MM/yyyy HH:mm" form, then the mode
            // letter, then the actual trigger millis. The trigger millis differ from the event
            // time when that time was pushed forward.
            PrefsHelper.SetCalendarAlarmsNext(nextDate.Value.ToLocalTime().ToString("dd/MM/yyyy HH:mm") + " " + setExact + " " + mExtAlarmTime);
        }

        public static void DisableAlarms()
        {
            // stop service
            StopAlarmsService();
            PrefsHelper.SetCalendarAlarmsNext("");
        }

        public static void StopAlarmsService()
        {
            Context context = CrossCurrentActivity.Current.AppContext;
            Intent intent = new Intent(context, typeof(FendeniaAlarmReceiver));
            intent.SetAction(FendeniaAlarmReceiver.FENDENIA_ALARM_ID);

            // NoCreate makes GetBroadcast return null, instead of creating an intent, when no
            // matching PendingIntent exists. Extras are not part of the match.
            PendingIntentFlags piFlags = PendingIntentFlags.Immutable | PendingIntentFlags.NoCreate;
            PendingIntent pending = PendingIntent.GetBroadcast(context, -1, intent, piFlags);

            if (pending != null)
            {
                AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                alarmManager.Cancel(pending);
                // Cancelling the PendingIntent itself as well makes later NoCreate lookups, such
                // as HasScheduledAlarms, return null.
                pending.Cancel();
            }
        }

        public static bool HasScheduledAlarms()
        {
            Context context = CrossCurrentActivity.Current.AppContext;
            Intent intent = new Intent(context, typeof(FendeniaAlarmReceiver));
            intent.SetAction(FendeniaAlarmReceiver.FENDENIA_ALARM_ID);

            PendingIntentFlags piFlags = PendingIntentFlags.Immutable | PendingIntentFlags.NoCreate;
            PendingIntent pending = PendingIntent.GetBroadcast(context, -1, intent, piFlags);

            // This reports whether the shared PendingIntent exists, which is false after
            // StopAlarmsService.
            return (pending != null);
        }

    }
}
