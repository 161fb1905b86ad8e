/*
 * Gives derived synchronizers an Async helper that runs an action through delegate BeginInvoke; a
 * failing background refresh is logged rather than thrown to the reader.
 */
using log4net;
using System;
using System.Runtime.Remoting.Messaging;

namespace Tools.Utilities.Cache
{
    internal abstract class Synchronizer : ISynchronizer
    {
        private delegate void AsyncDelegate();

        static readonly ILog log = LogManager.GetLogger(typeof(Synchronizer));

        /// <summary>
        /// EndInvoke completes the background call and rethrows any exception from it, which is
        /// only logged here.
        /// </summary>
        private static void AsyncCallback(IAsyncResult ar)
        {
            var asyncR = (AsyncResult)ar;
            var del = (AsyncDelegate)asyncR.AsyncDelegate;
            try
            {
                del.EndInvoke(ar);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        protected static void Async(Action action)
        {
            var del = new AsyncDelegate(action);
            // BeginInvoke queues the action and returns at once, and the caller gets no completion
            // signal.
            del.BeginInvoke(AsyncCallback, null);
        }

        public abstract object Data { get; set; }
    }
}
