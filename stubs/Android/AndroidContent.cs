// Stand-in for Android.Content (+ .PM, .Res), Android.Net, Android.Provider, Android.Media,
// Android.Locations, Android.Manifest and Android.Icu.Text: contexts, intents and their
// delivery, resources, URIs, settings. Started activities are handed to the phone host;
// broadcasts reach the receivers whose [IntentFilter] or explicit class they name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";
        public const string LocationService = "location";
        public const string InputMethodService = "input_method";

        static readonly object s_lock = new object();
        static readonly Dictionary<string, Java.Lang.Object> s_services = new Dictionary<string, Java.Lang.Object>();
        static readonly Resources s_resources = new Resources();
        static readonly ContentResolver s_resolver = new ContentResolver();

        public virtual Context ApplicationContext => Android.App.Application.Context;
        /// <summary>
        /// Without an AndroidManifest.xml next to the program this is null, unlike Android, where
        /// every app has a package name.
        /// </summary>
        public virtual string PackageName => (string)PackageManager.Manifest()?.Attribute("package");
        public virtual Resources Resources => s_resources;
        public virtual ContentResolver ContentResolver => s_resolver;
        public PackageManager PackageManager { get; } = new PackageManager();

        // One instance of each system service per process.
        public Java.Lang.Object GetSystemService(string name)
        {
            lock (s_lock)
            {
                if (s_services.TryGetValue(name, out var service))
                    return service;
                switch (name)
                {
                    case NotificationService: service = new NotificationManager(); break;
                    case AlarmService: service = new AlarmManager(); break;
                    case LocationService: service = new Android.Locations.LocationManager(); break;
                    case InputMethodService: service = new Android.Views.InputMethods.InputMethodManager(); break;
                    // Any other service name gives null in this stub, including services Android
                    // provides, such as the vibrator or connectivity services.
                    default: return null;
                }
                s_services[name] = service;
                return service;
            }
        }

        /// <summary>
        /// Every permission reads as granted in this stub, while Android answers from what the user
        /// has allowed.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;

        // Handed to the phone host, which routes it (ActivityStarted) as Android would.
        public virtual void StartActivity(Intent intent)
        {
            ActivityStarted?.Invoke(this, new Intent(intent));
        }

        // Delivered at once, on the calling thread, to each receiver the intent names.
        public virtual void SendBroadcast(Intent intent)
        {
            // Unlike Android, which delivers broadcasts later on the main thread, each receiver is
            // made and run before this returns. The receiver's Enabled attribute is not checked.
            foreach (var type in ResolveComponents(typeof(BroadcastReceiver), intent))
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                receiver.OnReceive(Android.App.Application.Context, new Intent(intent));
            }
        }

        // Host hook: raised by StartActivity (sender context, copy of the intent).
        public static event Action<Context, Intent> ActivityStarted;

        // Host hook: the Activity class an intent reaches (explicit class, else a matching
        // [IntentFilter]), or null.
        public static Type ResolveActivity(Intent intent) =>
            ResolveComponents(typeof(Activity), intent).FirstOrDefault();

        internal static IEnumerable<Type> ResolveComponents(Type baseType, Intent intent)
        {
            if (intent.ComponentType != null)
                return new[] { intent.ComponentType };
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
                .SelectMany(LoadableTypes)
                .Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract)
                .Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Matches(intent)))
                .ToList();
        }

        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000, NewTask = 0x10000000, SingleTop = 0x20000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Bundle _extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, System.Type type) { ComponentType = type; }

        public Intent(Intent o)
        {
            (Action, Data, Type, ComponentType, Flags) = (o.Action, o.Data, o.Type, o.ComponentType, o.Flags);
            _extras = o._extras == null ? null : new Bundle(o._extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }

        // The component class of an explicit intent (Android's ComponentName).
        public System.Type ComponentType { get; set; }

        // A copy, or null when the intent has no extras (as on Android).
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        Intent Put(string name, object value) { (_extras ??= new Bundle()).Put(name, value); return this; }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent ReplaceExtras(Bundle extras) { _extras = extras == null ? null : new Bundle(extras); return this; }
        public string GetStringExtra(string name) => _extras?.GetString(name);

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).Put(ExtraIntent, new Intent(target)).Put(ExtraTitle, title);

        // Same action, data, type and class (extras and flags don't count).
        public bool FilterEquals(Intent other) => other != null && Action == other.Action &&
            Equals(Data, other.Data) && Type == other.Type && ComponentType == other.ComponentType;

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            if (ComponentType != null) parts.Add("cmp=" + ComponentType.FullName);
            if (_extras != null) parts.Add("extras=" + _extras);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class ContentResolver : Java.Lang.Object
    {
        // file: URIs only (the phone host hands files over as file: URIs).
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri?.Scheme == "file" && File.Exists(uri.Path))
                return File.OpenRead(uri.Path);
            throw new FileNotFoundException("No content for " + uri);
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum LaunchMode { SingleInstance = 3 }

    public enum ScreenOrientation { Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { None = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
    }

    // The one installed package is the app whose AndroidManifest.xml sits in the program's folder.
    public class PackageManager : Java.Lang.Object
    {
        const string AndroidNs = "{http://schemas.android.com/apk/res/android}";

        // The app's manifest (root element), or null.
        internal static System.Xml.Linq.XElement Manifest()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            return File.Exists(file) ? System.Xml.Linq.XDocument.Load(file).Root : null;
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Manifest();
            if (manifest == null || (string)manifest.Attribute("package") != packageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)manifest.Attribute(AndroidNs + "versionName"),
                LongVersionCode = long.Parse((string)manifest.Attribute(AndroidNs + "versionCode") ?? "0"),
            };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode { TypeNormal = 0x01, NightNo = 0x10, NightYes = 0x20 }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// Day mode is a fixed starting value that changes only when set. Unlike Android, nothing
        /// here follows the system's dark theme setting.
        /// </summary>
        public UiMode UiMode { get; set; } = UiMode.TypeNormal | UiMode.NightNo;
    }

    public class Resources : Java.Lang.Object
    {
        readonly object _lock = new object();
        readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        /// <summary>
        /// Framework ids are handed out counting up from this value in order of first request. They
        /// differ from the fixed ids Android's framework uses, and the same name can get a
        /// different id in another process.
        /// </summary>
        int _nextFrameworkId = 0x01020000;

        // Host hook: folder holding the app's resource folders (drawable*, mipmap*, ...).
        public static string ResourceDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        // "[package:]type/entry": the app's ids are those of its generated Resource class, the
        // framework's ("android:...") get numbers of their own.
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            string package = defPackage, type = defType, entry = name;
            int colon = entry.IndexOf(':'), slash;
            if (colon >= 0) (package, entry) = (entry.Substring(0, colon), entry.Substring(colon + 1));
            if ((slash = entry.IndexOf('/')) >= 0) (type, entry) = (entry.Substring(0, slash), entry.Substring(slash + 1));
            lock (_lock)
            {
                if (package != "android")
                {
                    LoadAppTable();
                    return _ids.TryGetValue(type + "/" + entry, out int appId) ? appId : 0;
                }
                string key = "android:" + type + "/" + entry;
                if (!_ids.TryGetValue(key, out int id))
                {
                    _ids[key] = id = _nextFrameworkId++;
                    _names[id] = key;
                }
                return id;
            }
        }

        public string GetResourceTypeName(int id) => Name(id).Split(':').Last().Split('/')[0];
        public string GetResourceEntryName(int id) => Name(id).Split('/').Last();

        string Name(int id)
        {
            lock (_lock)
            {
                if (!_names.ContainsKey(id))
                    LoadAppTable();
                return _names.TryGetValue(id, out var name) ? name : throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
        }

        // Reads the static int fields of every loaded Resource.<Type> class (Resource.Drawable ...).
        void LoadAppTable()
        {
            var classes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
                .SelectMany(Context.LoadableTypes)
                .Where(t => t.IsNested && t.DeclaringType.Name == "Resource");
            foreach (var cls in classes)
            {
                foreach (var field in cls.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int id = (int)field.GetValue(null);
                    _ids[_names[id] = cls.Name.ToLowerInvariant() + "/" + field.Name] = id;
                }
            }
        }

        // The file of a drawable/mipmap resource: ResourceDirectory/<type>*/<entry>.*, or null.
        internal string FindFile(int id)
        {
            string type = GetResourceTypeName(id), entry = GetResourceEntryName(id);
            return !Directory.Exists(ResourceDirectory) ? null : Directory.GetDirectories(ResourceDirectory, type + "*")
                .SelectMany(d => Directory.GetFiles(d, entry + ".*")).FirstOrDefault();
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Net
{
    // An RFC 3986 URI reference, parsed as Android does: opaque URIs (mailto:, tel:) have no
    // host, path or query.
    public class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
            int end = text.IndexOfAny(new[] { '/', '?', '#' }), colon = text.IndexOf(':'), hash, question;
            string rest = text;
            if (colon > 0 && (end < 0 || colon < end))
                (Scheme, rest) = (text.Substring(0, colon), text.Substring(colon + 1));
            if ((hash = rest.IndexOf('#')) >= 0)
                rest = rest.Substring(0, hash);
            if (Scheme != null && !rest.StartsWith("/"))
                return;
            if ((question = rest.IndexOf('?')) >= 0)
                (EncodedQuery, rest) = (rest.Substring(question + 1), rest.Substring(0, question));
            if (rest.StartsWith("//"))
            {
                int slash = rest.IndexOf('/', 2);
                string host = slash < 0 ? rest.Substring(2) : rest.Substring(2, slash - 2);
                rest = slash < 0 ? "" : rest.Substring(slash);
                host = host.Substring(host.LastIndexOf('@') + 1);
                Host = Decode(host.Contains(':') ? host.Substring(0, host.LastIndexOf(':')) : host);
            }
            Path = Decode(rest);
        }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public string Scheme { get; }
        public string Host { get; }
        public string Path { get; }
        public string EncodedQuery { get; }
        public string Query => EncodedQuery == null ? null : Decode(EncodedQuery);
        public string LastPathSegment => Path?.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

        static string Decode(string s) => System.Uri.UnescapeDataString(s);

        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is Uri other && other._text == _text;
        public override int GetHashCode() => _text.GetHashCode();
    }

    public class MailTo : Java.Lang.Object
    {
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // mailto:to?header=value&... (a "to" header adds to the address list).
        public static MailTo Parse(string url)
        {
            if (url == null || !url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                throw new FormatException("Not a mailto scheme");
            var result = new MailTo();
            var parts = url.Substring("mailto:".Length).Split(new[] { '?' }, 2);
            result._headers["to"] = System.Uri.UnescapeDataString(parts[0]);
            foreach (var pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                var kv = pair.Split(new[] { '=' }, 2);
                if (kv.Length < 2 || kv[0].Length == 0)
                    continue;
                string name = System.Uri.UnescapeDataString(kv[0]), value = System.Uri.UnescapeDataString(kv[1]);
                result._headers[name] = name.ToLowerInvariant() == "to" && result._headers["to"].Length > 0 ? result._headers["to"] + ", " + value : value;
            }
            return result;
        }

        string Header(string name) => _headers.TryGetValue(name, out var v) ? v : null;

        public string To => Header("to");
        public string Cc => Header("cc");
        public string Subject => Header("subject");
        public string Body => Header("body");
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            // The device id is derived from this machine and user, so it stays across restarts.
            static readonly Dictionary<string, string> s_values = new Dictionary<string, string>
            {
                [AndroidId] = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
                    Environment.MachineName + "/" + Environment.UserName))).Substring(0, 16).ToLowerInvariant(),
            };

            /// <summary>
            /// Only android_id is known here, and any other name gives null. The id is the same for
            /// every app run by this machine and user, unlike Android, where it differs by the
            /// app's signing key.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                lock (s_values)
                    return s_values.TryGetValue(name, out var v) ? v : null;
            }
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }

    public class AudioAttributes : Java.Lang.Object { }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        // Host hook: whether the device's location setting is on.
        public bool IsLocationEnabled { get; set; } = true;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ScheduleExactAlarm = "android.permission.SCHEDULE_EXACT_ALARM";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        }
    }
}

namespace Android.Icu.Text
{
    // Named by a `using static` in the head; nothing of it is called.
    public class CaseMap : Java.Lang.Object { }
}
