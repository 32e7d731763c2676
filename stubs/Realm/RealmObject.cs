// Stand-in for the Realm .NET SDK (namespace Realms): a small in-process object store.
// This file: the model base class, the attributes, and the schema read from a model class.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Realms
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class BacklinkAttribute : Attribute
    {
        public BacklinkAttribute(string property)
        {
            Property = property;
        }

        public string Property { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }

    /// <summary>
    /// A plain C# object. Once added to a Realm the very instance is the stored one, so reading it
    /// always shows the current value.
    /// </summary>
    public abstract class RealmObject
    {
        internal Realm store;   // the Realm holding this object, null while unmanaged

        protected RealmObject()
        {
            // Getter-only lists get an empty list, backlinks a live query.
            foreach (var init in ObjectSchema.Of(GetType()).Inits)
            {
                init(this);
            }
        }
    }

    /// <summary>One persisted property: a value, a link, or a list (Elem set).</summary>
    internal sealed class Prop
    {
        public PropertyInfo Info;
        public Type Elem;     // element type of an IList<T> property, else null
        public Type Target;   // linked RealmObject type (of the property or the list items), else null
    }

    internal sealed class ObjectSchema
    {
        private static readonly ConcurrentDictionary<Type, ObjectSchema> cache = new ConcurrentDictionary<Type, ObjectSchema>();

        public readonly Type Type;
        public Prop Key;
        public readonly List<Prop> Props = new List<Prop>();
        public readonly List<Action<RealmObject>> Inits = new List<Action<RealmObject>>();

        public static ObjectSchema Of(Type type) => cache.GetOrAdd(type, t => new ObjectSchema(t));

        private ObjectSchema(Type type)
        {
            Type = type;
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.DeclaringType == typeof(RealmObject) || p.GetIndexParameters().Length > 0 || !p.CanRead)
                {
                    continue;
                }
                var field = p.DeclaringType.GetField("<" + p.Name + ">k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
                var backlink = p.GetCustomAttribute<BacklinkAttribute>();
                if (backlink != null)
                {
                    var other = p.PropertyType.GetGenericArguments()[0];
                    var link = other.GetProperty(backlink.Property);
                    var make = typeof(ObjectSchema).GetMethod(nameof(MakeBacklink), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(other);
                    if (field != null)
                    {
                        Inits.Add(o => field.SetValue(o, make.Invoke(null, new object[] { o, link })));
                    }
                    continue;
                }
                var elem = p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(IList<>)
                    ? p.PropertyType.GetGenericArguments()[0] : null;
                if (elem == null && !p.CanWrite)
                {
                    continue;
                }
                if (elem != null && !p.CanWrite && field != null)
                {
                    var listType = typeof(List<>).MakeGenericType(elem);
                    Inits.Add(o => field.SetValue(o, Activator.CreateInstance(listType)));
                }
                var target = elem ?? p.PropertyType;
                var prop = new Prop { Info = p, Elem = elem, Target = typeof(RealmObject).IsAssignableFrom(target) ? target : null };
                Props.Add(prop);
                if (p.GetCustomAttribute<PrimaryKeyAttribute>() != null)
                {
                    Key = prop;
                }
            }
        }

        // The objects of type T in the owner's Realm whose property `link` is, or lists, the owner.
        private static object MakeBacklink<T>(RealmObject owner, PropertyInfo link) where T : RealmObject
            => new RealmResults<T>(() => owner.store == null ? new List<T>() : owner.store.Backlinks<T>(owner, link));
    }

    /// <summary>Compares objects by reference.</summary>
    internal sealed class RefEq : IEqualityComparer<object>
    {
        public static readonly RefEq Instance = new RefEq();

        public new bool Equals(object a, object b) => ReferenceEquals(a, b);

        public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
    }

    public static class StringExtensions
    {
        public static bool Contains(this string str, string value, StringComparison comparisonType)
            => str.IndexOf(value, comparisonType) >= 0;
    }
}
