/*
 * Contract for a disposable store mapping long keys to objects of type T, with single and batch
 * adds, lookup, deletion, an indexer, Flush and Clear.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Tools.Utilities.Util;

namespace Tools.Utilities.ObjectDictionary
{
    public interface IObjectDictionary<T> : IDisposable
    {
        int Count { get; }
        int Add(long key, T obj);
        int[] Add(KeyValuePair<long, T>[] objects);
        bool Delete(long key);
        bool ContainsKey(long key);
        bool TryGetValue(long key, out T obj);
        T this[long key] { get; set; }
        void Flush();
        void Clear();
    }
}
