/*
 * Runs a delegate synchronously on a new single-threaded-apartment thread and rethrows any
 * exception on the calling thread. The generic overload wraps its function in the void one and
 * carries the result back through a captured variable.
 */
using log4net;
using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Tools.Utilities
{
    public static class StaUtil
    {
        static readonly ILog log = LogManager.GetLogger(typeof(StaUtil));

        public static void CallSta(Action action)
        {
            Exception exception = null;
            var staThread = new Thread(() =>
            {
                // An exception thrown here is passed back to the caller of CallSta.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });
            staThread.SetApartmentState(ApartmentState.STA);
            staThread.Start();
            // Join blocks the caller until the thread ends, so exception and retval are set before
            // they are read.
            staThread.Join();
            // ExceptionDispatchInfo keeps the original stack trace when rethrowing.
            if (exception != null) ExceptionDispatchInfo.Capture(exception).Throw();
        }

        public static T CallSta<T>(Func<T> func)
        {
            T retval = default(T);
            CallSta(() =>
            {
                retval = func();
            });
            return retval;
        }
    }
}
