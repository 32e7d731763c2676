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

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }

    public class InterruptedException : Exception
    {
        public InterruptedException() { }
        public InterruptedException(string message) : base(message) { }
    }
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
        public static readonly TimeUnit Milliseconds = new TimeUnit(1);
        public static readonly TimeUnit Seconds = new TimeUnit(1000);
        public static readonly TimeUnit Minutes = new TimeUnit(60 * 1000);
        public static readonly TimeUnit Hours = new TimeUnit(60 * 60 * 1000);

        readonly long _millis;

        TimeUnit(long millis)
        {
            _millis = millis;
        }

        public long ToMillis(long duration) => duration * _millis;
    }
}

namespace Java.Net
{
    public static class URLEncoder
    {
        public static string Encode(string s, string enc) => System.Net.WebUtility.UrlEncode(s);
    }
}

namespace Java.Interop
{
    // Marks a method callable from Java (JavaScript bridges use it with JavascriptInterface).
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method |
        AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name) { }
        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null)
                return null;
            return instance as TResult ?? throw new InvalidCastException(
                $"{instance.GetType().FullName} is not a {typeof(TResult).FullName}");
        }
    }

    public class JavaList<T> : Java.Lang.Object, IList<T>
    {
        readonly List<T> _items = new List<T>();

        public JavaList() { }
        public JavaList(IEnumerable<T> items) { _items.AddRange(items); }

        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => _items.Add(item);
        public void Clear() => _items.Clear();
        public bool Contains(T item) => _items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
        public int IndexOf(T item) => _items.IndexOf(item);
        public void Insert(int index, T item) => _items.Insert(index, item);
        public bool Remove(T item) => _items.Remove(item);
        public void RemoveAt(int index) => _items.RemoveAt(index);
    }

    // The generated Resource class calls this from its static constructor; ids here are fixed.
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
