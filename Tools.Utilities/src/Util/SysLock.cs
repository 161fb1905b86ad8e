/*
 * Holds one named system mutex per id, trying each once without waiting at construction. IsLocked
 * is true only while every mutex is held. TryLock retries those not yet held. Release lets go of
 * held mutexes, and Dispose also closes them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using IO = System.IO;

namespace Tools.Utilities.Util
{
    public class SysLock : IDisposable
    {
        public bool IsLocked => lockedDict.Values.All(v => v);

        private Dictionary<Mutex, bool> lockedDict;

        public SysLock(params string[] ids)
        {
            // Backslashes are replaced because Windows reads them in kernel object names as
            // namespace separators. Ids longer than 255 characters are passed through IdUtil.GetId
            // instead.
            lockedDict =
                ids.Select(i => new Mutex(false, "_at_:" + (i.Length > byte.MaxValue ? IdUtil.GetId(i) : i.Replace('\\', '/'))))
                .ToDictionary(m => m, m => m.WaitOne(0, false));
        }

        /// <summary>
        /// Upper-casing full paths makes "C:\a" and "c:\A" map to the same mutex.
        /// </summary>
        public SysLock(params IO.FileSystemInfo[] fsInfos) :
            this(fsInfos.Select(i => i.FullName.ToUpper()).ToArray())
        { }

        public bool TryLock()
        {
            // Stops at the first failure but keeps any mutexes it already acquired.
            foreach (KeyValuePair<Mutex, bool> kv in lockedDict.Where(k => !k.Value).ToList())
            {
                if (!kv.Key.WaitOne(0, false)) return false;

                lockedDict[kv.Key] = true;
            }

            return true;
        }

        private void Release(bool dispose)
        {
            // Release(false) touches only held mutexes; Dispose visits all of them, releasing the
            // held ones before closing each.
            foreach (KeyValuePair<Mutex, bool> kv in lockedDict.Where(k => k.Value || dispose).ToList())
            {
                if (kv.Value) kv.Key.ReleaseMutex();
                if (dispose)
                    kv.Key.Dispose();
                else
                    lockedDict[kv.Key] = false;
            }
        }

        public void Release() => Release(false);

        public void Dispose() => Release(true);
    }
}
