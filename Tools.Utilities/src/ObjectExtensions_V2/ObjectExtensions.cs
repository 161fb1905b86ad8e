/*
 * Extension methods for loose comparisons and for reading values of unknown type without throwing.
 * Conversions use the invariant culture, and failures are logged at Info level and replaced by
 * null or a default value.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Tools.Utilities.ObjectExtensions_V2
{
    public static class ObjectExtensions
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ObjectExtensions));

        public static bool IsNullOrEquals(this object objA, object objB)
        {
            // A null on either side counts as a match.
            return objA == null || objB == null ? true : Object.Equals(objA, objB);
        }

        public static bool IsDefault<T>(this T obj)
        {
            // Both null for reference types and the zero-like default for value types count as
            // default.
            return EqualityComparer<T>.Default.Equals(obj, default(T));
        }

        public static IEnumerable<T> Yield<T>(this T obj)
        {
            yield return obj;
        }

        public static IEnumerable<T> Yield<T>(this T obj, int count)
        {
            // Enumerable.Repeat throws for a negative count.
            return Enumerable.Repeat(obj, count);
        }

        public static string SafeGetValueString(this object value)
        {
            if (value is string)
                return (string)value;

            try
            {
                // The invariant culture keeps the output independent of the thread's culture, so
                // 1.5 becomes "1.5" and not "1,5".
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                log.Info(new { SafeGetValueString = "SafeGetValueString error", value }, ex);
            }

            return null;
        }

        public static string SafeGetValueString(this IList<object> list, int index)
        {
            // A null list makes list?.Count null and the comparison false, so the result is null,
            // as it is for an index out of range.
            if (index > -1 && index < list?.Count)
                return list[index].SafeGetValueString();

            return null;
        }

        public static T SafeGetValue<T>(this object value, T defaultValue = default(T))
        {
            if (value != null)
            {
                if (value is T)
                    return (T)value;

                try
                {
                    // For example, "42" with T as int gives 42. A value that cannot be converted,
                    // or a null value, gives defaultValue.
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    log.Info(new { SafeGetValue = "SafeGetValue error", value, Type = typeof(T) }, ex);
                }
            }

            return defaultValue;
        }

        public static T SafeGetValue<T>(this IList<object> list, int index, T defaultValue = default(T))
        {
            if (index > -1 && index < list?.Count)
                return list[index].SafeGetValue(defaultValue);

            return defaultValue;
        }
    }
}
