/*
 * Holds a value exactly as set, with no refresh or expiry of its own.
 */
using log4net;

namespace Tools.Utilities.Cache
{
    internal class StaticSynchronizer : ISynchronizer
    {
        public object Data { get; set; } = default;
    }
}
