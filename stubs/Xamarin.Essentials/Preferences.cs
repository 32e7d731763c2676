// Stand-in for Xamarin.Essentials Preferences: key/value store, one JSON file per sharedName
// in FileSystem.AppDataDirectory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unlike the library's Preferences, there are no double or float overloads, no ContainsKey or
    /// Remove, and no overloads without sharedName.
    /// </summary>
    public static class Preferences
    {
        private static readonly object Sync = new object();
        // sharedName -> (key -> value as invariant text); each store is read from its file once.
        private static readonly Dictionary<string, Dictionary<string, string>> Stores =
            new Dictionary<string, Dictionary<string, string>>();

        public static string Get(string key, string defaultValue, string sharedName) =>
            Read(key, sharedName) ?? defaultValue;

        public static bool Get(string key, bool defaultValue, string sharedName)
        {
            string s = Read(key, sharedName);
            return s == null ? defaultValue : bool.Parse(s);
        }

        public static int Get(string key, int defaultValue, string sharedName)
        {
            string s = Read(key, sharedName);
            return s == null ? defaultValue : int.Parse(s, CultureInfo.InvariantCulture);
        }

        public static long Get(string key, long defaultValue, string sharedName)
        {
            string s = Read(key, sharedName);
            return s == null ? defaultValue : long.Parse(s, CultureInfo.InvariantCulture);
        }

        // DateTime is kept as DateTime.ToBinary, as the real package does, so Kind round-trips.
        public static DateTime Get(string key, DateTime defaultValue, string sharedName)
        {
            string s = Read(key, sharedName);
            return s == null ? defaultValue : DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture));
        }

        // A null string removes the key, like the real package.
        public static void Set(string key, string value, string sharedName) => Write(key, value, sharedName);

        public static void Set(string key, bool value, string sharedName) =>
            Write(key, value.ToString(CultureInfo.InvariantCulture), sharedName);

        public static void Set(string key, int value, string sharedName) =>
            Write(key, value.ToString(CultureInfo.InvariantCulture), sharedName);

        public static void Set(string key, long value, string sharedName) =>
            Write(key, value.ToString(CultureInfo.InvariantCulture), sharedName);

        public static void Set(string key, DateTime value, string sharedName) =>
            Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture), sharedName);

        public static void Clear(string sharedName)
        {
            lock (Sync)
            {
                Store(sharedName).Clear();
                Save(sharedName);
            }
        }

        private static string Read(string key, string sharedName)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (Sync)
            {
                Store(sharedName).TryGetValue(key, out string value);
                return value;
            }
        }

        private static void Write(string key, string value, string sharedName)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (Sync)
            {
                var store = Store(sharedName);
                if (value == null) store.Remove(key);
                else store[key] = value;
                Save(sharedName);
            }
        }

        private static string FilePath(string sharedName) =>
            Path.Combine(FileSystem.AppDataDirectory, "prefs_" + (sharedName ?? "default") + ".json");

        // Called under Sync.
        private static Dictionary<string, string> Store(string sharedName)
        {
            string name = sharedName ?? "";
            if (!Stores.TryGetValue(name, out var store))
            {
                string path = FilePath(sharedName);
                store = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path),
                        new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                    : null;
                store = store ?? new Dictionary<string, string>();
                Stores[name] = store;
            }
            return store;
        }

        // Called under Sync; writes a temporary file first so a crash never leaves half a file.
        private static void Save(string sharedName)
        {
            string path = FilePath(sharedName);
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(Stores[sharedName ?? ""], Formatting.Indented));
            if (File.Exists(path)) File.Replace(tmp, path, null);
            else File.Move(tmp, path);
        }
    }
}
