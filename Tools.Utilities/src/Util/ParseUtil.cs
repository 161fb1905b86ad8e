using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Tools.Utilities.Util
{
    /// <summary>
    /// Utility class for parsing operations.
    /// </summary>
    public static class ParseUtil
    {
        /// <summary>
        /// Determines whether the specified type is a simple type.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns><c>true</c> if the type is a simple type; otherwise, <c>false</c>.</returns>
        private static bool IsSimpleType(Type type)
        {
            // Enum in this list matches only the System.Enum type itself. Concrete enums pass the
            // TypeCode check, because it reports their underlying integer type.
            return
                type.IsPrimitive ||
                new Type[] {
                    typeof(Enum),
                    typeof(String),
                    typeof(Decimal),
                    typeof(DateTime),
                    typeof(DateTimeOffset),
                    typeof(TimeSpan),
                    typeof(Guid)
                }.Contains(type) ||
                Type.GetTypeCode(type) != TypeCode.Object ||
                (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>) && IsSimpleType(type.GetGenericArguments()[0]))
                ;
        }

        /// <summary>
        /// Gets key-value pairs for the specified type.
        /// </summary>
        /// <param name="type">The type to get key-value pairs for.</param>
        /// <param name="obj">The object to get key-value pairs from.</param>
        /// <returns>An enumerable containing key-value pairs.</returns>
        public static IEnumerable<KeyValuePair<string, object>> GetKeyVals(this Type type, object obj = null)
        {
            // Type.Namespace is null for types in the global namespace, so StartsWith would throw
            // there. With no object, only static properties are read; indexers are skipped.
            foreach (var p in (obj != null ? type.GetProperties(BindingFlags.Public | BindingFlags.Instance) : type.GetProperties(BindingFlags.Public | BindingFlags.Static))
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && !p.PropertyType.Namespace.StartsWith("System.Data.")))
            {
                var value = p.GetValue(obj, null);
                if (IsSimpleType(p.PropertyType))
                    yield return new KeyValuePair<string, object>($"{type.Name}.{p.Name}", value);
                else
                {
                    // Complex values are flattened one level, and only when they are key/value
                    // sequences; other complex values are skipped.
                    if (value is IEnumerable<KeyValuePair<string, object>> dict)
                    {
                        foreach (var pair in dict)
                            yield return new KeyValuePair<string, object>($"{type.Name}.{p.Name}.{pair.Key}", pair.Value);
                    }
                    else if (value is IEnumerable<KeyValuePair<string, string>> strDict)
                    {
                        foreach (var pair in strDict)
                            yield return new KeyValuePair<string, object>($"{type.Name}.{p.Name}.{pair.Key}", pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets key-value pairs for the specified objects.
        /// </summary>
        /// <param name="objects">Array of objects to get key-value pairs from.</param>
        /// <returns>An enumerable containing key-value pairs.</returns>
        public static IEnumerable<KeyValuePair<string, object>> GetKeyVals(this object[] objects)
        {
            // Null entries are skipped. Dictionaries keep their own keys; other objects get keys
            // prefixed with their type name, as in Order.Number.
            return objects.Where(o => o != null).SelectMany(o =>
            {
                if (o is IEnumerable<KeyValuePair<string, object>> dict) return dict;
                else if (o is IEnumerable<KeyValuePair<string, string>> strDict) return strDict.Select(k => new KeyValuePair<string, object>(k.Key, k.Value));
                else return GetKeyVals(o.GetType(), o);
            });
        }

        /// <summary>
        /// Replaces key-value pairs in a given text with corresponding values.
        /// </summary>
        /// <param name="text">The text containing key-value pairs to be replaced.</param>
        /// <param name="keyVals">The key-value pairs to be replaced in the text.</param>
        /// <returns>The text with key-value pairs replaced.</returns>
        public static string ReplaceKeyValues(string text, IEnumerable<KeyValuePair<string, object>> keyVals)
        {
            if (text != null)
            {
                string tmpText;

                // Repeats until a full pass makes no change, so placeholders that a replaced value
                // brings in also get filled. A value that contains its own placeholder would
                // repeat forever.
                do
                {
                    tmpText = text;

                    // Returns early once no {$ is left; unmatched placeholders stay in the text as
                    // they are.
                    foreach (var p in keyVals)
                        if (text.Contains("{$")) text = text.Replace("{$" + p.Key + "}", p.Value?.ToString() ?? "");
                        else return text;

                } while (text != tmpText);
            }

            return text;
        }
    }
}
