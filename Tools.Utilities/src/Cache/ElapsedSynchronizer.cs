/*
 * Holds a value produced by a factory, filled at construction through the checker's Sync. When
 * Check invokes its callback during a read, the factory runs in the background and that read still
 * returns the current value, so the new one shows up on a later read.
 */
using log4net;
using Tools.Utilities.Checker;
using System;

namespace Tools.Utilities.Cache
{
    internal class ElapsedSynchronizer : Synchronizer
    {
        #region Private Fields

        Func<object> create;
        ElapsedChecker checker;
        object data;

        #endregion Private Fields

        #region Public Constructors

        public ElapsedSynchronizer(Func<object> create, uint diffSeconds = 999)
        {
            this.create = create;
            checker = new ElapsedChecker(diffSeconds);
            checker.Sync(() => data = create());
        }

        #endregion Public Constructors

        #region Public Properties

        public override object Data
        {
            get
            {
                checker.Check(() => Async(() => data = create()));
                return data;
            }
            set => checker.Sync(() => data = value);
        }

        #endregion Public Properties
    }
}
