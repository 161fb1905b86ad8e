/*
 * Internal contract holding one untyped Data value that can be read and replaced.
 */
using System.Runtime.CompilerServices;

namespace Tools.Utilities.Cache
{
   internal interface ISynchronizer
    {
        object Data { get; set; }
    }
}
