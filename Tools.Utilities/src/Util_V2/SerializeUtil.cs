/*
 * Turns a Json.NET token tree into plain .NET values, recursing through objects and arrays, so
 * that callers work with dictionaries, arrays and primitives instead of JToken.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Tools.Utilities.LinqExtensions_V2;
using System;

namespace Tools.Utilities.Util_V2
{
    public static class SerializeUtil
    {
        /// <summary>
        /// Combines compiled, case-insensitive and culture-invariant matching.
        /// </summary>
        public const RegexOptions defaultRegexOptions = RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        public static object GetObject(JToken jToken)
        {
            try
            {
                switch (jToken.Type)
                {
                    case JTokenType.Object:
                        // Each property value is converted recursively, and the ToStringDictionary
                        // extension builds the dictionary.
                        return ((IEnumerable<KeyValuePair<string, JToken>>)jToken).ToStringDictionary(kv => kv.Key, kv => GetObject(kv.Value), false);
                    case JTokenType.Array:
                        // Arrays become object[], with each element converted by the same rules.
                        return jToken.ToArray().Select(t => GetObject(t)).ToArray();
                    case JTokenType.Integer:
                        // Every JSON integer comes back as long and every float as double.
                        return jToken.ToObject<long>();
                    case JTokenType.Float:
                        return jToken.ToObject<double>();
                    case JTokenType.String:
                        return jToken.ToObject<string>();
                    case JTokenType.Boolean:
                        return jToken.ToObject<bool>();
                    case JTokenType.Date:
                        return jToken.ToObject<DateTime>();
                    case JTokenType.Guid:
                        return jToken.ToObject<Guid>();
                    case JTokenType.Uri:
                        return jToken.ToObject<Uri>();
                    default:
                        // Null, undefined and any other token kind fall back to the token's text.
                        return jToken.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null jToken, is returned as the exception text in place
                // of the value rather than thrown, so callers see it only in the data.
                return ex.ToString();
            }
        }
    }
}
