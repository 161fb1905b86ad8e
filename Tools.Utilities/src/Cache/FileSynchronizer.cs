/*
 * Holds a value loaded from a file by a caller-supplied function that receives the FileInfo. When
 * the FileChecker's Check fires during a read, the reload runs in the background and that read
 * returns the previous value; setting Data stores a value directly through Sync.
 */
using log4net;
using Tools.Utilities.Checker;
using System;
using System.IO;

namespace Tools.Utilities.Cache
{
    internal class FileSynchronizer : Synchronizer
    {
        #region Private Fields

        Func<FileInfo, object> create;
        FileChecker checker;
        object data;

        #endregion Private Fields

        #region Public Constructors

        public FileSynchronizer(FileInfo file, Func<FileInfo, object> create)
        {
            this.create = create;
            checker = new FileChecker(file);
            checker.Sync(f => data = create(f));
        }

        #endregion Public Constructors

        #region Public Properties

        public override object Data
        {
            get
            {
                checker.Check(f => Async(() => data = create(f)));
                return data;
            }
            set => checker.Sync(() => data = value);
        }

        #endregion Public Properties
    }
}
