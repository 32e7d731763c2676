// Stand-in for Android.App (activities, the application context, services, manifest attributes,
// notifications, pending intents, alarms) and Plugin.CurrentActivity. Notifications, channels,
// pending intents and alarms are kept in process so the phone host can list and fire them;
// KeptState hands what Android keeps across the end of the app's process to the next process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Activity : Context
    {
        readonly List<(Intent Intent, int RequestCode)> _resultRequests = new List<(Intent, int)>();

        public Intent Intent { get; set; }
        public Android.Views.View CurrentFocus { get; set; }

        // Host hooks: set by the default back behaviour (Android moves the task to the
        // background); the configuration last passed to ApplyOverrideConfiguration.
        public bool MovedToBackground { get; set; }
        public Configuration OverrideConfiguration { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        /// <summary>
        /// Only this flag changes in this stub. On Android the activity then goes through OnPause
        /// and OnStop, but here no lifecycle method runs.
        /// </summary>
        public virtual void OnBackPressed() => MovedToBackground = true;
        public virtual void ApplyOverrideConfiguration(Configuration overrideConfiguration) => OverrideConfiguration = overrideConfiguration;

        // Recorded for the phone host, which answers with PerformActivityResult.
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // Unlike Android, no activity is launched. Only a copy of the intent is stored, so
            // later changes to the caller's intent don't show in ActivityResultRequests.
            var copy = new Intent(intent);
            lock (_resultRequests)
                _resultRequests.Add((copy, requestCode));
            ActivityForResultStarted?.Invoke(this, copy, requestCode);
        }

        // Host hooks: every StartActivityForResult call (oldest first), and an event for each.
        public IReadOnlyList<(Intent Intent, int RequestCode)> ActivityResultRequests { get { lock (_resultRequests) return _resultRequests.ToList(); } }
        public static event Action<Activity, Intent, int> ActivityForResultStarted;

        // Host hooks: the lifecycle calls Android makes, in the order the host chooses.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformRestart() => OnRestart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class Application : Context
    {
        static Context s_context;

        // The application context; the phone host may set its own before anything runs.
        public static Context Context
        {
            get { lock (typeof(Application)) return s_context ??= new Application(); }
            set { lock (typeof(Application)) s_context = value; }
        }
    }

    public class Service : Context { }

    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataHost { get; set; }
        public string DataScheme { get; set; }

        /// <summary>
        /// Only the action, scheme and host are compared. The filter's Categories and the intent's
        /// MIME type are ignored, unlike Android, which also requires each category of the intent
        /// to be in the filter.
        /// </summary>
        internal bool Matches(Intent intent) => intent.Action != null && Actions.Contains(intent.Action) &&
            (DataScheme == null || DataScheme == intent.Data?.Scheme) && (DataHost == null || DataHost == intent.Data?.Host);
    }

    public enum NotificationImportance { None = 0, Low = 2, Default = 3, Max = 5 }

    public enum NotificationVisibility { Public = 1 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2 }

    // What NotificationCompat.Builder.Build made.
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public string BigText { get; internal set; }
        public int SmallIcon { get; internal set; }
        public Android.Graphics.Bitmap LargeIcon { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public int Priority { get; internal set; }
        public int Defaults { get; internal set; }
        public string Category { get; internal set; }
        public int Visibility { get; internal set; }
        public int Color { get; internal set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) =>
            (Id, Name, Importance) = (id, name, importance);

        public string Id { get; }
        public string Name { get; set; }
        public string Description { get; set; }
        public NotificationImportance Importance { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool Vibration { get; private set; }
        public bool Lights { get; private set; }
        public Android.Net.Uri Sound { get; private set; }

        public void EnableVibration(bool vibration) => Vibration = vibration;
        public void EnableLights(bool lights) => Lights = lights;
        /// <summary>
        /// The audio attributes are ignored in this stub, while Android keeps them with the
        /// channel's sound.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
    }

    // Host hook: one notification on the status bar, as NotificationManager keeps it.
    public class PostedNotification
    {
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public Notification Notification { get; internal set; }
        public DateTimeOffset PostTime { get; internal set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly object _lock = new object();
        internal readonly List<NotificationChannel> _channels = new List<NotificationChannel>();
        internal readonly List<PostedNotification> _posted = new List<PostedNotification>();

        // Creating an existing channel again only updates its name and description (as Android).
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_lock)
            {
                var existing = _channels.FirstOrDefault(c => c.Id == channel.Id);
                if (existing == null)
                    _channels.Add(channel);
                else
                    (existing.Name, existing.Description) = (channel.Name, channel.Description);
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_lock)
                return _channels.FirstOrDefault(c => c.Id == channelId);
        }

        // Replaces the one with the same tag and id. Android drops a notification whose channel
        // doesn't exist or is blocked; so does this.
        public void Notify(string tag, int id, Notification notification)
        {
            lock (_lock)
            {
                var channel = _channels.FirstOrDefault(c => c.Id == notification.ChannelId);
                if (channel == null || channel.Importance == NotificationImportance.None)
                {
                    Console.Error.WriteLine($"[device] notification {tag}/{id} dropped: channel '{notification.ChannelId}' missing or blocked");
                    return;
                }
                _posted.RemoveAll(p => p.Tag == tag && p.Id == id);
                _posted.Add(new PostedNotification { Tag = tag, Id = id, Notification = notification, PostTime = DateTimeOffset.Now });
            }
        }

        public void Cancel(int id) => Cancel(null, id);

        public void Cancel(string tag, int id)
        {
            lock (_lock)
                _posted.RemoveAll(p => p.Tag == tag && p.Id == id);
        }

        public void CancelAll()
        {
            lock (_lock)
                _posted.Clear();
        }

        // Host hook: the notifications on the status bar, oldest first.
        public IReadOnlyList<PostedNotification> ActiveNotifications { get { lock (_lock) return _posted.ToList(); } }

        // Host hook: the user taps a notification: an auto-cancel one goes away and its content
        // intent is sent (on the calling thread).
        public void Open(PostedNotification posted)
        {
            if (posted.Notification.AutoCancel)
                Cancel(posted.Tag, posted.Id);
            posted.Notification.ContentIntent?.Send();
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
    }

    // One live PendingIntent per (kind, request code, intent filter), as on Android, so a later
    // lookup with an equal intent returns the same object.
    public sealed class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> s_live = new List<PendingIntent>();

        PendingIntent(bool isActivity, int requestCode, Intent intent) =>
            (IsActivity, RequestCode, Intent) = (isActivity, requestCode, intent);

        public bool IsActivity { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }
        public bool IsCancelled { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            Get(true, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            Get(false, requestCode, intent, flags);

        /// <summary>
        /// No mutability flag is required in this stub. Android throws for apps targeting recent
        /// API levels when neither FLAG_IMMUTABLE nor FLAG_MUTABLE is given.
        /// </summary>
        static PendingIntent Get(bool isActivity, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (s_live)
            {
                var existing = s_live.FirstOrDefault(p => p.IsActivity == isActivity && p.RequestCode == requestCode && p.Intent.FilterEquals(intent));
                if ((flags & PendingIntentFlags.NoCreate) != 0)
                    return existing;
                if (existing != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
                {
                    existing.Cancel();
                    existing = null;
                }
                if (existing == null)
                {
                    existing = new PendingIntent(isActivity, requestCode, new Intent(intent));
                    s_live.Add(existing);
                }
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                {
                    existing.Intent.ReplaceExtras(intent.Extras);
                }
                return existing;
            }
        }

        public void Cancel()
        {
            lock (s_live)
            {
                IsCancelled = true;
                s_live.Remove(this);
            }
        }

        // Starts the activity or delivers the broadcast, on the calling thread.
        public void Send()
        {
            if (IsCancelled)
                throw new CanceledException();
            if (IsActivity)
                Application.Context.StartActivity(new Intent(Intent));
            else
                Application.Context.SendBroadcast(new Intent(Intent));
        }

        public override string ToString() => $"PendingIntent {{ {(IsActivity ? "activity" : "broadcast")} req={RequestCode} {Intent} }}";

        public class CanceledException : Java.Lang.Exception { }
    }

    public enum AlarmType { RtcWakeup = 0 }

    // Host hook: one alarm as AlarmManager keeps it.
    public class ScheduledAlarm
    {
        public AlarmType Type { get; internal set; }
        public long TriggerAtMillis { get; internal set; }
        public bool Exact { get; internal set; }
        public PendingIntent Operation { get; internal set; }
        public DateTimeOffset TriggerTime => DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis).ToLocalTime();
    }

    public class AlarmManager : Java.Lang.Object
    {
        readonly List<ScheduledAlarm> _alarms = new List<ScheduledAlarm>();

        /// <summary>
        /// Unlike Android, nothing fires when the trigger time comes. An alarm goes off only when
        /// the host calls FireNext, and the while-idle part has no effect.
        /// </summary>
        public void SetAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Schedule(type, triggerAtMillis, operation, false);
        /// <summary>
        /// No exact-alarm permission is checked here. Android on recent API levels throws a
        /// SecurityException when SCHEDULE_EXACT_ALARM is not held.
        /// </summary>
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Schedule(type, triggerAtMillis, operation, true);

        // A new alarm for the same PendingIntent replaces the old one.
        void Schedule(AlarmType type, long triggerAtMillis, PendingIntent operation, bool exact)
        {
            lock (_alarms)
            {
                _alarms.RemoveAll(a => a.Operation == operation);
                _alarms.Add(new ScheduledAlarm { Type = type, TriggerAtMillis = triggerAtMillis, Operation = operation, Exact = exact });
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
                _alarms.RemoveAll(a => a.Operation == operation);
        }

        // Host hook: the scheduled alarms, earliest first.
        public IReadOnlyList<ScheduledAlarm> Alarms { get { lock (_alarms) return _alarms.OrderBy(a => a.TriggerAtMillis).ToList(); } }

        // Host hook: the earliest alarm goes off now (its PendingIntent is sent on the calling
        // thread); returns it, or null when none is left. Alarms whose intent was cancelled are
        // dropped, as Android does.
        public ScheduledAlarm FireNext()
        {
            while (true)
            {
                ScheduledAlarm next;
                lock (_alarms)
                {
                    next = _alarms.OrderBy(a => a.TriggerAtMillis).FirstOrDefault();
                    if (next == null)
                        return null;
                    _alarms.Remove(next);
                }
                if (next.Operation.IsCancelled)
                    continue;
                next.Operation.Send();
                return next;
            }
        }
    }

    // Host hook: what Android keeps for the app when its process ends (notification channels,
    // posted notifications, alarms, enqueued work, and the pending intents they hold), written to a
    // file and read back by the app's next process. A reboot keeps the channels and the work only.
    public static class KeptState
    {
        record KeptIntent(bool IsActivity, int RequestCode, string Action, string Data, string Type, int Flags, string Component, Dictionary<string, JsonElement> Extras);
        record KeptNotification(string Tag, int Id, DateTimeOffset PostTime, Dictionary<string, JsonElement> Fields, KeptIntent ContentIntent);
        record KeptAlarm(AlarmType Type, long TriggerAtMillis, bool Exact, KeptIntent Operation);
        record KeptWork(string Name, string Worker, long IntervalMillis, DateTime NextRunUtc, int RunCount, bool Cancelled);
        record Kept(bool Boot, List<(string Id, string Name, string Description, NotificationImportance Importance)> Channels, List<KeptNotification> Posted, List<KeptAlarm> Alarms, List<KeptWork> Work);

        static NotificationManager Notifier => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
        static AlarmManager Alarms => (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
        static AndroidX.Work.WorkManager Work => AndroidX.Work.WorkManager.GetInstance(Application.Context);
        // The notification's own values (texts, icon, flags); the large icon is not kept.
        static readonly System.Reflection.PropertyInfo[] Fields = typeof(Notification).GetProperties().Where(p => p.PropertyType == typeof(string) || p.PropertyType == typeof(int) || p.PropertyType == typeof(bool)).ToArray();

        public static void Save(string path, bool boot)
        {
            var kept = new Kept(boot, Notifier._channels.Select(c => (c.Id, c.Name, c.Description, c.Importance)).ToList(),
                boot ? new List<KeptNotification>() : Notifier.ActiveNotifications.Select(p => new KeptNotification(p.Tag, p.Id, p.PostTime,
                    Fields.ToDictionary(f => f.Name, f => JsonSerializer.SerializeToElement(f.GetValue(p.Notification))), Of(p.Notification.ContentIntent))).ToList(),
                boot ? new List<KeptAlarm>() : Alarms.Alarms.Where(a => !a.Operation.IsCancelled).Select(a => new KeptAlarm(a.Type, a.TriggerAtMillis, a.Exact, Of(a.Operation))).ToList(),
                Work._work.Select(w => new KeptWork(w.UniqueName, w.Request.WorkerType.AssemblyQualifiedName, w.Request.RepeatIntervalMillis, w.NextRunUtc, w.RunCount, w.GetState() == AndroidX.Work.WorkInfo.State.Cancelled)).ToList());
            File.WriteAllText(path, JsonSerializer.Serialize(kept, new JsonSerializerOptions { IncludeFields = true }));
        }

        // Returns whether the device was rebooted.
        public static bool Load(string path)
        {
            var kept = JsonSerializer.Deserialize<Kept>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true });
            foreach (var c in kept.Channels)
                Notifier.CreateNotificationChannel(new NotificationChannel(c.Id, c.Name, c.Importance) { Description = c.Description });
            foreach (var k in kept.Posted)
            {
                var n = new Notification { ContentIntent = From(k.ContentIntent) };
                foreach (var f in Fields)
                    f.SetValue(n, k.Fields[f.Name].Deserialize(f.PropertyType));
                Notifier._posted.Add(new PostedNotification { Tag = k.Tag, Id = k.Id, PostTime = k.PostTime, Notification = n });
            }
            foreach (var a in kept.Alarms)
                if (a.Exact)
                    Alarms.SetExactAndAllowWhileIdle(a.Type, a.TriggerAtMillis, From(a.Operation));
                else
                    Alarms.SetAndAllowWhileIdle(a.Type, a.TriggerAtMillis, From(a.Operation));
            foreach (var w in kept.Work)
            {
                var request = new AndroidX.Work.PeriodicWorkRequest.Builder(System.Type.GetType(w.Worker), w.IntervalMillis / 60000, Java.Util.Concurrent.TimeUnit.Minutes).Build();
                var info = new AndroidX.Work.WorkInfo(w.Name, request) { NextRunUtc = w.NextRunUtc, RunCount = w.RunCount };
                if (w.Cancelled)
                    info.SetState(AndroidX.Work.WorkInfo.State.Cancelled);
                Work._work.Add(info);
            }
            return kept.Boot;
        }

        static KeptIntent Of(PendingIntent p) => p == null ? null : new KeptIntent(p.IsActivity, p.RequestCode, p.Intent.Action, p.Intent.Data?.ToString(), p.Intent.Type,
            (int)p.Intent.Flags, p.Intent.ComponentType?.AssemblyQualifiedName, p.Intent.Extras?._values.ToDictionary(e => e.Key, e => JsonSerializer.SerializeToElement(e.Value)));

        static PendingIntent From(KeptIntent k)
        {
            if (k == null)
                return null;
            var intent = new Intent(k.Action, k.Data == null ? null : Android.Net.Uri.Parse(k.Data)) { Type = k.Type, Flags = (ActivityFlags)k.Flags, ComponentType = k.Component == null ? null : System.Type.GetType(k.Component) };
            var extras = new Bundle();
            foreach (var (key, v) in k.Extras ?? new Dictionary<string, JsonElement>())
                extras.Put(key, v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Number ? v.GetInt32() : v.ValueKind == JsonValueKind.Array ? v.Deserialize<string[]>() : (object)v.GetBoolean());
            intent.ReplaceExtras(k.Extras == null ? null : extras);
            return k.IsActivity ? PendingIntent.GetActivity(Application.Context, k.RequestCode, intent, PendingIntentFlags.UpdateCurrent)
                : PendingIntent.GetBroadcast(Application.Context, k.RequestCode, intent, PendingIntentFlags.UpdateCurrent);
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
        Context AppContext { get; }
        void Init(Android.App.Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Android.App.Activity Activity { get; set; }
            public Context AppContext => Android.App.Application.Context;
            /// <summary>
            /// The bundle is ignored and the given activity is only stored. The plugin itself
            /// registers activity lifecycle callbacks, so its Activity follows whichever activity
            /// is current, but here it changes only through Init or the setter.
            /// </summary>
            public void Init(Android.App.Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}
