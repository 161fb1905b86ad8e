using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Tools.Utilities.Util
{
    /// <summary>
    /// Utility class for LINQ (Language-Integrated Query) operations.
    /// </summary>
    public static class LinqUtil
    {
        /// <summary>
        /// Orders the elements of a sequence according to a specified key selector function.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <typeparam name="TKey">The type of the key returned by keySelector.</typeparam>
        /// <param name="source">A sequence of values to order.</param>
        /// <param name="keySelector">A function to extract a key from an element.</param>
        /// <param name="descending">A Boolean value indicating whether to order the sequence in descending order.</param>
        /// <returns>An IOrderedEnumerable{TSource} whose elements are sorted according to a key.</returns>
        public static IOrderedEnumerable<TSource> OrderByWithDirection<TSource, TKey>(
                this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, bool descending)
        {
            // Both branches defer sorting until the result is enumerated, and key ties keep their
            // source order, so a caller can chain ThenBy on either result.
            return descending
                ? source.OrderByDescending(keySelector)
                : source.OrderBy(keySelector);
        }

        /// <summary>
        /// Orders the elements of a queryable according to a specified key selector expression.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <typeparam name="TKey">The type of the key returned by keySelector.</typeparam>
        /// <param name="source">A sequence of values to order.</param>
        /// <param name="keySelector">A function to extract a key from an element.</param>
        /// <param name="descending">A Boolean value indicating whether to order the sequence in descending order.</param>
        /// <returns>An IOrderedQueryable{TSource} whose elements are sorted according to a key.</returns>
        public static IOrderedQueryable<TSource> OrderByWithDirection<TSource, TKey>(
            this IQueryable<TSource> source, Expression<Func<TSource, TKey>> keySelector, bool descending)
        {
            // Taking an Expression rather than a Func keeps the key selector translatable by the
            // query provider instead of forcing in-memory evaluation.
            return descending
                ? source.OrderByDescending(keySelector)
                : source.OrderBy(keySelector);
        }

        /// <summary>
        /// Orders the elements of a queryable according to a specified property name and direction.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <param name="source">A sequence of values to order.</param>
        /// <param name="propertyName">The name of the property to order by.</param>
        /// <param name="descending">A Boolean value indicating whether to order the sequence in descending order.</param>
        /// <returns>An IQueryable{TSource} whose elements are sorted according to the specified property.</returns>
        public static IQueryable<TSource> OrderByProperty<TSource>(this IQueryable<TSource> source,
                string propertyName, bool descending)
        {
            // The parameter is built from the static type TSource, so the property must exist on
            // TSource itself and not only on a derived runtime type.
            var param = Expression.Parameter(typeof(TSource));
            // Throws ArgumentException when no property of that name exists; the name match is
            // case-sensitive.
            var body = Expression.Property(param, propertyName);
            var expression = Expression.Lambda(body, param);

            // Queryable has two overloads of each ordering method, one with a comparer; the
            // two-parameter filter leaves exactly one, so Single does not throw. TKey must be
            // body.Type, because a lambda typed object would box value keys and most providers
            // cannot sort on that.
            return (IQueryable<TSource>)typeof(Queryable).GetMethods()
                        .Where(m => m.Name == (descending ? "OrderByDescending" : "OrderBy")
                                    && m.GetParameters().Length == 2)
                        .Single().MakeGenericMethod(new[] { typeof(TSource), body.Type })
                        .Invoke(null, new object[] { source, expression });
        }

        /// <summary>
        /// Filters a queryable by checking if a specified property contains a given string.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the queryable sequence.</typeparam>
        /// <param name="query">The queryable sequence to filter.</param>
        /// <param name="propertyName">The name of the property to filter by.</param>
        /// <param name="value">The string to search for in the specified property.</param>
        /// <returns>An IQueryable{T} of elements that contain the specified string in the specified property.</returns>
        public static IQueryable<T> WhereByPropertyContains<T>(this IQueryable<T> query, string propertyName, string value)
        {
            // Same static-type rule as OrderByProperty: the property is looked up on T.
            var param = Expression.Parameter(typeof(T));
            var body = Expression.Property(param, propertyName);

            // Picks the string-argument overload so the call binds on .NET Framework, where only
            // that overload exists.
            var containsMethod = typeof(string).GetMethod("Contains", new[] { typeof(string) });
            var searchValue = Expression.Constant(value, typeof(string));
            // Expression.Call throws when the property is not a string, and in memory a null
            // property value throws NullReferenceException when the filter runs.
            var containsCall = Expression.Call(body, containsMethod, searchValue);
            var lambda = Expression.Lambda<Func<T, bool>>(containsCall, param);
            return query.Where(lambda);
        }

        /// <summary>
        /// Filters a queryable by checking if a specified property equals a given value.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the queryable sequence.</typeparam>
        /// <param name="query">The queryable sequence to filter.</param>
        /// <param name="propertyName">The name of the property to filter by.</param>
        /// <param name="value">The value to compare against the specified property.</param>
        /// <returns>An IQueryable{T} of elements that have the specified property equal to the specified value.</returns>
        public static IQueryable<T> WhereByProperty<T>(this IQueryable<T> query, string propertyName, object value)
        {
            // The property is resolved on T, and its type decides the type of the constant below.
            var param = Expression.Parameter(typeof(T));
            var body = Expression.Property(param, propertyName);

            // The value is not converted: its runtime type must already match the property type,
            // so an int passed for a long or nullable-int property throws here. A null value works
            // only for reference or nullable properties.
            var comparisonValue = Expression.Constant(value, body.Type);

            // For strings this binds to the == operator, which compares values, not references.
            var equalExpression = Expression.Equal(body, comparisonValue);

            var lambda = Expression.Lambda<Func<T, bool>>(equalExpression, param);

            return query.Where(lambda);
        }

        /// <summary>
        /// Retrieves the element with the specified Id from the queryable sequence.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the queryable sequence.</typeparam>
        /// <param name="source">The queryable sequence to filter.</param>
        /// <param name="id">The Id of the element to retrieve.</param>
        /// <returns>The element with the specified Id, or the default value if no such element is found.</returns>
        public static T GetById<T>(this IQueryable<T> source, int id)
        {
            // Requires a property named exactly Id on T whose type can be compared with an int
            // constant; otherwise building the expression throws.
            var param = Expression.Parameter(typeof(T), "item");
            var predicate = Expression.Lambda<Func<T, bool>>(
                Expression.Equal(
                    Expression.Property(param, "Id"),
                    Expression.Constant(id)),
                param);

            // SingleOrDefault returns default(T) when no row matches and throws when more than one
            // row shares the id.
            return source.Where(predicate).SingleOrDefault();
        }
    }
}
