/*
 * Schedules, cancels and checks one WorkManager job that runs FendeniaAlarmService when the next
 * calendar alarms are due, passing their ids as a comma-separated string. EnableAlarms gets the
 * next alarm time and ids from CalendarAlarmsUtils and enqueues the job under a fixed unique name
 * with Replace, so only one such job is pending. It starts the watchdog service whether or not a
 * job was queued. DisableAlarms stops the watchdog and cancels that unique work, and
 * HasScheduledAlarms blocks on WorkManager to report whether the work is pending or running.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.Work;
using Google.Common.Util.Concurrent;
using Java.Util.Concurrent;
using Fendenia.Droid.Services;
using Xamarin.Forms;

namespace Fendenia.Droid.Utils
{
    public class CalendarAlarmsJobs
    {
        private const string TAG = "CalendarAlarmsJobs";
    
        public const String CALENDAR_ALARMS_JOB_TAG = "fendenia-alarms-service";
        public const String CALENDAR_ALARMS_SCHEDULER_JOB_TAG = "fendenia-alarms-scheduler-service";
        public const int CALENDAR_ALARMS_SCHEDULER_JOB_DELAY_INTERVAL_SECONDS = 5;

        public static void EnableAlarms(bool clearPrevious)
        {
            // Clearing also stops the watchdog; without it, a job queued earlier survives when no
            // new alarm is found below.
            if (clearPrevious)
            {
                DisableAlarms();
            }
            List<int> alarms;
            System.DateTimeOffset? nextCalendarAlarms = CalendarAlarmsUtils.GetNextCalendarAlarms(out alarms);
            // With no upcoming alarm nothing is enqueued, yet the watchdog still starts.
            if (nextCalendarAlarms == null || alarms == null || alarms.Count == 0)
            {
                // maybe there is a recurrent alarm
                CalendarAlarmsWatchdog.StartAlarmsWatchdogService();
                return;
            }

            System.DateTimeOffset date = nextCalendarAlarms.Value;
            // ToLocalTime keeps the same instant, so these Unix seconds match those of date.
            long scheduledTimeSec = date.ToLocalTime().ToUnixTimeSeconds();
            String alarmIds = String.Join(",", alarms);
            AndroidX.Work.Data inputData = new Data.Builder()
                .PutString("extras_calendar_alarm_ids", alarmIds)
                .Build();
            System.DateTimeOffset now = DateTimeOffset.Now;
            long currentTimeSec = now.ToUnixTimeSeconds();

            // Due now or in the past gives a one-minute delay.
            long delay = 1;
            if (scheduledTimeSec - currentTimeSec > 0)
            {
                // Integer division truncates: 150 s ahead gives 2 minutes, so the job can run up
                // to 59 s early, and 30 s ahead gives 0 minutes.
                delay = (scheduledTimeSec - currentTimeSec) / 60; // delay scheduling to the minute
            }

            OneTimeWorkRequest alarmsWorkRequest = (OneTimeWorkRequest)new OneTimeWorkRequest
                .Builder(typeof(FendeniaAlarmService))
                .SetInputData(inputData)
                .SetInitialDelay(delay, TimeUnit.Minutes)
                .Build();

            WorkManager workManager = WorkManager.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext);
            // Replace cancels any pending job with this name, so rescheduling never stacks jobs.
            workManager.EnqueueUniqueWork(
                uniqueWorkName: CalendarAlarmsJobs.CALENDAR_ALARMS_JOB_TAG,
                existingWorkPolicy: ExistingWorkPolicy.Replace,
                work: alarmsWorkRequest);

            CalendarAlarmsWatchdog.StartAlarmsWatchdogService();
        }

        public static void DisableAlarms()
        {
            // Stops the watchdog first, then cancels the pending alarm job.
            CalendarAlarmsWatchdog.StopAlarmsWatchdogService();
            StopAlarmsService();
        }

        public static void StopAlarmsService()
        {
            WorkManager workManager = WorkManager.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext);
            workManager.CancelUniqueWork(CalendarAlarmsJobs.CALENDAR_ALARMS_JOB_TAG);
        }

        public static bool HasScheduledAlarms()
        {
            // Returns a future; the Get below blocks the calling thread until WorkManager answers.
            IListenableFuture workInfos =  WorkManager.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext)
                .GetWorkInfosForUniqueWork(CalendarAlarmsJobs.CALENDAR_ALARMS_JOB_TAG);
            try
            {
                bool running = false;
                var workInfoList = Android.Runtime.Extensions.JavaCast<Android.Runtime.JavaList<AndroidX.Work.WorkInfo>>(workInfos.Get());
                if (workInfoList != null)
                    using (var enumerator = workInfoList.GetEnumerator())
                        while (enumerator.MoveNext())
                        {
                            var scheduleStatus = enumerator.Current.GetState();

                            // True if any entry is Enqueued or Running; an empty list or only
                            // finished, cancelled or blocked work gives false.
                            running = running || scheduleStatus == AndroidX.Work.WorkInfo.State.Enqueued || scheduleStatus == AndroidX.Work.WorkInfo.State.Running;
                        }
                return running;
            }
            catch (ExecutionException exc)
            {
                // Every failure is logged and reported as no scheduled alarms.
                Fendenia.Utils.Logger.Log(Fendenia.Utils.Logger.LogSeverity.ERROR, TAG, "HasScheduledAlarms", "ExecutionException : " + exc.ToString());
                return false;
            }
            catch (Java.Lang.InterruptedException exc)
            {
                Fendenia.Utils.Logger.Log(Fendenia.Utils.Logger.LogSeverity.ERROR, TAG, "HasScheduledAlarms", "InterruptedException : " + exc.ToString());
                return false;
            }
            catch (Exception exc)
            {
                Fendenia.Utils.Logger.Log(Fendenia.Utils.Logger.LogSeverity.ERROR, TAG, "HasScheduledAlarms", "GenericException : " + exc.ToString());
                return false;
            }
        }

    }
}
