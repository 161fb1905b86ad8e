/*
 * Gives shortcuts for sequences of default(T), built with the Yield extension, and for an empty
 * sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Tools.Utilities.ObjectExtensions_V2;

namespace Tools.Utilities.Util_V2
{
    public static class LinqUtil
    {
        public static IEnumerable<T> YieldDefault<T>() => default(T).Yield();

        /// <summary>
        /// A call with no argument binds to the parameterless overload, not to this one.
        /// </summary>
        public static IEnumerable<T> YieldDefault<T>(int count = 1) => default(T).Yield(count);

        public static IEnumerable<T> YieldBreak<T>() => Enumerable.Empty<T>();
    }
}
