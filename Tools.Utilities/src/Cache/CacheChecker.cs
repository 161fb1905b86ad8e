/*
 * Tracks expiry for one cache entry and holds its value in a synchronizer, chosen by constructor:
 * a factory that refreshes, a file loader or a fixed value. Expiry comes from the Check inherited
 * from ElapsedChecker, through the callback in IsExpired. CacheController reads IsExpired to evict
 * entries and Data to serve them, and setting Data clears the expired flag.
 */
using log4net;
using Tools.Utilities.Checker;
using System;
using System.IO;

namespace Tools.Utilities.Cache
{
    internal class CacheChecker : ElapsedChecker
    {
        #region Private Fields

        ISynchronizer synchronizer;
        volatile bool isExpired = false;

        #endregion Private Fields

        #region Private Constructors

        /// <summary>
        /// Runs before each public constructor body, so Check(null) happens while synchronizer is
        /// still null.
        /// </summary>
        CacheChecker(uint diffSeconds = 999) : base(diffSeconds)
        {
            Check(null);
        }

        #endregion Private Constructors

        #region Public Constructors

        public CacheChecker(Func<object> create, uint diffSeconds = 999) : this(diffSeconds)
        {
            synchronizer = new ElapsedSynchronizer(create, diffSeconds);
        }

        public CacheChecker(FileInfo file, Func<FileInfo, object> create, uint diffSeconds = 999) : this(diffSeconds)
        {
            synchronizer = new FileSynchronizer(file, create);
        }

        public CacheChecker(object data, uint diffSeconds = 999) : this(diffSeconds)
        {
            synchronizer = new StaticSynchronizer() { Data = data };
        }

        #endregion Public Constructors

        #region Public Properties

        public object Data
        {
            get
            {
                Check(null);
                return synchronizer.Data;
            }
            set
            {
                synchronizer.Data = value;
                isExpired = false;
            }
        }

        /// <summary>
        /// Once the callback fires, the flag stays true, so later reads skip Check until Data is
        /// set again.
        /// </summary>
        public bool IsExpired =>
            isExpired ||
            Check(() => isExpired = true);

        #endregion Public Properties
    }
}
