/*
 * Contract for a disposable store mapping long keys to long values, with single and batch adds
 * that return ints, lookup, deletion, an indexer, Flush and Clear.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using Tools.Utilities.Util;

namespace Tools.Utilities.ObjectDictionary
{
    public interface IHashLog : IDisposable
    {
        int Count { get; }
        int Add(long key, long value);
        int[] Add(params KeyValuePair<long, long>[] objects);
        bool Delete(long key);
        bool ContainsKey(long key);
        bool TryGetValue(long key, out long value);
        long this[long key] { get; set; }
        void Flush();
        void Clear();
    }
}
