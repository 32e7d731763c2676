// Stand-in for Android.OS and Android.Util: bundles, the build version, the display, and the
// main-thread loop (Looper/Handler) that the phone host drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) PutAll(other); }

        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public object Get(string key) => _values.TryGetValue(key, out var v) ? v : null;
        public void PutAll(Bundle other) { foreach (var kv in other._values) _values[kv.Key] = kv.Value; }
        internal void Put(string key, object value) => _values[key] = value;

        public void PutString(string key, string value) => _values[key] = value;
        public void PutInt(string key, int value) => _values[key] = value;
        public string GetString(string key) => Get(key) as string;
        public int GetInt(string key, int defaultValue = 0) => Get(key) is int i ? i : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool b ? b : defaultValue;

        public override string ToString() => "Bundle[{" + string.Join(", ", _values.Select(kv => kv.Key + "=" +
            (kv.Value is string[] a ? "[" + string.Join(", ", a) + "]" : kv.Value))) + "}]";
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        N = 24,
        O = 26,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        // The device the phone host plays runs Android 13.
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public interface IBinder : Android.Runtime.IJavaObject { }

    public class Binder : Java.Lang.Object, IBinder { }

    // The main thread's message queue: (due time, action) pairs run in due order by the thread the
    // loop is bound to. The phone host drives it with RunPending / RunUntilIdle / RunFor.
    public sealed class Looper : Java.Lang.Object
    {
        readonly object _lock = new object();
        readonly List<(DateTime Due, long Seq, Action Action)> _queue = new List<(DateTime, long, Action)>();
        long _seq;

        Looper() { }

        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;

        // Host hook: makes the calling thread the main thread (once) and installs a
        // SynchronizationContext there, so `await` on the main thread resumes on the loop.
        public static void PrepareMainLooper() => MainLooper.BindToCurrentThreadIfUnset();

        public Thread Thread { get; private set; }
        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        internal void BindToCurrentThreadIfUnset()
        {
            lock (_lock)
            {
                if (Thread != null)
                    return;
                Thread = Thread.CurrentThread;
            }
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
        }

        internal void Post(Action action, long delayMillis)
        {
            lock (_lock)
            {
                _queue.Add((DateTime.UtcNow.AddMilliseconds(Math.Max(0, delayMillis)), _seq++, action ?? throw new ArgumentNullException(nameof(action))));
                Monitor.PulseAll(_lock);
            }
        }

        // Host hook: runs every action due now, including ones they post that are due at once;
        // returns how many ran. An action's exception propagates (after it left the queue).
        public int RunPending()
        {
            BindToCurrentThreadIfUnset();
            if (!IsCurrentThread)
                throw new InvalidOperationException("The main loop runs only on the main thread.");
            for (int count = 0; ; count++)
            {
                Action next;
                lock (_lock)
                {
                    var now = DateTime.UtcNow;
                    var due = _queue.Where(m => m.Due <= now).OrderBy(m => m.Due).ThenBy(m => m.Seq).ToList();
                    if (due.Count == 0)
                        return count;
                    next = due[0].Action;
                    _queue.Remove(due[0]);
                }
                next();
            }
        }

        // Host hook: blocks until an action is due (one posted meanwhile included), at most
        // `timeout`; true when something is due now.
        public bool WaitForWork(TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (_lock)
            {
                while (true)
                {
                    var now = DateTime.UtcNow;
                    if (_queue.Any(m => m.Due <= now))
                        return true;
                    if (now >= deadline)
                        return false;
                    var wake = _queue.Count > 0 && _queue.Min(m => m.Due) < deadline ? _queue.Min(m => m.Due) : deadline;
                    Monitor.Wait(_lock, wake - now);
                }
            }
        }

        // Host hook: runs actions as they fall due until none has for `quiet` (default 100 ms),
        // or `timeout` has passed; returns how many ran.
        public int RunUntilIdle(TimeSpan timeout, TimeSpan? quiet = null)
        {
            var deadline = DateTime.UtcNow + timeout;
            var idle = quiet ?? TimeSpan.FromMilliseconds(100);
            int count = 0;
            while (true)
            {
                count += RunPending();
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !WaitForWork(left < idle ? left : idle))
                    return count;
            }
        }

        // Host hook: runs the loop for the whole `duration`; returns how many actions ran.
        public int RunFor(TimeSpan duration)
        {
            var deadline = DateTime.UtcNow + duration;
            int count = 0;
            while (true)
            {
                count += RunPending();
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return count;
                WaitForWork(left);
            }
        }
    }

    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper) { _looper = looper; }

        public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state), 0);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_looper.IsCurrentThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                _looper.Post(() => { try { d(state); } finally { done.Set(); } }, 0);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
        public Handler(Looper looper) { Looper = looper; }

        public Looper Looper { get; }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Post(action, delayMillis);
            return true;
        }
    }
}

namespace Android.Util
{
    // The screen of the device the phone host plays: 1080x2340 px at 420 dpi.
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2340;
        public float Density { get; set; } = 2.625f;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }
}
