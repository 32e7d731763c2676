/*
 * Manages one unique periodic WorkManager job under a fixed name: starting enqueues it only when
 * no queued or running instance is found, checking reads the unique work's states synchronously,
 * and stopping cancels through WorkManager. All three calls resolve WorkManager from the current
 * application context.
 */
using System;
using Android.Content;
using Android.Runtime;
using AndroidX.Work;
using Java.Util.Concurrent;
using Fendenia.Droid.Services;
using Fendenia.Utils;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace Fendenia.Droid.Utils
{
    /// <summary>
    /// Keeps a periodic WorkManager job that runs FendeniaAlarmWatchdogService every 30 minutes to
    /// check that scheduling is still active.
    /// </summary>
    public class CalendarAlarmsWatchdog
    {
        private const string TAG = nameof(CalendarAlarmsWatchdog);

        public const string CALENDAR_ALARMS_WATCHDOG_JOB_TAG = "fendenia-alarms-watchdog-service";
        /// <summary>
        /// WorkManager does not run periodic work more often than every 15 minutes, so this value
        /// must stay at or above that.
        /// </summary>
        public const int CALENDAR_ALARMS_WATCHDOG_JOB_REPEAT_INTERVAL_MINUTES = 30;

        public static void StartAlarmsWatchdogService()
        {
            if (IsAlarmsWatchdogActive() == false)
            {
                PeriodicWorkRequest job = new PeriodicWorkRequest.Builder(typeof(FendeniaAlarmWatchdogService), CALENDAR_ALARMS_WATCHDOG_JOB_REPEAT_INTERVAL_MINUTES, TimeUnit.Minutes).Build();
                // Replace only matters if the state check missed an existing job; it then cancels
                // that job and enqueues this one.
                WorkManager.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext).EnqueueUniquePeriodicWork(CALENDAR_ALARMS_WATCHDOG_JOB_TAG, ExistingPeriodicWorkPolicy.Replace, job); 
            }
        }

        public static void StopAlarmsWatchdogService()
        {
            // CancelAllWork cancels every WorkManager job of the app, not only the watchdog.
            WorkManager.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext).CancelAllWork();
            
        }

        public static bool IsAlarmsWatchdogActive()
        {
            var jobLiveData = WorkManager.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext).GetWorkInfosForUniqueWork(CALENDAR_ALARMS_WATCHDOG_JOB_TAG);
            
            
            bool isActive = false;

            try
            {
                // Get blocks the calling thread until WorkManager returns the list of WorkInfo for
                // the unique name.
                var workinfolist = jobLiveData.Get().JavaCast<global::Android.Runtime.JavaList<WorkInfo>>();
                
                if (workinfolist != null)
                {
                    // Each iteration overwrites isActive, so the state of the last WorkInfo in the
                    // list decides the result; an empty list gives false.
                    foreach (var workInfo in workinfolist)
                    {
                        var workState = workInfo.GetState();

                        // Check the state and update your boolean
                        // only Enqueued or Running count as active
                        isActive =
                            workState == WorkInfo.State.Enqueued
                            || workState == WorkInfo.State.Running;
                    }
                }
                
                return isActive;
            }
            catch (ExecutionException e)
            {
                Logger.Log(Logger.LogSeverity.Critical, TAG, nameof(IsAlarmsWatchdogActive), "ExecutionException : " + e.ToString());
                return false;
            }
            catch (Java.Lang.InterruptedException e)
            {
                Logger.Log(Logger.LogSeverity.Critical, TAG, nameof(IsAlarmsWatchdogActive), "InterruptedException : " + e.ToString());
                return false;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Critical, TAG, nameof(IsAlarmsWatchdogActive), "Generic exception : " + e.ToString());
                
                return false;
            }
        }
    }
}
