/*
 * Runs a caller-supplied action on each queued input concurrently, with at most capacity inputs
 * admitted but not yet finished. Add claims a slot in a bounded collection, blocking when all
 * slots are held, then queues the input. A long-running consumer task starts one child task per
 * input, and each child frees its slot when done. Stop closes both collections and waits for the
 * consumer task, which, as the children attach to it, includes any in-flight actions.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Tools.AsyncProcessing.AsyncProcessing
{
    public class AsyncProcessor<T> : IAsyncProcessor<T>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AsyncProcessor<T>));
        private readonly BlockingCollection<T> inputQueue = new BlockingCollection<T>();
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Bounded by capacity: with capacity 2, a third Add blocks until a finished action's
        /// finally takes an item out.
        /// </summary>
        private BlockingCollection<int> slots;
        private CancellationTokenRegistration ctr;
        private Task task;
        private bool stopped;
        private bool disposed;

        public AsyncProcessor(int capacity, Action<T> action, CancellationToken cancellationToken)
        {
            slots = new BlockingCollection<int>(capacity);
            // Cancelling the caller's token cancels the internal source, which ends both blocking
            // Adds and the consumer loop.
            ctr = cancellationToken.Register(cts.Cancel);

            task = Task.Factory.StartNew(() => Process(action), TaskCreationOptions.LongRunning);
        }

        private void Start(Action<T> action, T input)
        {
            // Attached to the consumer task so that waiting on that task in Stop also waits for
            // this one; an exception rethrown here reaches Task.WaitAll in Stop.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    action(input);
                }
                catch (Exception ex)
                {
                    log.Error($"Processing error (input: {input})", ex);
                    // With a handler attached, the failure is reported through the event and
                    // swallowed; without one it is rethrown.
                    if (Error != null)
                        Error(this, new ErrorEventArgs<T>(input, ex));
                    else throw;
                }
                finally
                {
                    slots.Take();
                }
            }, TaskCreationOptions.AttachedToParent);
        }

        private void Process(Action<T> action)
        {
            try 
            {
                // Ends normally once CompleteAdding is called and the queue is empty, or by
                // throwing when the token is cancelled.
                foreach (T input in inputQueue.GetConsumingEnumerable(cts.Token))
                {
                    Start(action, input);
                }
            }
            catch (OperationCanceledException ex)
            {
                log.Info("Operation canceled", ex);
            }
        }

        public bool Add(T input)
        {
            try
            {
                // On cancellation Add logs and returns false rather than throwing.
                slots.Add(1, cts.Token);
                inputQueue.Add(input, cts.Token);
                return true;
            }
            catch (OperationCanceledException ex)
            {
                log.Info("Operation canceled", ex);
            }

            return false;
        }

        public bool Stop(bool cancel = false)
        {
            if (stopped) return true;

            if (cancel) cts.Cancel();

            lock (this)
            {
                if (stopped) return true;

                slots.CompleteAdding();
                inputQueue.CompleteAdding();
                Task.WaitAll(task);
                stopped = true;
            }

            return stopped;
        }

        public event EventHandler<ErrorEventArgs<T>> Error;

        #region IDisposable support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // Cancels first, so the consumer stops reading queued inputs instead of
                        // draining them before disposal.
                        Stop(cancel: true);
                    }
                    finally
                    {
                        task.Dispose();
                        inputQueue.Dispose();
                        slots.Dispose();

                        try
                        {
                            ctr.Dispose();
                        }
                        catch (ObjectDisposedException ex)
                        {
                            log.Debug(ex);
                        }

                        cts.Dispose();
                    }
                }

                disposed = true;
            }
        }

        ~AsyncProcessor()
        {
            Dispose(false);
        }

        #endregion
    }

    public class ErrorEventArgs<T> : EventArgs
    {
        public T Input { get; private set; }
        public Exception Exception { get; private set; }

        public ErrorEventArgs(T input, Exception exception)
        {
            Input = input;
            Exception = exception;
        }
    }

}
