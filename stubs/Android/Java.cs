// Stand-in for the Java binding layer of Mono.Android (Java.Lang, Java.Util.Concurrent, Java.Net,
// Java.Interop, Android.Runtime): plain .NET types, no JNI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        static long s_nextHandle;

        // A unique non-zero number per object; there is no Java peer behind it.
        public IntPtr Handle { get; } = new IntPtr(Interlocked.Increment(ref s_nextHandle));

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing here; in Mono.Android, disposing a Java.Lang.Object releases the JNI
        /// reference to its Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message, System.Exception inner = null) : base(message, inner) { }

        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.ToString(), e);
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message, System.Exception inner = null) : base(message, inner) { }
    }

    public class InterruptedException : Exception { }
}

namespace Java.Util.Concurrent
{
    public interface IFuture : Android.Runtime.IJavaObject
    {
        Java.Lang.Object Get();
        bool IsDone { get; }
    }

    public class ExecutionException : Java.Lang.Exception
    {
        public ExecutionException(string message, System.Exception inner) : base(message, inner) { }
    }

    public sealed class TimeUnit : Java.Lang.Object
    {
        public static readonly TimeUnit Minutes = new TimeUnit(60 * 1000);

        readonly long _millis;
        TimeUnit(long millis) { _millis = millis; }
        public long ToMillis(long duration) => duration * _millis;
    }
}

namespace Java.Net
{
    public static class URLEncoder
    {
        /// <summary>
        /// The enc argument is ignored and the text is always encoded as UTF-8, whereas Java's
        /// URLEncoder.encode uses the named charset and throws for an unsupported one.
        /// </summary>
        public static string Encode(string s, string enc) => System.Net.WebUtility.UrlEncode(s);
    }
}

namespace Java.Interop
{
    // Names a method callable from Java (JavaScript bridges use it with JavascriptInterface).
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name = null) { Name = name; }
        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject =>
            instance == null ? null : instance as TResult ?? throw new InvalidCastException(
                $"{instance.GetType().FullName} is not a {typeof(TResult).FullName}");
    }

    public class JavaList<T> : Java.Lang.Object, IEnumerable<T>
    {
        readonly List<T> _items;
        public JavaList(IEnumerable<T> items) { _items = new List<T>(items); }
        public int Count => _items.Count;
        public T this[int index] => _items[index];
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    // The generated Resource class calls this from its static constructor; ids here are fixed.
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
