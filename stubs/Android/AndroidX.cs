// Stand-in for AndroidX (core: notifications, location helper, splash screen;
// appcompat; work) and Google.Common.Util.Concurrent. WorkManager keeps the work it is given and
// runs due workers when the phone host asks (RunDueWork).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const int PriorityLow = -1;
        public const int PriorityMax = 2;
        public const int VisibilityPublic = 1;

        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();
            Style _style;

            public Builder(Context context, string channelId)
            {
                _n.ChannelId = channelId;
            }

            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetLargeIcon(Bitmap icon) { _n.LargeIcon = icon; return this; }
            public Builder SetPriority(int priority) { _n.Priority = priority; return this; }
            public Builder SetDefaults(int defaults) { _n.Defaults = defaults; return this; }
            public Builder SetContentTitle(string title) { _n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _n.ContentText = text; return this; }
            public Builder SetStyle(Style style) { _style = style; return this; }
            public Builder SetCategory(string category) { _n.Category = category; return this; }
            public Builder SetVisibility(int visibility) { _n.Visibility = visibility; return this; }
            public Builder SetColor(int argb) { _n.Color = argb; return this; }

            /// <summary>
            /// Each call returns the same Notification object, so a setter called after Build
            /// changes a notification that was already built. The real NotificationCompat.Builder
            /// makes a new Notification on every Build.
            /// </summary>
            public Notification Build()
            {
                if (_style is BigTextStyle big)
                    _n.BigText = big.Text;
                return _n;
            }
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }
    }
}

namespace AndroidX.Core.Location
{
    public static class LocationManagerCompat
    {
        public static bool IsLocationEnabled(Android.Locations.LocationManager locationManager) =>
            locationManager.IsLocationEnabled;
    }
}

