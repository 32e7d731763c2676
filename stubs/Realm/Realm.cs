// Stand-in for the Realm .NET SDK (namespace Realms): a small in-process object store.
// This file: the store (one per file path, shared by all threads), transactions and the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms
{
    /// <summary>
    /// Objects kept in memory per type, written whole to the file at every commit. Reads take a
    /// short lock; a write transaction holds the write gate until it is committed or disposed.
    /// </summary>
    public sealed class Realm
    {
        private static readonly Dictionary<string, Realm> instances = new Dictionary<string, Realm>();
        private static readonly object NullKey = new object();

        private readonly string path;
        private readonly object sync = new object();
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private int writer;   // managed thread id of the thread in a write transaction, 0 if none
        private readonly Dictionary<Type, List<RealmObject>> objects = new Dictionary<Type, List<RealmObject>>();
        private readonly Dictionary<Type, Dictionary<object, RealmObject>> keys = new Dictionary<Type, Dictionary<object, RealmObject>>();

        private Realm(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                Load();
            }
        }

        /// <summary>The store for this file; the same instance for the same path.</summary>
        public static Realm GetInstance(string databasePath)
        {
            var full = Path.GetFullPath(databasePath);
            // Every thread gets this same instance for a path, unlike Realm, whose instances are
            // confined to the thread that opened them and throw when used from another thread.
            lock (instances)
            {
                if (!instances.TryGetValue(full, out var realm))
                {
                    realm = new Realm(full);
                    instances[full] = realm;
                }
                return realm;
            }
        }

        public RealmResults<T> All<T>() where T : RealmObject
            => new RealmResults<T>(() =>
            {
                lock (sync)
                {
                    return objects.TryGetValue(typeof(T), out var list) ? list.Cast<T>().ToList() : new List<T>();
                }
            });

        public T Find<T>(long? primaryKey) where T : RealmObject => FindByKey<T>(primaryKey);

        public T Find<T>(string primaryKey) where T : RealmObject => FindByKey<T>(primaryKey);

        private T FindByKey<T>(object key) where T : RealmObject
        {
            if (ObjectSchema.Of(typeof(T)).Key == null)
            {
                throw new InvalidOperationException(typeof(T).Name + " does not have a primary key.");
            }
            lock (sync)
            {
                return keys.TryGetValue(typeof(T), out var byKey) && byKey.TryGetValue(KeyOf(key), out var o) ? (T)o : null;
            }
        }

        public Transaction BeginWrite()
        {
            if (writer == Environment.CurrentManagedThreadId)
            {
                throw new InvalidOperationException("The Realm is already in a write transaction on this thread.");
            }
            gate.Wait();
            writer = Environment.CurrentManagedThreadId;
            lock (sync)
            {
                return new Transaction(this, TakeSnapshot());
            }
        }

        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        public T Write<T>(Func<T> function)
        {
            using (var transaction = BeginWrite())
            {
                var result = function();
                transaction.Commit();
                return result;
            }
        }

        /// <summary>
        /// Stores obj and the unmanaged objects it links to. With update, an object whose primary
        /// key is already stored has the new values copied into the stored instance, which is
        /// returned; without update that throws.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            CheckWrite();
            lock (sync)
            {
                return (T)AddGraph(obj, update, new Dictionary<object, RealmObject>(RefEq.Instance));
            }
        }

        /// <summary>Removes every T, clearing links and list entries that pointed at them.</summary>
        public void RemoveAll<T>() where T : RealmObject
        {
            CheckWrite();
            lock (sync)
            {
                if (!objects.TryGetValue(typeof(T), out var list) || list.Count == 0)
                {
                    return;
                }
                var gone = new HashSet<object>(list, RefEq.Instance);
                foreach (var o in list)
                {
                    // Removed objects stay readable with their last values in this stub, unlike
                    // Realm, where reading a property of a deleted object throws.
                    o.store = null;
                }
                list.Clear();
                keys.Remove(typeof(T));
                foreach (var kv in objects)
                {
                    foreach (var p in ObjectSchema.Of(kv.Key).Props.Where(p => p.Target == typeof(T)))
                    {
                        foreach (var o in kv.Value)
                        {
                            var v = p.Info.GetValue(o);
                            if (p.Elem == null && v != null && gone.Contains(v))
                            {
                                p.Info.SetValue(o, null);
                            }
                            else if (p.Elem != null && v is IList items)
                            {
                                for (int i = items.Count - 1; i >= 0; i--)
                                {
                                    if (gone.Contains(items[i]))
                                    {
                                        items.RemoveAt(i);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        internal List<T> Backlinks<T>(RealmObject owner, PropertyInfo link) where T : RealmObject
        {
            lock (sync)
            {
                if (!objects.TryGetValue(typeof(T), out var list))
                {
                    return new List<T>();
                }
                return list.Where(o =>
                {
                    var v = link.GetValue(o);
                    return ReferenceEquals(v, owner) || (v is IList items && items.Contains(owner));
                }).Cast<T>().ToList();
            }
        }

        /// <summary>
        /// Only Add and RemoveAll call this check, so setting a property of a stored object needs
        /// no write transaction in this stub, unlike Realm, which throws when a managed object is
        /// changed outside a write transaction.
        /// </summary>
        private void CheckWrite()
        {
            if (writer != Environment.CurrentManagedThreadId)
            {
                throw new InvalidOperationException("Cannot modify managed objects outside of a write transaction.");
            }
        }

        private RealmObject AddGraph(RealmObject obj, bool update, Dictionary<object, RealmObject> done)
        {
            if (obj.store == this)
            {
                return obj;
            }
            if (obj.store != null)
            {
                throw new InvalidOperationException("The object is managed by another Realm.");
            }
            if (done.TryGetValue(obj, out var seen))
            {
                return seen;
            }
            var schema = ObjectSchema.Of(obj.GetType());
            RealmObject target = obj;
            if (schema.Key != null && KeysOf(schema.Type).TryGetValue(KeyOf(schema.Key.Info.GetValue(obj)), out var existing))
            {
                if (!update)
                {
                    throw new InvalidOperationException("An object of type " + schema.Type.Name + " with primary key "
                        + schema.Key.Info.GetValue(obj) + " already exists.");
                }
                target = existing;
            }
            else
            {
                Manage(obj, schema);
            }
            done[obj] = target;
            foreach (var p in schema.Props)
            {
                var v = p.Info.GetValue(obj);
                if (p.Elem != null)
                {
                    if (v == null)
                    {
                        continue;
                    }
                    var items = ((IList)v).Cast<object>().Select(x => x is RealmObject r ? AddGraph(r, update, done) : x).ToList();
                    var dest = (IList)p.Info.GetValue(target);
                    dest.Clear();
                    foreach (var x in items)
                    {
                        dest.Add(x);
                    }
                }
                else
                {
                    var mapped = v is RealmObject r ? AddGraph(r, update, done) : v;
                    if (target != obj || !ReferenceEquals(mapped, v))
                    {
                        p.Info.SetValue(target, mapped);
                    }
                }
            }
            return target;
        }

        private void Manage(RealmObject o, ObjectSchema schema)
        {
            if (!objects.TryGetValue(schema.Type, out var list))
            {
                objects[schema.Type] = list = new List<RealmObject>();
            }
            list.Add(o);
            o.store = this;
            if (schema.Key != null)
            {
                KeysOf(schema.Type)[KeyOf(schema.Key.Info.GetValue(o))] = o;
            }
        }

        private Dictionary<object, RealmObject> KeysOf(Type type)
        {
            if (!keys.TryGetValue(type, out var byKey))
            {
                keys[type] = byKey = new Dictionary<object, RealmObject>();
            }
            return byKey;
        }

        private static object KeyOf(object key)
            => key == null ? NullKey : key is string ? key : Convert.ToInt64(key, CultureInfo.InvariantCulture);

        // ---- transactions ----

        // Every stored object with its property values (list contents copied), taken at BeginWrite.
        private List<KeyValuePair<RealmObject, object[]>> TakeSnapshot()
        {
            var snapshot = new List<KeyValuePair<RealmObject, object[]>>();
            foreach (var o in objects.Values.SelectMany(l => l))
            {
                var props = ObjectSchema.Of(o.GetType()).Props;
                var values = new object[props.Count];
                for (int i = 0; i < props.Count; i++)
                {
                    var v = props[i].Info.GetValue(o);
                    values[i] = props[i].Elem != null && v != null ? ((IList)v).Cast<object>().ToList() : v;
                }
                snapshot.Add(new KeyValuePair<RealmObject, object[]>(o, values));
            }
            return snapshot;
        }

        // Puts back the objects and, in place, their values as they were at BeginWrite.
        internal void Rollback(List<KeyValuePair<RealmObject, object[]>> snapshot)
        {
            lock (sync)
            {
                foreach (var o in objects.Values.SelectMany(l => l))
                {
                    o.store = null;
                }
                objects.Clear();
                keys.Clear();
                foreach (var kv in snapshot)
                {
                    var schema = ObjectSchema.Of(kv.Key.GetType());
                    for (int i = 0; i < schema.Props.Count; i++)
                    {
                        var p = schema.Props[i];
                        if (p.Elem == null)
                        {
                            p.Info.SetValue(kv.Key, kv.Value[i]);
                        }
                        else if (p.Info.GetValue(kv.Key) is IList items && kv.Value[i] is List<object> old)
                        {
                            items.Clear();
                            old.ForEach(x => items.Add(x));
                        }
                    }
                    Manage(kv.Key, schema);
                }
            }
        }

        internal void EndWrite()
        {
            writer = 0;
            gate.Release();
        }

        // ---- the file ----

        // Format: {"types":[{"type":"Namespace.Class, Assembly","objects":[{"prop":value,...}]}]};
        // a link is the index of the object counted over the whole file, in order.
        internal void Save()
        {
            // The whole store is rewritten as JSON text at every commit, unlike Realm, which keeps
            // its own binary file format.
            var text = new StringWriter(CultureInfo.InvariantCulture);
            lock (sync)
            {
                var ids = new Dictionary<object, int>(RefEq.Instance);
                foreach (var o in objects.Values.SelectMany(l => l))
                {
                    ids[o] = ids.Count;
                }
                var json = new JsonTextWriter(text);
                json.WriteStartObject();
                json.WritePropertyName("types");
                json.WriteStartArray();
                foreach (var kv in objects)
                {
                    json.WriteStartObject();
                    json.WritePropertyName("type");
                    json.WriteValue(kv.Key.FullName + ", " + kv.Key.Assembly.GetName().Name);
                    json.WritePropertyName("objects");
                    json.WriteStartArray();
                    var props = ObjectSchema.Of(kv.Key).Props;
                    foreach (var o in kv.Value)
                    {
                        json.WriteStartObject();
                        foreach (var p in props)
                        {
                            var v = p.Info.GetValue(o);
                            json.WritePropertyName(p.Info.Name);
                            if (p.Elem != null && v != null)
                            {
                                json.WriteStartArray();
                                foreach (var x in (IList)v)
                                {
                                    WriteValue(json, x, ids);
                                }
                                json.WriteEndArray();
                            }
                            else
                            {
                                WriteValue(json, v, ids);
                            }
                        }
                        json.WriteEndObject();
                    }
                    json.WriteEndArray();
                    json.WriteEndObject();
                }
                json.WriteEndArray();
                json.WriteEndObject();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, text.ToString());
            if (File.Exists(path))
            {
                File.Replace(temp, path, null);
            }
            else
            {
                File.Move(temp, path);
            }
        }

        private static void WriteValue(JsonWriter json, object v, Dictionary<object, int> ids)
        {
            switch (v)
            {
                case RealmObject o:
                    // A link to an object not stored here is written as null.
                    if (ids.TryGetValue(o, out var id))
                    {
                        json.WriteValue(id);
                    }
                    else
                    {
                        json.WriteNull();
                    }
                    break;
                case DateTimeOffset d:
                    json.WriteValue(d.ToString("o", CultureInfo.InvariantCulture));
                    break;
                case Enum e:
                    json.WriteValue(Convert.ToInt64(e, CultureInfo.InvariantCulture));
                    break;
                default:
                    json.WriteValue(v);   // null, string, numbers, bool, byte[] (base64)
                    break;
            }
        }

        private void Load()
        {
            JObject root;
            // Every object in the file is read into memory when the store is first opened, unlike
            // Realm, which reads objects from the file only as they are accessed.
            using (var reader = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None })
            {
                root = JObject.Load(reader);
            }
            // First create every object (so links can point forward), then fill in the values.
            var all = new List<KeyValuePair<RealmObject, JObject>>();
            foreach (JObject group in root["types"])
            {
                var type = Type.GetType((string)group["type"]);
                foreach (JObject values in group["objects"])
                {
                    var o = type == null ? null : (RealmObject)Activator.CreateInstance(type, true);
                    all.Add(new KeyValuePair<RealmObject, JObject>(o, values));
                }
            }
            foreach (var kv in all.Where(kv => kv.Key != null))
            {
                var schema = ObjectSchema.Of(kv.Key.GetType());
                foreach (var p in schema.Props)
                {
                    var token = kv.Value[p.Info.Name];
                    if (token == null)
                    {
                        continue;
                    }
                    if (p.Elem == null)
                    {
                        p.Info.SetValue(kv.Key, FromJson(token, p.Info.PropertyType, all));
                    }
                    else if (p.Info.GetValue(kv.Key) is IList items && token is JArray array)
                    {
                        foreach (var x in array.Select(t => FromJson(t, p.Elem, all)).Where(x => x != null || p.Target == null))
                        {
                            items.Add(x);
                        }
                    }
                }
                Manage(kv.Key, schema);
            }
        }

        private static object FromJson(JToken token, Type type, List<KeyValuePair<RealmObject, JObject>> all)
        {
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            if (token.Type == JTokenType.Null)
            {
                return type.IsValueType && plain == type ? Activator.CreateInstance(type) : null;
            }
            if (typeof(RealmObject).IsAssignableFrom(type))
            {
                var o = all[(int)token].Key;
                return type.IsInstanceOfType(o) ? o : null;
            }
            if (plain == typeof(DateTimeOffset))
            {
                return DateTimeOffset.ParseExact((string)token, "o", CultureInfo.InvariantCulture);
            }
            if (plain == typeof(byte[]))
            {
                return Convert.FromBase64String((string)token);
            }
            if (plain.IsEnum)
            {
                return Enum.ToObject(plain, (long)token);
            }
            return Convert.ChangeType(((JValue)token).Value, plain, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A write transaction; disposing it without Commit undoes everything done in it.</summary>
    public sealed class Transaction : IDisposable
    {
        private Realm realm;
        private readonly List<KeyValuePair<RealmObject, object[]>> snapshot;

        internal Transaction(Realm realm, List<KeyValuePair<RealmObject, object[]>> snapshot)
        {
            this.realm = realm;
            this.snapshot = snapshot;
        }

        public void Commit()
        {
            if (realm == null)
            {
                throw new InvalidOperationException("The transaction has already ended.");
            }
            realm.Save();
            End();
        }

        public void Dispose()
        {
            if (realm != null)
            {
                realm.Rollback(snapshot);
                End();
            }
        }

        private void End()
        {
            var r = realm;
            realm = null;
            r.EndWrite();
        }
    }
}
