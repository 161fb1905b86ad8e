/*
 * Three constructors below pick an ordinal string comparer for a concurrent dictionary. Keys
 * compare case-insensitively only when ignoreCase is true. Seeding from a collection whose keys
 * clash under that comparer throws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Tools.Utilities.StringDictionary_V2
{
    public class ConcurrentStringDictionary<TValue> : ConcurrentDictionary<string,TValue> 
    {
        public ConcurrentStringDictionary(bool ignoreCase = false) : base(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }

        public ConcurrentStringDictionary(IEnumerable<KeyValuePair<string, TValue>> collection, bool ignoreCase = false) : base(collection, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }
    }
}
