/*
 * A HashSet of strings with an ordinal comparer, case-insensitive on request. Seeding from a
 * collection quietly merges entries that compare equal.
 */
using System;
using System.Collections.Generic;

namespace Tools.Utilities.StringHashSet_V2
{
    public class StringHashSet : HashSet<string>
    {
        public StringHashSet(bool ignoreCase = false) : base(ignoreCase? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }

        public StringHashSet(IEnumerable<string> collection, bool ignoreCase = false) : base(collection, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal) { }
    }
}
