/*
 * Contract for a disposable controller that can be stopped, optionally by cancelling.
 */
using System;

using System.Data.SqlClient;

namespace Tools.Utilities.Async
{
    public interface IController : IDisposable
    {
        void Stop(bool cancel = false);
    }
}
