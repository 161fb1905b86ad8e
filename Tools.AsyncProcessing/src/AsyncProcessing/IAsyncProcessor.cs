/*
 * Contract for queueing inputs to concurrent processing, stopping it, and reporting failures.
 */
using System;

namespace Tools.AsyncProcessing.AsyncProcessing
{
    public interface IAsyncProcessor<T> : IDisposable
    {
        bool Add(T input);
        bool Stop(bool cancel = false);
        event EventHandler<ErrorEventArgs<T>> Error;
    }
}
