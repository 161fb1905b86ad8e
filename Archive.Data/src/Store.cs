/*
 * Base for stores that hold an optional stream; subclasses call RaiseChanged to notify Changed
 * subscribers, passing that stream in ChangedEventArgs.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Web;
using Ionic.Zip;
using Tools.Utilities.Util;

namespace Archive.Data
{
    public abstract class Store : IStore
    {
        protected Stream str;

        public Store(Stream str = null)
        {
            this.str = str;
        }

        protected void RaiseChanged()
        {
            if (Changed != null)
            {
                Changed(this, new ChangedEventArgs(str));
            }
        }

        public event EventHandler<ChangedEventArgs> Changed;
    }
}
