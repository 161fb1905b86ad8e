/*
 * Collects directory paths reported under root paths, each stamped with the UTC time of its latest
 * report. Directories that have had no new report for a full interval are handed to a batch job,
 * which touches them and can write their full names to text files. Start creates the shared
 * instance, whose timer drives the batches, and GetCallback gives callers a delegate that feeds
 * Add. The timer tick and Stop both pass their work to Process, which uses the inCall flag to let
 * one batch run at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Threading;
using log4net;
using log4net.Util;
using Tools.Utilities.Util;

namespace Tools.Utilities.FileHandling {
    public class DirectoryCache : ICollection<KeyValuePair<string, string>> {
        private static readonly ILog log = LogManager.GetLogger(typeof(DirectoryCache));
        /// <summary>
        /// Replaced by each Start call and null until the first one; while it is null, GetCallback
        /// returns null.
        /// </summary>
        private static DirectoryCache instance = null;

        public static DirectoryCache Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// interval is in seconds and serves as both the timer period and the quiet time a path
        /// needs before it is processed.
        /// </summary>
        public static DirectoryCache Start(double interval, string exportPath = null, Action<Action<CancellationToken>> workItemScheduler = null) {
            instance = new DirectoryCache(interval, exportPath, workItemScheduler);
            return instance;
        }

        /// <summary>
        /// Returns null when there is no instance or both roots are blank. Otherwise the delegate
        /// records path under rootPath and oldPath under oldRootPath, skips any pair with a blank
        /// member, and returns true.
        /// </summary>
        public static Func<string, string, bool> GetCallback(string rootPath, string oldRootPath = null) {
            return instance != null && (!string.IsNullOrWhiteSpace(rootPath) || !string.IsNullOrWhiteSpace(oldRootPath)) ? (Func<string, string, bool>)((path, oldPath) => {
                if (!string.IsNullOrWhiteSpace(path) && !string.IsNullOrWhiteSpace(rootPath)) {
                    instance.Add(new KeyValuePair<string, string>(rootPath, path));
                }
                if (!string.IsNullOrWhiteSpace(oldPath) && !string.IsNullOrWhiteSpace(oldRootPath)) {
                    instance.Add(new KeyValuePair<string, string>(oldRootPath, oldPath));
                }
                return true;
            }) : null;
        }

        private System.Threading.Timer Timer;
        /// <summary>
        /// Maps each root path to its directory paths and the UTC time of their last Add; both
        /// levels ignore case, so paths that differ only in case share one entry.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, DateTime>> rootPathDirectoryDateDict = new ConcurrentDictionary<string, ConcurrentDictionary<string, DateTime>>(StringComparer.OrdinalIgnoreCase);
        private Action<Action<CancellationToken>> workItemScheduler;
        private string exportPath;
        private volatile bool inCall;
        /// <summary>
        /// Created by Stop and set at the end of each batch so that Stop can wait. Once it is set,
        /// a running batch takes no further root groups.
        /// </summary>
        private volatile ManualResetEventSlim resetEvent;

        private DirectoryCache(double interval, string exportPath = null, Action<Action<CancellationToken>> workItemScheduler = null) {
            this.exportPath = exportPath;
            // The default scheduler runs the work inline, on the timer's thread.
            this.workItemScheduler = workItemScheduler ?? (a => { a(CancellationToken.None); });
            Timer = new System.Threading.Timer((_) => {
                log.InfoFormat("Elapsed (inCall: {0})", inCall);
                if (inCall) {
                    return;
                }
                // Example with interval 60: a path added at 10 s is skipped by the tick at 60 s
                // (cutoff 0 s) and taken by the tick at 120 s (cutoff 60 s), so a path waits
                // between one and two intervals.
                var date = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(interval));
                // Oldest first, so TakeWhile stops at the first entry that is still too recent;
                // roots with nothing due are dropped.
                var paths = rootPathDirectoryDateDict.Select(k => new KeyValuePair<string, List<string>>(k.Key, k.Value.OrderBy(e => e.Value).TakeWhile(e => e.Value < date).Select(e => e.Key).ToList())).Where(k => (k.Value.Count > 0)).ToList();
                if (paths.Count > 0) {
                    Process(paths);
                }
            });
            Timer.Change(TimeSpan.Zero, TimeSpan.FromSeconds(interval));
        }

        /// <summary>
        /// inCall is checked outside the lock and again inside it, so of two concurrent callers
        /// only one schedules a batch. The other returns, and its paths stay in the dictionary for
        /// a later tick or Stop.
        /// </summary>
        private void Process(IList<KeyValuePair<string, List<string>>> paths) {
            if (inCall) {
                return;
            }
            lock (this) {
                if (inCall) {
                    return;
                }
                inCall = true;
            }
            workItemScheduler(a => {
                try {
                    // Each path is removed before it is handled. If another batch already removed
                    // it, TryRemove fails and the path is dropped, so no directory is handled
                    // twice.
                    var directories = paths.TakeWhile(_ => (resetEvent?.IsSet != true)).Select(k => new KeyValuePair<string, List<DirectoryInfo>>(k.Key, k.Value.Select(d => rootPathDirectoryDateDict[k.Key].TryRemove(d, out DateTime _) ? new DirectoryInfo(d) : null).Where(d => (d != null)).ToList())).Where(k => (k.Value.Count > 0)).ToList();
                    if (directories.Count > 0) {
                        directories.ForEach(k => {
                            k.Value.Cast<FileSystemInfo>().Touch(k.Key);
                        });
                        if (!string.IsNullOrWhiteSpace(exportPath)) {
                            var dateStr = DateTime.UtcNow.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                            Directory.CreateDirectory(exportPath);
                            directories.ForEach(k => {
                                // Writes one file per root, named from an id of the root, the UTC
                                // time to the second and a further id, and holding the full names
                                // joined by CRLF.
                                var file = new FileInfo(PathUtil.GetChildPath(exportPath, $"directories_{IdUtil.GetId(k.Key)}_{dateStr}_{IdUtil.GetId()}.txt"));
                                log.InfoFormat("Exporting paths in {0} to: {1}", k.Key, file);
                                FileUtil.TryWriteAllText(file, string.Join("\r\n", k.Value.Select(d => d.FullName)));
                            });
                        }
                    }
                } catch (Exception e) {
                    log.Error("Elapsed error", e);
                } finally {
                    inCall = false;
                    lock (this) {
                        resetEvent?.Set();
                    }
                }
            });
        }

        /// <summary>
        /// Disables the timer and waits up to 9999 ms for a running batch, then resets the event so
        /// that the final batch is not cut short. If inCall is still set after the wait, Process
        /// returns at once.
        /// </summary>
        public void Stop() {
            Timer.Change(-1, -1);
            resetEvent = new ManualResetEventSlim();
            if (inCall) {
                resetEvent.Wait(9999);
                resetEvent.Reset();
            }
            // Unlike the timer tick, this takes every recorded path regardless of age, oldest
            // first.
            var paths = rootPathDirectoryDateDict.Select(k => new KeyValuePair<string, List<string>>(k.Key, k.Value.OrderBy(e => e.Value).Select(e => e.Key).ToList())).Where(k => (k.Value.Count > 0)).ToList();
            if (paths.Count > 0) {
                Process(paths);
            }
        }

        public int Count {
            get {
                throw new NotImplementedException();
            }
        }

        public bool IsReadOnly {
            get {
                throw new NotImplementedException();
            }
        }

        public void Add(KeyValuePair<string, string> item) {
            log.DebugFormat("Adding {0}: {1}", item.Key, item.Value);
            // Overwriting the timestamp means that repeated reports of a path keep postponing its
            // processing.
            rootPathDirectoryDateDict.GetOrAdd(item.Key, k => new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase))[item.Value] = DateTime.UtcNow;
        }

        public void Clear() {
            throw new NotImplementedException();
        }

        public bool Contains(KeyValuePair<string, string> item) {
            throw new NotImplementedException();
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex) {
            throw new NotImplementedException();
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() {
            throw new NotImplementedException();
        }

        public bool Remove(KeyValuePair<string, string> item) {
            throw new NotImplementedException();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            throw new NotImplementedException();
        }
    }
}
