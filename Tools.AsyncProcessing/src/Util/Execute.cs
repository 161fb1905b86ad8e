/*
 * Lets code run work off the UI thread and return results to it. Until InitializeWithDispatcher is
 * called, both executors run actions inline on the calling thread. Afterwards, work goes to the
 * thread pool and callbacks are marshalled to the dispatcher of the thread that made that call, so
 * it should be called on the UI thread.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Tools.AsyncProcessing.Util
{

    public static class Execute
    {
        private static Action<Action> _uiThreadExecutor = action => action();
        private static Action<Action> _backgroundExecutor = action => action();

        public static void InitializeWithDispatcher()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            _uiThreadExecutor = action =>
            {
                // Runs inline when already on the dispatcher's thread; otherwise queues the action
                // with BeginInvoke and returns without waiting.
                if (dispatcher.CheckAccess())
                    action();
                else dispatcher.BeginInvoke(action);
            };
            _backgroundExecutor = action => ThreadPool.QueueUserWorkItem(_ => action());
        }

        public static void InBackground<TResult>(this Func<TResult> action, Action<TResult, Exception> callback)
        {
            _backgroundExecutor(() =>
            {
                Exception exception = null;
                // Stays default when action throws, so the callback receives default(TResult)
                // together with the exception.
                var result = default(TResult);

                try
                {
                    result = action();
                }
                catch (Exception exc)
                {
                    exception = exc;
                }

                OnUIThread(() => callback(result, exception));
            });
        }

        public static void InBackground(this Action action, Action<Exception> callback)
        {
            _backgroundExecutor(() =>
            {
                Exception exception = null;

                try
                {
                    action();
                }
                catch (Exception exc)
                {
                    exception = exc;
                }

                OnUIThread(() => callback(exception));
            });
        }

        public static void OnUIThread(this Action action)
        {
            _uiThreadExecutor(action);
        }
    }
}
