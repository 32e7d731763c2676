/*
 * Finds and fires calendar-entry alarms stored in Realm. GetNextCalendarAlarms picks the next
 * trigger time and the entry ids due then, while ProcessAlarms takes such ids, marks the entries
 * as triggered and shows or cancels their notifications. Scheduling itself is forwarded to
 * CalendarAlarmsScheduler, with failures while enabling logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Fendenia.Models.Db;
using Fendenia.Models.Pref;
using Fendenia.Utils;
using Fendenia.Droid.Services;
using Fendenia.Droid.Utils.Notifications;
using Plugin.CurrentActivity;
using Realms;

namespace Fendenia.Droid.Utils
{
    public class CalendarAlarmsUtils
    {
        private const string TAG = nameof(CalendarAlarmsUtils);
        public const string EXTRAS_CALENDAR_ALARM_IDS = "extras_calendar_alarm_ids";
        
        /// <summary>
        /// Cancels every notification posted by the app through the application context; failures
        /// are logged and reported but never rethrown.
        /// </summary>
        public static void CancelAlarmNotifications()
        {
            try
            {
                var applicationContext = CrossCurrentActivity.Current.AppContext;
                NotificationManager manager = (NotificationManager)applicationContext.GetSystemService(Context.NotificationService);
                manager.CancelAll();

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Critical, TAG, nameof(CancelAlarmNotifications), e.ToString());
                FirebaseExceptionLogger.LogException(e);

            }
        }
        
        public static void EnableAlarms(bool clearPrevious)
        {
            try
            {
                CalendarAlarmsScheduler.EnableAlarms(clearPrevious);
            }
            catch (Exception e)
            {
                // A failed enable is swallowed, so this preference flag is the only record that
                // the alarms still need scheduling.
                PrefsHelper.SetCalendarAlarmsReschedule(true);
                FirebaseUtils.LogExceptionAndroid(e);
                Logger.Log(Logger.LogSeverity.Critical, TAG, nameof(EnableAlarms), e.ToString());
            }
        }

        public static void DisableAlarms()
        {
            CalendarAlarmsScheduler.DisableAlarms();
        }
        
        public static bool HasScheduledAlarms()
        {
            return CalendarAlarmsScheduler.HasScheduledAlarms();
        }

        /// <summary>
        /// Returns null with an empty id list when no untriggered entry is in progress or upcoming.
        /// </summary>
        public static DateTimeOffset? GetNextCalendarAlarms(out List<int> eventsIds)
        {
            eventsIds = new List<int>();
            DateTimeOffset? triggerAtMillis = null;

            var realm = RlmDb.getInstance();
            var now = DateTimeOffset.Now;
            var eventsInProgress = realm.All<RlmCalendarEntry>().Where(c => c.start < now && c.end > now && !c.alarmTriggered).OrderBy(c => c.start).AsRealmCollection();
            var events = realm.All<RlmCalendarEntry>().Where(c => c.start > now && !c.alarmTriggered).OrderBy(c => c.alarm).ThenBy(c => c.start).AsRealmCollection();
            
            // Entries already running take priority: they are all returned at once with a trigger
            // three minutes from now, e.g. at 10:00 an untriggered 9:30–11:00 entry yields 10:03.
            if (eventsInProgress != null && eventsInProgress.Count != 0)
            {
                triggerAtMillis = now.AddMinutes(3);
                
                foreach (var eventInProgress in eventsInProgress)
                {
                    eventsIds.Add(eventInProgress.calendarEntryId);
                }
            }
            else if (events != null && events.Count != 0)
            {
                var firstEvent = events.First();
                
                // An entry with a blank alarmStr is treated as having no alarm, so its start time
                // is used instead of its alarm field.
                if (string.IsNullOrWhiteSpace(firstEvent.alarmStr))
                {
                    triggerAtMillis = firstEvent.start;
                }
                else
                {
                    triggerAtMillis = firstEvent.alarm;
                }
                    
                // Only the first ten entries in alarm-then-start order are examined, collecting
                // each whose effective time (alarm, or start when alarmStr is blank) equals the
                // trigger; e.g. two alarms at 8:00 and a third entry at 9:00 give two ids.
                for (int i = 0; i < 10 && i < events.Count; i++)
                {
                    var currentEvent = events[i];
                    if (string.IsNullOrWhiteSpace(currentEvent.alarmStr))
                    {
                        if (currentEvent.start == triggerAtMillis)
                        {
                            eventsIds.Add(currentEvent.calendarEntryId);
                        }
                    }
                    else
                    {
                        if (currentEvent.alarm == triggerAtMillis)
                        {
                            eventsIds.Add(currentEvent.calendarEntryId);
                        }
                        
                    }
                }
            }
            
            return triggerAtMillis;
        }

        public static void ProcessAlarms(Context context, List<int> alarmIds)
        {
            var calendarAlarmsEnabled = PrefsHelper.GetCalendarAlarmsEnabled();
            NotificationManager manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            var now = DateTimeOffset.Now.ToLocalTime();
            
            var realm = RlmDb.getInstance();
            // All triggered flags are set inside one write transaction and persisted only by the
            // Commit at the end.
            using var transaction = realm.BeginWrite();
            
            
            foreach (var alarmId in alarmIds)
            {
                var alarm = realm.Find<RlmCalendarEntry>(alarmId);
                // Unknown ids and entries already triggered are skipped, so repeated calls with
                // the same ids do not notify twice.
                if (alarm != null && alarm.alarmTriggered == false)
                {
                    // The entry is marked triggered even when no notification is shown, so
                    // GetNextCalendarAlarms will not pick it again.
                    alarm.alarmTriggered = true;

                    var bin = alarm.bin;
                    // alarm enabled
                    if (bin != null && bin.icon != null && bin.icon.Length > 0 && bin.notifEnabled && calendarAlarmsEnabled)
                    {
                        // An entry whose end has passed gets its notification, tagged "cal" with
                        // the entry id, removed rather than shown.
                        if (now > alarm.end)
                        {
                            manager.Cancel("cal", alarmId);
                        }       
                        else
                        {
                            NotitifcationUtils.ShowCalendarNotification(context, alarm.calendarEntryId);
                        }

                    }
                }
            }
            
            transaction.Commit();
        }
    }
}
