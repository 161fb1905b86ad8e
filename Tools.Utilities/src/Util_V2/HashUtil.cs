/*
 * Computes hash codes: a rotate-and-XOR hash over bytes, and a multiply-then-XOR fold over hash
 * codes, which the object overloads feed with null objects counted as 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tools.Utilities.Util_V2
{
    public static class HashUtil
    {
        public static int GetHashCode(byte[] bytes)
        {
            uint hash = 0;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // Rotates left 23 bits, then XORs in the byte. {1, 2} gives 1, then 0x00800002,
                // and an empty array gives 0.
                hash = (hash << 23 | hash >> 9) ^ bytes[i];
            }
            return (int)hash;
        }

        public static int GetHashCode(IEnumerable<int> hashCodes)
        {
            var hash = -2128831035;
            foreach (var code in hashCodes)
            {
                // Overflow wraps in the default unchecked context, and an empty sequence returns
                // the starting value.
                hash = hash * 16777619 ^ code;
            }
            return hash;
        }

        public static int GetHashCode(IEnumerable<object> objects)
        {
            return GetHashCode(objects.Select(o => o?.GetHashCode() ?? 0));
        }

        public static int GetHashCode(params object[] objects)
        {
            // The cast selects the IEnumerable<object> overload instead of recursing into this
            // one.
            return GetHashCode((IEnumerable<object>)objects);
        }
    }
}
