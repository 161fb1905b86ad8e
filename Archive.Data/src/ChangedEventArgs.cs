/*
 * Carries the stream a Store hands to the handlers of its Changed event.
 */
using System;
using System.IO;

namespace Archive.Data
{
    public class ChangedEventArgs : EventArgs
    {
        public System.IO.Stream Str { get; private set; }

        public ChangedEventArgs(Stream str)
        {
            this.Str = str;
        }
    }
}
