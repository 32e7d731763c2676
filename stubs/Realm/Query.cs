// Stand-in for the Realm .NET SDK (namespace Realms): a small in-process object store.
// This file: live queries. Each run copies the current objects (under the Realm's lock) and
// evaluates the LINQ operators over that copy with LINQ-to-objects.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Realms
{
    public interface IRealmCollection<out T> : IReadOnlyList<T>
    {
    }

    internal interface IRoot
    {
        IEnumerable Items();
    }

    /// <summary>
    /// The result of All&lt;T&gt;(), of a backlink, or of a LINQ operator applied to them. It is
    /// live: Count, the indexer and enumeration run the query again on the current contents.
    /// </summary>
    public sealed class RealmResults<T> : IOrderedQueryable<T>, IRealmCollection<T>, IRoot
    {
        private readonly Func<IEnumerable<T>> source;   // set only on a root query

        internal RealmResults(Func<IEnumerable<T>> source)
        {
            this.source = source;
            Expression = Expression.Constant(this);
        }

        internal RealmResults(Expression expression)
        {
            Expression = expression;
        }

        public Expression Expression { get; }

        public Type ElementType => typeof(T);

        public IQueryProvider Provider => QueryProvider.Instance;

        public int Count => Run().Count;

        public T this[int index] => Run()[index];

        public IEnumerator<T> GetEnumerator() => Run().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        IEnumerable IRoot.Items() => source();

        private List<T> Run() => ((IEnumerable<T>)QueryProvider.Evaluate(Expression)).ToList();
    }

    internal sealed class QueryProvider : IQueryProvider
    {
        public static readonly QueryProvider Instance = new QueryProvider();
        private static readonly ConcurrentDictionary<MethodInfo, MethodInfo> counterparts = new ConcurrentDictionary<MethodInfo, MethodInfo>();

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new RealmResults<TElement>(expression);

        public IQueryable CreateQuery(Expression expression) => throw new NotSupportedException();

        public TResult Execute<TResult>(Expression expression) => (TResult)Evaluate(expression);

        public object Execute(Expression expression) => Evaluate(expression);

        // Runs a chain of Queryable calls as the matching Enumerable calls, with the lambdas
        // interpreted (compiling each one would cost far more than running it on a small list).
        internal static object Evaluate(Expression e)
        {
            if (e is ConstantExpression c)
            {
                return c.Value is IRoot root ? root.Items() : c.Value;
            }
            if (e is MethodCallExpression call && call.Method.DeclaringType == typeof(Queryable))
            {
                var args = call.Arguments.Select(a => a is UnaryExpression q && q.NodeType == ExpressionType.Quote
                    ? ((LambdaExpression)q.Operand).Compile(true) : Evaluate(a)).ToArray();
                return counterparts.GetOrAdd(call.Method, Counterpart).Invoke(null, args);
            }
            return Expression.Lambda(e).Compile(true).DynamicInvoke();
        }

        // Queryable.X<..>(IQueryable<T>, Expression<Func<..>>, ...) -> Enumerable.X<..>(IEnumerable<T>, Func<..>, ...)
        private static MethodInfo Counterpart(MethodInfo method)
        {
            var wanted = method.GetParameters().Select(p => AsEnumerable(p.ParameterType)).ToArray();
            var typeArgs = method.IsGenericMethod ? method.GetGenericArguments() : Type.EmptyTypes;
            foreach (var m in typeof(Enumerable).GetMethods().Where(m => m.Name == method.Name && m.GetGenericArguments().Length == typeArgs.Length))
            {
                var made = m.IsGenericMethodDefinition ? m.MakeGenericMethod(typeArgs) : m;
                if (made.GetParameters().Select(p => p.ParameterType).SequenceEqual(wanted))
                {
                    return made;
                }
            }
            throw new NotSupportedException("Query operator " + method.Name + " is not supported.");
        }

        private static Type AsEnumerable(Type t)
        {
            if (!t.IsGenericType)
            {
                return t;
            }
            var def = t.GetGenericTypeDefinition();
            var arg = t.GetGenericArguments()[0];
            return def == typeof(Expression<>) ? arg
                : def == typeof(IQueryable<>) ? typeof(IEnumerable<>).MakeGenericType(arg)
                : def == typeof(IOrderedQueryable<>) ? typeof(IOrderedEnumerable<>).MakeGenericType(arg)
                : t;
        }
    }

    public static class CollectionExtensions
    {
        /// <summary>A live view of a Realm query (see RealmResults).</summary>
        public static IRealmCollection<T> AsRealmCollection<T>(this IQueryable<T> query) where T : RealmObject
            => query as RealmResults<T> ?? throw new ArgumentException("The query does not come from a Realm.", nameof(query));
    }
}
