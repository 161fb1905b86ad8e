/*
 * Contract for a stoppable, disposable cache keyed by strings that holds values of any type. The
 * adding and get-or-add calls take a diffSeconds value defaulting to 999, and the file overload
 * passes the FileInfo to its factory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using System.IO;

using Tools.Utilities.Async;
using Tools.Utilities.Util;

namespace Tools.Utilities.Cache
{
    public interface ICacheController : IController
    {
        int Count { get; }
        T Get<T>(string key);
        IEnumerable<KeyValuePair<string, T>> GetOfType<T>();
        bool TryAdd<T>(string key, T data, uint diffSeconds = 999);
        bool TryUpdate<T>(string key, T data);
        T TryDelete<T>(string key);
        T GetOrAdd<T>(string key, Func<T> create, uint diffSeconds = 999);
        T GetOrAdd<T>(string key, FileInfo file, Func<FileInfo, T> create, uint diffSeconds = 999);
        T GetOrAdd<T>(string key, T data, uint diffSeconds = 999);
        T AddOrUpdate<T>(string key, T data, uint diffSeconds = 999);
    }
}
