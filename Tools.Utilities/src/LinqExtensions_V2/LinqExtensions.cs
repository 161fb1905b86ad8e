/*
 * Extension methods that turn sequences into dictionaries of several kinds, compare and sort
 * strings with ordinal rules, and flatten or chunk sequences. Most conversion overloads build
 * KeyValuePair values from key and value selectors and forward to one overload per target type,
 * which does the filling. When no comparer is given, that overload receives the type's default
 * comparer. The To… methods pass every pair on to the target's own handling of repeated keys,
 * while the Safe… methods keep only the first pair per key. SafeConcat and SafeSelectConcat share
 * a private recursive core that unfolds nested enumerables lazily, and Split hands out chunks that
 * all read one shared enumerator, so the order in which chunks are consumed matters.
 */
using Tools.Utilities.StringDictionary_V2;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Tools.Utilities.LinqExtensions_V2
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Key and value are pulled out of each pair for LINQ's ToDictionary, which throws
        /// ArgumentException on a key repeated under comparer and ArgumentNullException on a null
        /// key.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source,
            IEqualityComparer<TKey> comparer)
        {
            return source.ToDictionary(kv => kv.Key, kv => kv.Value, comparer);
        }

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            // Binds to the comparer overload above with the type's default equality, so repeated
            // keys still throw.
            return source.ToDictionary(EqualityComparer<TKey>.Default);
        }

        /// <summary>
        /// Fills by Add, so a key repeated under comparer throws ArgumentException and a null key
        /// throws ArgumentNullException. SafeToSortedDictionary keeps the first pair instead. The
        /// source is enumerated once, and the dictionary is returned only after every pair has been
        /// added.
        /// </summary>
        public static SortedDictionary<TKey, TValue> ToSortedDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source, IComparer<TKey> comparer)
        {
            var sorted = new SortedDictionary<TKey, TValue>(comparer);

            foreach (var pair in source)
                sorted.Add(pair.Key, pair.Value);

            return sorted;
        }

        public static SortedDictionary<TKey, TValue> ToSortedDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            return source.ToSortedDictionary(Comparer<TKey>.Default);
        }

        /// <summary>
        /// The element itself becomes the value. Select is lazy, so keySelector runs while the
        /// pairs are being added, one call per element.
        /// </summary>
        public static SortedDictionary<TKey, TSource> ToSortedDictionary<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, IComparer<TKey> comparer)
        {
            return source
                .Select(v => new KeyValuePair<TKey, TSource>(keySelector(v), v))
                .ToSortedDictionary(comparer);
        }

        public static SortedDictionary<TKey, TSource> ToSortedDictionary<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return source.ToSortedDictionary(keySelector, Comparer<TKey>.Default);
        }

        public static SortedDictionary<TKey, TValue> ToSortedDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector, IComparer<TKey> comparer)
        {
            // Each selector is called once per element, in source order, as the pairs are added.
            return source
                .Select(v => new KeyValuePair<TKey, TValue>(keySelector(v), valueSelector(v)))
                .ToSortedDictionary(comparer);
        }

        public static SortedDictionary<TKey, TValue> ToSortedDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
        {
            return source.ToSortedDictionary(keySelector, valueSelector, Comparer<TKey>.Default);
        }

        public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source,
            IEqualityComparer<TKey> comparer)
        {
            // Unlike the plain and sorted variants, TryAdd skips a key that is already present, so
            // duplicates never throw and the first pair wins: [("a",1),("a",2)] gives a→1. A null
            // key still throws ArgumentNullException. The dictionary is fully filled on the
            // calling thread before it is returned.
            var concurrent = new ConcurrentDictionary<TKey, TValue>(comparer);

            foreach (var pair in source)
                concurrent.TryAdd(pair.Key, pair.Value);

            return concurrent;
        }

        public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            return source.ToConcurrentDictionary(EqualityComparer<TKey>.Default);
        }

        public static ConcurrentDictionary<TKey, TSource> ToConcurrentDictionary<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            // Duplicate keys from keySelector are skipped by the TryAdd loop in the pair overload,
            // keeping the first element with that key.
            return source
                .Select(v => new KeyValuePair<TKey, TSource>(keySelector(v), v))
                .ToConcurrentDictionary(comparer);
        }

        public static ConcurrentDictionary<TKey, TSource> ToConcurrentDictionary<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return source.ToConcurrentDictionary(keySelector, EqualityComparer<TKey>.Default);
        }

        public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector, IEqualityComparer<TKey> comparer)
        {
            return source
                .Select(v => new KeyValuePair<TKey, TValue>(keySelector(v), valueSelector(v)))
                .ToConcurrentDictionary(comparer);
        }

        public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
        {
            return source.ToConcurrentDictionary(keySelector, valueSelector, EqualityComparer<TKey>.Default);
        }

        public static StringDictionary<TValue> ToStringDictionary<TValue>(this IEnumerable<KeyValuePair<string, TValue>> source, bool ignoreCase = false)
        {
            // Pairs are added in source order through StringDictionary's own Add with the given
            // ignoreCase. How a repeated key is treated there is decided by that type, not here.
            var dic = new StringDictionary<TValue>(ignoreCase);

            foreach (var pair in source)
                dic.Add(pair.Key, pair.Value);

            return dic;
        }

        public static StringDictionary<TSource> ToStringDictionary<TSource>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            // The element itself is the value, and keySelector runs lazily during the Add loop.
            return source
                .Select(v => new KeyValuePair<string, TSource>(keySelector(v), v))
                .ToStringDictionary(ignoreCase);
        }

        public static StringDictionary<TValue> ToStringDictionary<TSource, TValue>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, Func<TSource, TValue> valueSelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TValue>(keySelector(v), valueSelector(v)))
                .ToStringDictionary(ignoreCase);
        }

        public static SortedStringDictionary<TValue> ToSortedStringDictionary<TValue>(this IEnumerable<KeyValuePair<string, TValue>> source, bool ignoreCase = false)
        {
            // Same filling loop as ToStringDictionary, but for a SortedStringDictionary; pairs are
            // added in source order.
            var dic = new SortedStringDictionary<TValue>(ignoreCase);

            foreach (var pair in source)
                dic.Add(pair.Key, pair.Value);

            return dic;
        }

        public static SortedStringDictionary<TSource> ToSortedStringDictionary<TSource>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TSource>(keySelector(v), v))
                .ToSortedStringDictionary(ignoreCase);
        }

        public static SortedStringDictionary<TValue> ToSortedStringDictionary<TSource, TValue>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, Func<TSource, TValue> valueSelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TValue>(keySelector(v), valueSelector(v)))
                .ToSortedStringDictionary(ignoreCase);
        }

        public static OrderedStringDictionary<TValue> ToOrderedStringDictionary<TValue>(this IEnumerable<KeyValuePair<string, TValue>> source, bool ignoreCase = false)
        {
            // Pairs are added in source order, with the ignoreCase flag passed to the dictionary's
            // constructor.
            var dic = new OrderedStringDictionary<TValue>(ignoreCase);

            foreach (var pair in source)
                dic.Add(pair.Key, pair.Value);

            return dic;
        }

        public static OrderedStringDictionary<TSource> ToOrderedStringDictionary<TSource>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TSource>(keySelector(v), v))
                .ToOrderedStringDictionary(ignoreCase);
        }

        public static OrderedStringDictionary<TValue> ToOrderedStringDictionary<TSource, TValue>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, Func<TSource, TValue> valueSelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TValue>(keySelector(v), valueSelector(v)))
                .ToOrderedStringDictionary(ignoreCase);
        }

        public static ConcurrentStringDictionary<TValue> ToConcurrentStringDictionary<TValue>(this IEnumerable<KeyValuePair<string, TValue>> source, bool ignoreCase = false)
        {
            // TryAdd is used here, as in ToConcurrentDictionary; whether a repeated key is skipped
            // depends on ConcurrentStringDictionary's TryAdd.
            var dic = new ConcurrentStringDictionary<TValue>(ignoreCase);

            foreach (var pair in source)
                dic.TryAdd(pair.Key, pair.Value);

            return dic;
        }

        public static ConcurrentStringDictionary<TSource> ToConcurrentStringDictionary<TSource>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TSource>(keySelector(v), v))
                .ToConcurrentStringDictionary(ignoreCase);
        }

        public static ConcurrentStringDictionary<TValue> ToConcurrentStringDictionary<TSource, TValue>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, Func<TSource, TValue> valueSelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TValue>(keySelector(v), valueSelector(v)))
                .ToConcurrentStringDictionary(ignoreCase);
        }

        public static Dictionary<TKey, TValue> SafeToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source,
            IEqualityComparer<TKey> comparer)
        {
            // GroupBy returns groups in the order each key first appears, and the result selector
            // takes the first pair of each group. So [(a,1),(b,2),(a,3)] gives a→1, b→2. Grouping
            // and the dictionary use the same comparer, so no key can repeat. GroupBy accepts a
            // null key, but Dictionary then throws on it.
            return source
                .GroupBy(kv => kv.Key, (_, g) => g.First(), comparer)
                .ToDictionary(kv => kv.Key, kv => kv.Value, comparer);
        }

        public static Dictionary<TKey, TValue> SafeToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            // Default equality of TKey is used both for grouping and for the dictionary.
            return source.SafeToDictionary(EqualityComparer<TKey>.Default);
        }

        public static Dictionary<TKey, TSource> SafeToDictionary<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            // Each element is paired with its own key, so the first element for each key is kept.
            return source
                .Select(v => new KeyValuePair<TKey, TSource>(keySelector(v), v))
                .SafeToDictionary(comparer);
        }

        public static Dictionary<TKey, TSource> SafeToDictionary<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return source.SafeToDictionary(keySelector, EqualityComparer<TKey>.Default);
        }

        public static Dictionary<TKey, TValue> SafeToDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector, IEqualityComparer<TKey> comparer)
        {
            return source
                .Select(v => new KeyValuePair<TKey, TValue>(keySelector(v), valueSelector(v)))
                .SafeToDictionary(comparer);
        }

        public static Dictionary<TKey, TValue> SafeToDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
        {
            return source.SafeToDictionary(keySelector, valueSelector, EqualityComparer<TKey>.Default);
        }

        public static SortedDictionary<TKey, TValue> SafeToSortedDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source,
            IComparer<TKey> comparer)
        {
            // ContainsKey is checked before Add, so the first pair per key under comparer wins and
            // later ones are dropped. For example, [(2,x),(1,y),(2,z)] gives 1→y, 2→x, listed in
            // comparer order.
            var sorted = new SortedDictionary<TKey, TValue>(comparer);

            foreach (var pair in source)
                if (!sorted.ContainsKey(pair.Key))
                    sorted.Add(pair.Key, pair.Value);

            return sorted;
        }

        public static SortedDictionary<TKey, TValue> SafeToSortedDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            return source.SafeToSortedDictionary(Comparer<TKey>.Default);
        }

        public static SortedDictionary<TKey, TSource> SafeToSortedDictionary<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, IComparer<TKey> comparer)
        {
            // Elements become values keyed by keySelector; later elements with an existing key are
            // dropped by the loop above.
            return source
                .Select(v => new KeyValuePair<TKey, TSource>(keySelector(v), v))
                .SafeToSortedDictionary(comparer);
        }

        public static SortedDictionary<TKey, TSource> SafeToSortedDictionary<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return source.SafeToSortedDictionary(keySelector, Comparer<TKey>.Default);
        }

        public static SortedDictionary<TKey, TValue> SafeToSortedDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector, IComparer<TKey> comparer)
        {
            return source
                .Select(v => new KeyValuePair<TKey, TValue>(keySelector(v), valueSelector(v)))
                .SafeToSortedDictionary(comparer);
        }

        public static SortedDictionary<TKey, TValue> SafeToSortedDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
        {
            return source.SafeToSortedDictionary(keySelector, valueSelector, Comparer<TKey>.Default);
        }

        public static StringDictionary<TValue> SafeToStringDictionary<TValue>(this IEnumerable<KeyValuePair<string, TValue>> source, bool ignoreCase = false)
        {
            // Duplicates are removed before StringDictionary sees them, using Ordinal or
            // OrdinalIgnoreCase as chosen by ignoreCase. With ignoreCase true, [("Id",1),("ID",2)]
            // collapses to ("Id",1), keeping the first key's casing. The grouped pairs then go
            // through ToStringDictionary with the same flag.
            return source
                .GroupBy(kv => kv.Key, (_, g) => g.First(), ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal)
                .ToStringDictionary(ignoreCase);
        }

        public static StringDictionary<TSource> SafeToStringDictionary<TSource>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TSource>(keySelector(v), v))
                .SafeToStringDictionary(ignoreCase);
        }

        public static StringDictionary<TValue> SafeToStringDictionary<TSource, TValue>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, Func<TSource, TValue> valueSelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TValue>(keySelector(v), valueSelector(v)))
                .SafeToStringDictionary(ignoreCase);
        }

        public static SortedStringDictionary<TValue> SafeToSortedStringDictionary<TValue>(this IEnumerable<KeyValuePair<string, TValue>> source, bool ignoreCase = false)
        {
            // Same first-wins grouping as SafeToStringDictionary; only the target type differs.
            return source
                .GroupBy(kv => kv.Key, (_, g) => g.First(), ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal)
                .ToSortedStringDictionary(ignoreCase);
        }

        public static SortedStringDictionary<TSource> SafeToSortedStringDictionary<TSource>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TSource>(keySelector(v), v))
                .SafeToSortedStringDictionary(ignoreCase);
        }

        public static SortedStringDictionary<TValue> SafeToSortedStringDictionary<TSource, TValue>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, Func<TSource, TValue> valueSelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TValue>(keySelector(v), valueSelector(v)))
                .SafeToSortedStringDictionary(ignoreCase);
        }

        public static OrderedStringDictionary<TValue> SafeToOrderedStringDictionary<TValue>(this IEnumerable<KeyValuePair<string, TValue>> source, bool ignoreCase = false)
        {
            // GroupBy keeps first-appearance order, so the pairs reach the dictionary in the order
            // their keys first occur in the source.
            return source
                .GroupBy(kv => kv.Key, (_, g) => g.First(), ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal)
                .ToOrderedStringDictionary(ignoreCase);
        }

        public static OrderedStringDictionary<TSource> SafeToOrderedStringDictionary<TSource>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TSource>(keySelector(v), v))
                .SafeToOrderedStringDictionary(ignoreCase);
        }

        public static OrderedStringDictionary<TValue> SafeToOrderedStringDictionary<TSource, TValue>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, Func<TSource, TValue> valueSelector, bool ignoreCase = false)
        {
            return source
                .Select(v => new KeyValuePair<string, TValue>(keySelector(v), valueSelector(v)))
                .SafeToOrderedStringDictionary(ignoreCase);
        }

        // String methods

        public static bool ContainsString(this IEnumerable<string> source, string value, bool ignoreCase = false)
        {
            // Ordinal comparison works on character codes without culture rules. With ignoreCase,
            // "ABC" matches "abc"; without it, it does not.
            return source.Contains(value, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public static IEnumerable<string> DistinctString(this IEnumerable<string> source, bool ignoreCase = false)
        {
            // Distinct is lazy and yields the first occurrence, so ["a","A"] with ignoreCase gives
            // ["a"].
            return source.Distinct(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public static IEnumerable<string> ExceptString(this IEnumerable<string> source, IEnumerable<string> values, bool ignoreCase = false)
        {
            // Except yields each remaining string only once, so ["x","x","y"] minus ["Y"] with
            // ignoreCase gives ["x"].
            return source.Except(values, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public static IOrderedEnumerable<TSource> OrderStringBy<TSource>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            // Ordinal order follows character codes, so without ignoreCase "B" (66) sorts before
            // "a" (97). With ignoreCase, case is ignored and "a" sorts before "B".
            return source.OrderBy(keySelector, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public static IOrderedEnumerable<TSource> OrderStringByDescending<TSource>(this IEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            return source.OrderByDescending(keySelector, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public static IOrderedEnumerable<TSource> ThenStringBy<TSource>(this IOrderedEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            // Only breaks ties left by the earlier ordering keys, using the same ordinal rules.
            return source.ThenBy(keySelector, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public static IOrderedEnumerable<TSource> ThenStringByDescending<TSource>(this IOrderedEnumerable<TSource> source,
            Func<TSource, string> keySelector, bool ignoreCase = false)
        {
            return source.ThenByDescending(keySelector, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        // FirstOr method

        public static TSource FirstOr<TSource>(this IEnumerable<TSource> source, TSource alternate)
        {
            // No default(TSource) sentinel is needed, so a first element of 0 or null is returned
            // as is. Only an empty sequence gives alternate: new int[0].FirstOr(7) is 7, while
            // new[]{0}.FirstOr(7) is 0. At most one element is pulled.
            foreach (var value in source)
                return value;

            return alternate;
        }

        public static TSource FirstOr<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, TSource alternate)
        {
            // Where is lazy, so predicate runs only up to the first match and the loop returns
            // that match at once.
            foreach (var value in source.Where(predicate))
                return value;

            return alternate;
        }

        // JoinString method

        public static string JoinString(this IEnumerable<string> values, string separator)
        {
            // string.Join writes null elements as empty text and throws ArgumentNullException when
            // values itself is null.
            return string.Join(separator, values);
        }

        public static string JoinString(this IEnumerable<object> values, string separator)
        {
            // Unlike the string overload, a null source gives null rather than an exception.
            // IEnumerable<string> binds to the string overload, and sequences of value types such
            // as IEnumerable<int> do not convert to IEnumerable<object>.
            if (values == null)
                return null;

            // The Select gives IEnumerable<string>, so this calls the string overload. Null
            // elements become null strings and then empty text: [1,null,3] with "," gives "1,,3".
            return values.Select(v => v?.ToString()).JoinString(separator);
        }

        // SafeConcat method

        private static IEnumerable SafeConcat(this object value, Func<object, bool> filter = null, IEnumerable values = null)
        {
            // Core of SafeConcat: lazily yields value and then every item of values, unfolding any
            // non-string IEnumerable at any depth. Null, value types and strings are leaves, and
            // strings are caught here so they are not split into chars. Without a filter a null
            // leaf is dropped and any other leaf kept; with a filter, the filter alone decides,
            // null included.
            if (value == null || value is ValueType || value is string)
            {
                // With no filter, Invoke yields null and the fallback value != null applies, so a
                // null value gives nothing and 5 gives 5.
                if (filter?.Invoke(value) ?? value != null)
                    yield return value;
            }
            else if (value is IEnumerable v)
            {
                // An enumerable value is not yielded itself. It is placed in front of values, so
                // its items come out first and are unfolded by the loop below: value [1,2] with
                // values [3] gives 1,2,3.
                values = values == null ? v : v.Cast<object>().Concat(values.Cast<object>());
            }
            else
            {
                // Reached only with a non-null object, so with no filter the fallback is true and
                // the object is kept.
                if (filter?.Invoke(value) ?? true)
                    yield return value;
            }

            // Each item goes back through SafeConcat with the same filter and no further values,
            // so nesting unfolds recursively. Trace for value 1 with values (int[]{2,3}, null, 4)
            // and filter v is int: 1 is yielded, the array gives 2 and 3, null fails the filter,
            // and 4 is yielded, giving 1,2,3,4.
            if (values != null)
            {
                foreach (var v in values)
                {
                    foreach (var item in v.SafeConcat(filter))
                    {
                        yield return item;
                    }
                }
            }
        }

        private static IEnumerable SafeConcat(this object value, Func<object, bool> filter = null, params object[] values)
        {
            // Without the cast, object[] would match this params overload exactly and the call
            // would recurse into itself without end.
            return value.SafeConcat(filter, (IEnumerable)values);
        }

        private static IEnumerable SafeConcat(this object value, IEnumerable values = null)
        {
            // Forwards with no filter, so nulls are dropped and every other leaf is kept.
            return value.SafeConcat(null, values);
        }

        private static IEnumerable SafeConcat(this object value, params object[] values)
        {
            return value.SafeConcat((IEnumerable)values);
        }

        public static IEnumerable<T> SafeConcat<T>(this object value, IEnumerable values = null)
        {
            // The v is T filter drops nulls and items of other types, so the Cast<T> that follows
            // cannot fail. For example, value "a" with values (1, "b") and T=string gives a, b.
            return value.SafeConcat(v => v is T, values).Cast<T>();
        }

        public static IEnumerable<T> SafeConcat<T>(this object value, params object[] values)
        {
            // Casting the params array to IEnumerable binds the call to the overload above instead
            // of back to this one.
            return value.SafeConcat<T>((IEnumerable)values);
        }

        public static IEnumerable<T> SafeConcat<T>(this T value, IEnumerable values = null)
        {
            // Casting to object binds the call to the object overload, so a T that is itself an
            // enumerable is still unfolded.
            return ((object)value).SafeConcat<T>(values);
        }

        public static IEnumerable<T> SafeConcat<T>(this T value, params object[] values)
        {
            return value.SafeConcat<T>((IEnumerable)values);
        }

        public static IEnumerable<T> SafeConcat<T>(this IEnumerable<T> value, IEnumerable values = null)
        {
            // The sequence is passed as the value, so the core's IEnumerable branch unfolds its
            // items. A null sequence is a leaf and is dropped by the v is T filter.
            return ((object)value).SafeConcat(v => v is T, values).Cast<T>();
        }

        public static IEnumerable<T> SafeConcat<T>(this IEnumerable<T> value, params object[] values)
        {
            return value.SafeConcat<T>((IEnumerable)values);
        }

        // SafeSelectConcat method

        private static IEnumerable SafeSelectConcat(this IEnumerable value, Func<object, IEnumerable> selector = null, Func<object, bool> filter = null, IEnumerable values = null)
        {
            // Core of SafeSelectConcat: maps each element of value through selector when one is
            // given, merges the result with values, and passes every item through SafeConcat under
            // filter. A null value is skipped, leaving only values.
            var e = value?.Cast<object>();

            if (e != null)
            {
                // Selector results are enumerables that the loop below unfolds, so this acts like
                // SelectMany. A null result becomes a null leaf, which a type filter drops.
                if (selector != null)
                    e = e.Select(selector);

                // The selected sequence goes in front of values, so its items come out before the
                // extra ones.
                values = values == null ? e : e.SafeConcat(values);
            }

            if (values != null)
            {
                foreach (var v in values)
                {
                    // Unfolding with the filter happens here, per item, so nested enumerables
                    // inside the selected results are opened too.
                    foreach (var item in v.SafeConcat(filter))
                    {
                        yield return item;
                    }
                }
            }
        }

        private static IEnumerable SafeSelectConcat(this IEnumerable value, Func<object, IEnumerable> selector = null, Func<object, bool> filter = null, params object[] values)
        {
            // The cast to IEnumerable binds to the core overload; without it, the object[] would
            // select this params overload again.
            return value.SafeSelectConcat(selector, filter, (IEnumerable)values);
        }

        private static IEnumerable SafeSelectConcat(this IEnumerable value, Func<object, IEnumerable> selector = null, IEnumerable values = null)
        {
            return value.SafeSelectConcat(selector, null, values);
        }

        private static IEnumerable SafeSelectConcat(this IEnumerable value, Func<object, IEnumerable> selector = null, params object[] values)
        {
            return value.SafeSelectConcat(selector, (IEnumerable)values);
        }

        public static IEnumerable<T> SafeSelectConcat<T>(this IEnumerable value, Func<object, IEnumerable> selector = null, IEnumerable values = null)
        {
            // Only items of type T survive the unfolding, so Cast<T> cannot fail.
            return value.SafeSelectConcat(selector, v => v is T, values).Cast<T>();
        }

        public static IEnumerable<T> SafeSelectConcat<T>(this IEnumerable value, Func<object, IEnumerable> selector = null, params object[] values)
        {
            return value.SafeSelectConcat<T>(selector, (IEnumerable)values);
        }

        public static IEnumerable<T> SafeSelectConcat<T>(this IEnumerable value, Func<object, IEnumerable<T>> selector = null, IEnumerable values = null)
        {
            // The typed selector converts to the untyped one through delegate variance, since an
            // IEnumerable<T> is an IEnumerable.
            return value.SafeSelectConcat((Func<object, IEnumerable>)selector, v => v is T, values).Cast<T>();
        }

        public static IEnumerable<T> SafeSelectConcat<T>(this IEnumerable value, Func<object, IEnumerable<T>> selector = null, params object[] values)
        {
            return value.SafeSelectConcat<T>(selector, (IEnumerable)values);
        }

        public static IEnumerable<T> SafeSelectConcat<T>(this IEnumerable value, Func<T, IEnumerable<T>> selector = null, IEnumerable values = null)
        {
            // Elements of type T go through selector. Any other element is kept only if it is
            // already an IEnumerable<T>; otherwise it becomes null, which the v is T filter drops.
            // For value [x, [y]] where x is T, the result holds selector(x)'s items and then y.
            return value.SafeSelectConcat(selector == null ? null : (Func<object, IEnumerable>)(o => o is T v ? selector(v) : o as IEnumerable<T>), v => v is T, values).Cast<T>();
        }

        public static IEnumerable<T> SafeSelectConcat<T>(this IEnumerable value, Func<T, IEnumerable<T>> selector = null, params object[] values)
        {
            return value.SafeSelectConcat<T>(selector, (IEnumerable)values);
        }

        public static IEnumerable<T2> SafeSelectConcat<T1, T2>(this IEnumerable<T1> value, Func<T1, IEnumerable<T2>> selector = null, IEnumerable values = null)
        {
            // Same adapter with separate input and output types: T1 elements are selected, other
            // elements pass only as IEnumerable<T2>, and only T2 items reach the result.
            return ((IEnumerable)value).SafeSelectConcat(selector == null ? null : (Func<object, IEnumerable>)(o => o is T1 v ? selector(v) : o as IEnumerable<T2>), v => v is T2, values).Cast<T2>();
        }

        public static IEnumerable<T2> SafeSelectConcat<T1, T2>(this IEnumerable<T1> value, Func<T1, IEnumerable<T2>> selector = null, params object[] values)
        {
            return value.SafeSelectConcat<T1, T2>(selector, (IEnumerable)values);
        }

        public static IEnumerable<T3> SafeSelectConcat<T1, T2, T3>(this IEnumerable<T1> value, Func<T2, IEnumerable<T3>> selector = null, IEnumerable values = null)
        {
            // The selector takes T2, so elements of the T1 sequence that are not T2 skip it and
            // are kept only if they already are IEnumerable<T3>. Only T3 items survive.
            return ((IEnumerable)value).SafeSelectConcat(selector == null ? null : (Func<object, IEnumerable>)(o => o is T2 v ? selector(v) : o as IEnumerable<T3>), v => v is T3, values).Cast<T3>();
        }

        public static IEnumerable<T3> SafeSelectConcat<T1, T2, T3>(this IEnumerable<T1> value, Func<T2, IEnumerable<T3>> selector = null, params object[] values)
        {
            return value.SafeSelectConcat<T1, T2, T3>(selector, (IEnumerable)values);
        }

        // ForEach method

        public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource, int> action)
        {
            // The index starts at 0 and rises by one per element in enumeration order: [a,b] calls
            // action(a,0), then action(b,1).
            var index = 0;

            foreach (var value in source)
                action(value, index++);
        }

        public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            // Runs at once over the whole source, unlike the lazy LINQ operators above.
            foreach (var value in source)
                action(value);
        }

        // Split method

        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> source, int len)
        {
            // Only zero is rejected. Because this is an iterator, the check runs on the first
            // MoveNext of the result, not at the call.
            if (len == 0)
                throw new ArgumentOutOfRangeException(nameof(len));

            // Every chunk reads this one enumerator, so each chunk must be enumerated to its end,
            // once, before the outer loop asks for the next chunk; otherwise the next chunk starts
            // one element after the previous head. The enumerator is disposed when the outer
            // enumeration ends.
            using (var enumer = source.GetEnumerator())
            {
                // Trace for 1..5 with len 2: the head is 1, and the chunk yields 1 and pulls 2.
                // The next head is 3, giving 3 and 4. The last head is 5, and the chunk ends when
                // MoveNext fails, giving [1,2],[3,4],[5].
                while (enumer.MoveNext())
                    yield return Take(enumer.Current, enumer, len);
            }
        }

        /// <summary>
        /// The head has already been read by Split. Further items come from the shared enumerator
        /// until len items have been yielded or the source ends.
        /// </summary>
        private static IEnumerable<T> Take<T>(T head, IEnumerator<T> tail, int len)
        {
            while (true)
            {
                yield return head;
                // Decrementing before MoveNext stops a full chunk without advancing the
                // enumerator, so Split's next MoveNext reads the next chunk's first item. With len
                // 1, each chunk is just its head.
                if (--len == 0 || !tail.MoveNext())
                    yield break;
                head = tail.Current;
            }
        }
    }
}
