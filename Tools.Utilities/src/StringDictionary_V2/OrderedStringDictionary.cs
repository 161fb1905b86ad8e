/*
 * Three dictionary subclasses whose constructors pick an ordinal string comparer, case-insensitive
 * when ignoreCase is true. Copy constructors throw when two source keys become equal under that
 * comparer, for example "Key" and "KEY" with ignoreCase set.
 */
using System;
using System.Collections.Generic;

namespace Tools.Utilities.StringDictionary_V2
{
    /// <summary>
    /// Enumeration order is simply that of the Dictionary base; nothing here adds ordering.
    /// </summary>
    public class OrderedStringDictionary<TValue> : Dictionary<string, TValue> 
    {
        public OrderedStringDictionary(bool ignoreCase = false) : base(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }

        public OrderedStringDictionary(IDictionary<string, TValue> dictionary, bool ignoreCase = false) : base(dictionary, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }
    }

    /// <summary>
    /// Keys enumerate in ordinal comparer order; with ignoreCase the comparison ignores case, so
    /// "b" and "B" are one key.
    /// </summary>
    public class SortedStringDictionary<TValue> : SortedDictionary<string, TValue>
    {
        public SortedStringDictionary(bool ignoreCase = false) : base(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }

        public SortedStringDictionary(IDictionary<string, TValue> dictionary, bool ignoreCase = false) : base(dictionary, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }
    }

    public class StringDictionary<TValue> : Dictionary<string, TValue> 
    {
        public StringDictionary(bool ignoreCase = false) : base(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }
        public StringDictionary(int capacity, bool ignoreCase = false) : base(capacity, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }
        public StringDictionary(IDictionary<string, TValue> dictionary, bool ignoreCase = false) : base(dictionary, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }
    }
}
