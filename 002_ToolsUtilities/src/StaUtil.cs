using log4net;
using System;
using System.Threading;

namespace Tools.Utilities
{
    public static class StaUtil
    {
        static readonly ILog log = LogManager.GetLogger(typeof(StaUtil));

        /// <summary>
        /// Runs the action on a new STA thread and blocks until it ends, for APIs that need a
        /// single-threaded apartment.
        /// </summary>
        public static void CallSta(Action action)
        {
            var staThread = new Thread(() =>
            {
                // An exception thrown here is not passed back to the caller of CallSta.
                action();
            });
            staThread.SetApartmentState(ApartmentState.STA);
            staThread.Start();
            staThread.Join();
        }

        public static T CallSta<T>(Func<T> func)
        {
            // The result is captured in a closure; Join in CallSta makes the assigned value
            // visible before it is returned.
            T retval = default(T);
            CallSta(() =>
            {
                retval = func();
            });
            return retval;
        }
    }
}
