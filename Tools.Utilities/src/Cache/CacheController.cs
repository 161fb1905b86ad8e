/*
 * Keeps a process-wide keyed cache of CacheChecker entries in a concurrent dictionary, reached
 * only through the lazily created Instance. Creating that instance starts a long-running loop that
 * evicts expired entries every interval milliseconds. The read and add methods also evict an
 * expired entry on touch through GetActiveChecker, so a timed-out key counts as absent before the
 * loop reaches it.
 */
using log4net;
using Tools.Utilities.Async;
using Tools.Utilities.LinqExtensions_V2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Tools.Utilities.Cache
{
    public class CacheController : Controller, ICacheController
    {
        #region Private Fields

        static readonly ILog log = LogManager.GetLogger(typeof(CacheController));

        static ICacheController instance = null;
        /// <summary>
        /// Milliseconds between sweeps (99999 is about 100 seconds); it is public and static, so a
        /// change applies from the next wait.
        /// </summary>
        public static int interval = 99999;
        static readonly object lockObj = new object();

        ConcurrentDictionary<string, CacheChecker> checkers = new ConcurrentDictionary<string, CacheChecker>();

        #endregion Private Fields

        #region Private Constructors

        CacheController() : base(CancellationToken.None)
        {
            tasks.Add(Task.Factory.StartNew(ExpireLoop, TaskCreationOptions.LongRunning));
        }

        #endregion Private Constructors

        #region Public Properties

        public static ICacheController Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }
                // The lock ensures only one instance, and so one expiry loop, is created when
                // several threads arrive together.
                lock (lockObj)
                {
                    return instance = instance ?? new CacheController();
                }
            }
        }
        #endregion Public Properties

        void ExpireLoop()
        {
            while (true)
            {
                try
                {
                    // WaitOne returns true when the token is cancelled, so the loop ends on stop
                    // or cancellation and otherwise sleeps the full interval.
                    if (stopping || cts.Token.WaitHandle.WaitOne(interval))
                    { break; }
                    // Expired entries are listed before removal. The pair-based Remove deletes a
                    // key only while it still maps to an equal checker, so an entry replaced in
                    // the meantime survives.
                    checkers
                        .Where(k => k.Value.IsExpired)
                        .ToList()
                        .ForEach(k =>
                        {
                            log.DebugFormat("Expired: {0}", k.Key);
                            ((ICollection<KeyValuePair<string, CacheChecker>>)checkers).Remove(k);
                        });
                    log.InfoFormat("{0} object(s) in cache", checkers.Count);
                }
                catch (Exception e)
                {
                    log.Error("ExpireLoop error", e);
                }
            }
        }

        public int Count => checkers.Count;

        /// <summary>
        /// Returns the checker only while it is unexpired; an expired one is removed on the spot
        /// and null returned, which frees the key for the add methods.
        /// </summary>
        CacheChecker GetActiveChecker(string key)
        {
            if (checkers.TryGetValue(key, out CacheChecker checker))
            {
                if (checker.IsExpired)
                {
                    ((ICollection<KeyValuePair<string, CacheChecker>>)checkers).Remove(new KeyValuePair<string, CacheChecker>(key, checker));
                }
                else return checker;
            }
            return null;
        }

        /// <summary>
        /// A missing or expired key gives default(T); a stored value of another type throws on the
        /// cast.
        /// </summary>
        public T Get<T>(string key) =>
            GetActiveChecker(key) is CacheChecker checker ?
                (T)checker.Data :
                default;

        /// <summary>
        /// Matches the exact runtime type, so subclasses and null values are left out; the query is
        /// lazy and skips expired entries without removing them.
        /// </summary>
        public IEnumerable<KeyValuePair<string, T>> GetOfType<T>()
        {
            Type type = typeof(T);
            return checkers
                .Where(k =>
                    !k.Value.IsExpired &&
                    k.Value.Data?.GetType() == type)
                .Select(k => new KeyValuePair<string, T>(k.Key, (T)k.Value.Data));
        }

        /// <summary>
        /// False if the key holds a live entry, or if another thread adds the key between the check
        /// and the add.
        /// </summary>
        public bool TryAdd<T>(string key, T data, uint diffSeconds = 999) =>
            GetActiveChecker(key) == null && checkers.TryAdd(key, new CacheChecker(data, diffSeconds));

        public bool TryUpdate<T>(string key, T data)
        {
            // Does not test expiry; setting Data clears the entry's expired flag.
            if (checkers.TryGetValue(key, out CacheChecker checker))
            {
                checker.Data = data;
                return true;
            }
            return false;
        }

        public T TryDelete<T>(string key) =>
            checkers.TryRemove(key, out CacheChecker checker) ?
                (T)checker.Data :
                default;

        /// <summary>
        /// ConcurrentDictionary.GetOrAdd may run its factory more than once under contention, so
        /// extra CacheCheckers can be built, though only one is stored.
        /// </summary>
        public T GetOrAdd<T>(string key, Func<T> create, uint diffSeconds = 999) =>
            (T)(GetActiveChecker(key) ?? checkers.GetOrAdd(key, _ => new CacheChecker(() => create(), diffSeconds))).Data;

        public T GetOrAdd<T>(string key, FileInfo file, Func<FileInfo, T> create, uint diffSeconds = 999) =>
            (T)(GetActiveChecker(key) ?? checkers.GetOrAdd(key, _ => new CacheChecker(file, f => create(f), diffSeconds))).Data;

        public T GetOrAdd<T>(string key, T data, uint diffSeconds = 999) =>
            (T)(GetActiveChecker(key) ?? checkers.GetOrAdd(key, _ => new CacheChecker(data, diffSeconds))).Data;

        /// <summary>
        /// A new CacheChecker is built even when the key exists; on update the existing checker is
        /// kept and diffSeconds is ignored.
        /// </summary>
        public T AddOrUpdate<T>(string key, T data, uint diffSeconds = 999) =>
            (T)checkers.AddOrUpdate(key, new CacheChecker(data, diffSeconds), (_, c) => { c.Data = data; return c; }).Data;
    }
}
