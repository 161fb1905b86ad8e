/*
 * Base class for a service whose work runs on its own thread: each pass of the loop takes one
 * queued ServiceMessage, or none, and hands its payload (null when the queue is empty) to the
 * Heartbeat delegate a subclass assigns, then waits intervalMs. Start, Stop and Pause move the run
 * state and raise RunStateChanged; being synchronized, they and the other public methods lock the
 * instance. Stop queues a stop message behind any pending messages, so the loop handles those
 * first and exits when it reaches it. Heartbeat must be set before Start, as every pass calls it.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Tools.AsyncProcessing.Service
{
    public enum RunState { Started = 1, Stopped = 2, Paused = 3 } ;

    public delegate void IntervalChangedHandler(int intervalMs);

    public delegate void RunStateChangedHandler(RunState state);

    public delegate void PulseHandler(object args);

    public abstract class InprocessAsynchronousService 
    {
        public event IntervalChangedHandler IntervalChanged;
        public event RunStateChangedHandler RunStateChanged;

        /// <summary>
        /// Wakes the loop when it is paused or sleeping between passes; it is a manual-reset event,
        /// so the loop resets it after each wait.
        /// </summary>
        private readonly ManualResetEvent PauseTrigger = new ManualResetEvent(false);
        private Queue queue;
        /// <summary>
        /// Thread-safe wrapper around queue; it locks queue.SyncRoot, which MainLoop also locks to
        /// make its count check and dequeue one step.
        /// </summary>
        private Queue synchronizedQueue;
        private int runstate = (int)RunState.Stopped;
        protected PulseHandler Heartbeat;

        /// <summary>
        /// Defaults to 0, so until SetIntervalMs is called the loop does not wait between passes.
        /// </summary>
        protected int intervalMs;

        public InprocessAsynchronousService()
        {
            queue = new Queue();
            synchronizedQueue = Queue.Synchronized(queue);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SendMessage(ServiceMessage Message)
        {
            synchronizedQueue.Enqueue(Message);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetIntervalMs(int intervalMs)
        {
            this.intervalMs = intervalMs;
            if (IntervalChanged != null)
                IntervalChanged(intervalMs);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Start()
        {
            
                if (runstate != (int) RunState.Started)
                {
                    if (runstate == (int) RunState.Paused)
                    {
                        runstate = (int) RunState.Started;
                        PauseTrigger.Set(); // Tell the paused thread it can run now.
                        if (RunStateChanged != null)
                            RunStateChanged((RunState) runstate);
                    }
                    else if (runstate == (int) RunState.Stopped)
                    {
                        runstate = (int) RunState.Started;
                        if (RunStateChanged != null)
                            RunStateChanged((RunState) runstate);
                        // Only a start from Stopped creates the loop thread; a start from Paused
                        // wakes the existing one.
                        var mainLoopThread = new Thread(MainLoop);
                        mainLoopThread.Start();
                    }
                }
            
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Stop()
        {
            
                if (runstate != (int) RunState.Stopped)
                {
                    synchronizedQueue.Enqueue(new ServiceMessage(RunState.Stopped));
                    runstate = (int) RunState.Stopped;
                    PauseTrigger.Set(); // Wake a paused thread so it reads the stop message.
                    if (RunStateChanged != null)
                        RunStateChanged((RunState) runstate);
                }
            
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Pause()
        {
            
                // Only records the state; the loop blocks at the top of its next pass, after
                // finishing its current sleep.
                if (runstate != (int) RunState.Paused)
                {
                    runstate = (int) RunState.Paused;
                    if (RunStateChanged != null)
                        RunStateChanged((RunState) runstate);
                }
            
        }

        private void MainLoop()
        {
            while (true)
            {
                if (runstate == (int) RunState.Paused)
                {
                    PauseTrigger.WaitOne(); // We block forever until the signal to unpause
                    PauseTrigger.Reset(); // Reset the manual event for the next iteration.
                }

                ServiceMessage message = null;
                lock (queue.SyncRoot)
                    if (queue.Count > 0)
                        message = (ServiceMessage) queue.Dequeue();
                if (message == null)
                    Heartbeat.DynamicInvoke(new object[] { null });
                else
                {
                    // A nonzero state marks a control message, whose payload is optional; zero
                    // comes from the payload-only constructor, and such a message always reaches
                    // Heartbeat, even when its payload is null.
                    if (message.ChangeToRunState != 0)
                    {
                        if (message.Args != null)
                            Heartbeat.DynamicInvoke(message.Args);
                        if (message.ChangeToRunState == (int) RunState.Stopped)
                            break;
                    }
                    else
                        Heartbeat.DynamicInvoke(message.Args);
                }

                // Each pass sleeps intervalMs, or not at all once stopped so that the loop drains
                // the queue and reaches the stop message sooner. A Start or Stop call while the
                // loop is waiting here wakes it early.
                PauseTrigger.WaitOne(runstate == (int) RunState.Stopped ? 0 : intervalMs, false);
                PauseTrigger.Reset();
            }
        }
    }
}