namespace AndroidX.Core.SplashScreen
{
    public class SplashScreen : Java.Lang.Object
    {
        /// <summary>
        /// The activity is ignored and no splash screen is set up. The real InstallSplashScreen
        /// installs one on that activity.
        /// </summary>
        public static SplashScreen InstallSplashScreen(Activity activity) => new SplashScreen();
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.Work
{
    public class WorkerParameters : Java.Lang.Object
    {
        public WorkerParameters(Guid id) { Id = id; }
        public Guid Id { get; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context appContext, WorkerParameters workerParams) => (ApplicationContext, Id) = (appContext, workerParams.Id);

        public Context ApplicationContext { get; }
        public Guid Id { get; }

        public virtual void OnStopped() { }

        public class Result : Java.Lang.Object
        {
            Result() { }
            public static Result InvokeSuccess() => new Result();
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams) { }

        public abstract Result DoWork();
    }

    public class PeriodicWorkRequest : Java.Lang.Object
    {
        PeriodicWorkRequest(Type workerType, long repeatIntervalMillis) => (WorkerType, RepeatIntervalMillis) = (workerType, repeatIntervalMillis);

        public Guid Id { get; } = Guid.NewGuid();
        public Type WorkerType { get; }
        public long RepeatIntervalMillis { get; }

        public class Builder : Java.Lang.Object
        {
            readonly Type _workerType;
            readonly long _intervalMillis;

            // WorkManager's shortest period is 15 minutes.
            public Builder(Type workerClass, long repeatInterval, Java.Util.Concurrent.TimeUnit repeatIntervalTimeUnit) =>
                (_workerType, _intervalMillis) = (workerClass, Math.Max(repeatIntervalTimeUnit.ToMillis(repeatInterval), 15 * 60 * 1000));

            public PeriodicWorkRequest Build() => new PeriodicWorkRequest(_workerType, _intervalMillis);
        }
    }

    public sealed class ExistingPeriodicWorkPolicy : Java.Lang.Object
    {
        public static readonly ExistingPeriodicWorkPolicy Replace = new ExistingPeriodicWorkPolicy();
        ExistingPeriodicWorkPolicy() { }
    }

    // One piece of work as WorkManager keeps it.
    public class WorkInfo : Java.Lang.Object
    {
        State _state = State.Enqueued;

        internal WorkInfo(string uniqueName, PeriodicWorkRequest request) => (UniqueName, Request) = (uniqueName, request);

        public Guid Id => Request.Id;
        public string UniqueName { get; }
        public PeriodicWorkRequest Request { get; }

        // Host hooks: when it is next due (UTC) and how often it ran.
        public DateTime NextRunUtc { get; internal set; } = DateTime.UtcNow;
        public int RunCount { get; internal set; }

        public State GetState() => _state;
        internal void SetState(State state) => _state = state;

        public sealed class State : Java.Lang.Object
        {
            public static readonly State Enqueued = new State("ENQUEUED");
            public static readonly State Running = new State("RUNNING");
            public static readonly State Cancelled = new State("CANCELLED");

            readonly string _name;
            State(string name) { _name = name; }
            public override string ToString() => _name;
        }
    }

    public class WorkManager : Java.Lang.Object
    {
        static readonly WorkManager s_instance = new WorkManager();
        internal readonly List<WorkInfo> _work = new List<WorkInfo>();

        WorkManager() { }

        public static WorkManager GetInstance(Context context) => s_instance;

        // Replace: the work under that name is dropped for the new one.
        public void EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy existingPeriodicWorkPolicy, PeriodicWorkRequest periodicWork)
        {
            // The policy argument is never read, so any work already under the name is always
            // cancelled and replaced. The real WorkManager keeps existing work under its Keep
            // policy.
            lock (_work)
            {
                foreach (var w in _work.Where(w => w.UniqueName == uniqueWorkName))
                    w.SetState(WorkInfo.State.Cancelled);
                _work.RemoveAll(w => w.UniqueName == uniqueWorkName);
                _work.Add(new WorkInfo(uniqueWorkName, periodicWork));
            }
        }

        public void CancelAllWork()
        {
            lock (_work)
                _work.ForEach(w => w.SetState(WorkInfo.State.Cancelled));
        }

        // The future is already complete: its Get() returns a JavaList<WorkInfo>.
        public Google.Common.Util.Concurrent.IListenableFuture GetWorkInfosForUniqueWork(string uniqueWorkName)
        {
            lock (_work)
                return new DoneFuture(new JavaList<WorkInfo>(_work.Where(w => w.UniqueName == uniqueWorkName)));
        }

        // Host hook: runs, on the calling thread, each enqueued work that is due (or all enqueued
        // work when `all`): a new worker(Context, WorkerParameters) and its DoWork(). It is due
        // again one period later (also when it failed, as Android does). Returns the work that ran.
        public IReadOnlyList<WorkInfo> RunDueWork(bool all = false)
        {
            List<WorkInfo> due;
            lock (_work)
            {
                due = _work.Where(w => w.GetState() == WorkInfo.State.Enqueued && (all || w.NextRunUtc <= DateTime.UtcNow)).ToList();
                due.ForEach(w => w.SetState(WorkInfo.State.Running));
            }
            foreach (var w in due)
            {
                try
                {
                    var worker = (Worker)Activator.CreateInstance(w.Request.WorkerType, Android.App.Application.Context, new WorkerParameters(w.Id));
                    worker.DoWork();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"[device] worker {w.Request.WorkerType.Name} failed: {e}");
                }
                lock (_work)
                {
                    w.RunCount++;
                    w.NextRunUtc = DateTime.UtcNow.AddMilliseconds(w.Request.RepeatIntervalMillis);
                    if (w.GetState() == WorkInfo.State.Running)
                        w.SetState(WorkInfo.State.Enqueued);
                }
            }
            return due;
        }

        sealed class DoneFuture : Java.Lang.Object, Google.Common.Util.Concurrent.IListenableFuture
        {
            readonly Java.Lang.Object _value;
            public DoneFuture(Java.Lang.Object value) { _value = value; }
            public Java.Lang.Object Get() => _value;
            public bool IsDone => true;
        }
    }
}

namespace Google.Common.Util.Concurrent
{
    public interface IListenableFuture : Java.Util.Concurrent.IFuture
    {
    }
}
