/*
 * Tests the background processor and the in-process service loop, using real threads and timing.
 * AsyncProcessor is fed inputs with Add and drained by Stop, and it reports an input whose action
 * throws through its Error event; cancelling its token makes Add refuse. The nested Beats service
 * records each heartbeat argument. The tests count those arguments over sleeps and look for a sent
 * message's content among them. Timing checks use wide ranges so slow hosts do not fail them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Tools.AsyncProcessing.AsyncProcessing;
using Tools.AsyncProcessing.Service;
using Xunit;

namespace Tests
{
    public class AsyncProcessingTests
    {
        // Inputs processed in the background; Stop waits for them, errors reach Error.
        [Fact]
        public void ProcessesEachInputAndReportsErrors()
        {
            var done = new ConcurrentBag<int>();
            var failed = new ConcurrentBag<int>();
            // Input 3 throws, so it is expected in failed and missing from done. The other four
            // inputs succeed.
            using (var processor = new AsyncProcessor<int>(2, i => { if (i == 3) throw new InvalidOperationException(); done.Add(i); }, CancellationToken.None))
            {
                // Subscribed before any Add, so an error from the first input already has a
                // handler.
                processor.Error += (_, e) => failed.Add(e.Input);
                for (int i = 1; i <= 5; i++)
                    Assert.True(processor.Add(i));
                // Stop returns true only after all five inputs are handled, which lets the bags be
                // checked right after the using block without waiting.
                Assert.True(processor.Stop());
            }
            // Sorted before comparing, because the background work may finish inputs in any order.
            Assert.Equal(new[] { 1, 2, 4, 5 }, done.ToArray().OrderBy(i => i));
            Assert.Equal(new[] { 3 }, failed.ToArray());
        }

        [Fact]
        public void AddReturnsFalseOnceCancelled()
        {
            using (var cts = new CancellationTokenSource())
            using (var processor = new AsyncProcessor<int>(1, _ => { }, cts.Token))
            {
                // Cancelled before any Add, so Add must return false rather than queue the input.
                cts.Cancel();
                Assert.False(processor.Add(1));
            }
        }

        class Beats : InprocessAsynchronousService
        {
            public readonly ConcurrentQueue<object> Args = new ConcurrentQueue<object>();
            /// <summary>
            /// Each heartbeat argument is queued, so tests can count beats and look for message
            /// contents.
            /// </summary>
            public Beats(int intervalMs) { Heartbeat = a => Args.Enqueue(a); SetIntervalMs(intervalMs); }
        }

        // Stop while paused: the loop still delivers what was sent and reads the stop message.
        [Fact]
        public void StopWhilePausedDeliversTheQueue()
        {
            var service = new Beats(50);
            service.Start();
            // Several 50 ms intervals pass before pausing. The service then stays paused for a
            // while before the message is sent.
            Thread.Sleep(200);
            service.Pause();
            Thread.Sleep(200);
            service.SendMessage(new ServiceMessage("last"));
            service.Stop();
            // Allows up to 3 s for the loop to deliver last after Stop. SpinUntil returns false on
            // timeout, which fails the test.
            Assert.True(SpinWait.SpinUntil(() => service.Args.Contains("last"), 3000));
        }

        // A heartbeat each interval after Pause and Start during the interval wait, and after Stop and Start.
        [Fact]
        public void TheIntervalHoldsAfterPauseOrStopAndStartAgain()
        {
            var service = new Beats(300);
            service.Start();
            // Pause and Start come 100 ms into a 300 ms interval wait. Over the next 900 ms at
            // least one beat must still arrive.
            Thread.Sleep(100);
            service.Pause();
            service.Start();
            Thread.Sleep(900);
            Assert.InRange(service.Args.Count, 1, 10);
            service.Stop();
            // Waits after Stop before taking the count, so late beats from the first run are not
            // counted toward the restart.
            Thread.Sleep(300);
            var count = service.Args.Count;
            service.Start();
            Thread.Sleep(900);
            service.Stop();
            Assert.InRange(service.Args.Count - count, 1, 10);
        }
    }
}
