// Stand-in for Android.OS and Android.Util: bundles, the build version, and the main-thread loop
// (Looper/Handler) that the phone host drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other)
        {
            if (other != null)
                PutAll(other);
        }

        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public ICollection<string> KeySet() => _values.Keys.ToList();
        public int Size() => _values.Count;
        public bool IsEmpty => _values.Count == 0;
        public object Get(string key) => _values.TryGetValue(key, out var v) ? v : null;
        public void Remove(string key) => _values.Remove(key);

        public void PutAll(Bundle other)
        {
            foreach (var kv in other._values)
                _values[kv.Key] = kv.Value;
        }

        public void PutString(string key, string value) => _values[key] = value;
        public void PutInt(string key, int value) => _values[key] = value;
        public void PutLong(string key, long value) => _values[key] = value;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public void PutStringArray(string key, string[] value) => _values[key] = value;
        internal void Put(string key, object value) => _values[key] = value;

        public string GetString(string key) => Get(key) as string;
        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;
        public long GetLong(string key) => Get(key) is long l ? l : 0;
        public bool GetBoolean(string key) => GetBoolean(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool b ? b : defaultValue;
        public string[] GetStringArray(string key) => Get(key) as string[];

        public override string ToString()
        {
            var parts = _values.Select(kv => kv.Key + "=" +
                (kv.Value is string[] a ? "[" + string.Join(", ", a) + "]" : kv.Value));
            return "Bundle[{" + string.Join(", ", parts) + "}]";
        }
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static string Manufacturer => "Fendenia";
        public static string Model => "Phone host";

        public static class VERSION
        {
            // The device played by the phone host runs Android 13.
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    // The main thread's message queue: (due time, action) pairs run in due order by the thread the
    // loop is bound to. The phone host drives it with RunPending / RunUntilIdle / WaitForWork.
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Looper s_main = new Looper();

        readonly object _lock = new object();
        readonly List<(DateTime Due, long Seq, Action Action)> _queue = new List<(DateTime, long, Action)>();
        long _seq;

        Looper() { }

        public static Looper MainLooper => s_main;

        public static Looper MyLooper() => s_main.IsCurrentThread ? s_main : null;

        // Host hook: makes the calling thread the main thread (once) and installs a
        // SynchronizationContext there, so `await` on the main thread resumes on the loop.
        public static void PrepareMainLooper() => s_main.BindToCurrentThreadIfUnset();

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
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            lock (_lock)
            {
                _queue.Add((DateTime.UtcNow.AddMilliseconds(Math.Max(0, delayMillis)), _seq++, action));
                Monitor.PulseAll(_lock);
            }
        }

        // Host hook: due time (UTC) of the earliest queued action, or null when the queue is empty.
        public DateTime? NextDueTime
        {
            get
            {
                lock (_lock)
                    return _queue.Count == 0 ? (DateTime?)null : _queue.Min(m => m.Due);
            }
        }

        public int QueuedCount
        {
            get { lock (_lock) return _queue.Count; }
        }

        // Host hook: runs every action due now, including ones they post that are due at once;
        // returns how many ran. An action's exception propagates (after it left the queue).
        public int RunPending()
        {
            BindToCurrentThreadIfUnset();
            if (!IsCurrentThread)
                throw new InvalidOperationException("The main loop runs only on the main thread.");
            int count = 0;
            while (true)
            {
                Action next;
                lock (_lock)
                {
                    var now = DateTime.UtcNow;
                    int best = -1;
                    for (int i = 0; i < _queue.Count; i++)
                    {
                        if (_queue[i].Due > now)
                            continue;
                        if (best < 0 || _queue[i].Due < _queue[best].Due ||
                            (_queue[i].Due == _queue[best].Due && _queue[i].Seq < _queue[best].Seq))
                            best = i;
                    }
                    if (best < 0)
                        return count;
                    next = _queue[best].Action;
                    _queue.RemoveAt(best);
                }
                count++;
                next();
            }
        }

        // Host hook: blocks until an action is due or a new one is posted, at most `timeout`;
        // true when something is due now.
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
                    var wake = deadline;
                    if (_queue.Count > 0)
                    {
                        var next = _queue.Min(m => m.Due);
                        if (next < wake)
                            wake = next;
                    }
                    long before = _seq;
                    Monitor.Wait(_lock, wake - now);
                    if (_seq != before && _queue.Any(m => m.Due <= DateTime.UtcNow))
                        return true;
                }
            }
        }

        // Host hook: runs all actions that become due before `timeout` has passed, returning early
        // once nothing is queued before then; returns how many ran.
        public int RunUntilIdle(TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            int count = 0;
            while (true)
            {
                count += RunPending();
                var next = NextDueTime;
                if (next == null || next > deadline || DateTime.UtcNow >= deadline)
                    return count;
                WaitForWork(deadline - DateTime.UtcNow);
            }
        }
    }

    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper)
        {
            _looper = looper;
        }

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

        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            Looper.Post(action, 0);
            return true;
        }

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
        public float ScaledDensity { get; set; } = 2.625f;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                default: return value;
            }
        }
    }
}
