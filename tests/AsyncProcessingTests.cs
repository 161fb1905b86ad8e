using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Tools.AsyncProcessing.AsyncProcessing;
using Xunit;

namespace Tests
{
    public class AsyncProcessingTests
    {
        // Job 25: inputs processed in the background; Stop waits for them, errors reach Error.
        [Fact]
        public void ProcessesEachInputAndReportsErrors()
        {
            var done = new ConcurrentBag<int>();
            var failed = new ConcurrentBag<int>();
            using (var processor = new AsyncProcessor<int>(2, i => { if (i == 3) throw new InvalidOperationException(); done.Add(i); }, CancellationToken.None))
            {
                processor.Error += (_, e) => failed.Add(e.Input);
                for (int i = 1; i <= 5; i++)
                    Assert.True(processor.Add(i));
                Assert.True(processor.Stop());
            }
            Assert.Equal(new[] { 1, 2, 4, 5 }, done.ToArray().OrderBy(i => i));
            Assert.Equal(new[] { 3 }, failed.ToArray());
        }

        [Fact]
        public void AddReturnsFalseOnceCancelled()
        {
            using (var cts = new CancellationTokenSource())
            using (var processor = new AsyncProcessor<int>(1, _ => { }, cts.Token))
            {
                cts.Cancel();
                Assert.False(processor.Add(1));
            }
        }
    }
}
