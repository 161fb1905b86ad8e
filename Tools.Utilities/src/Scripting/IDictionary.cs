/*
 * COM interop declaration of a dictionary interface embedded by type identity; only Add is
 * declared, passing key and item by reference as variants, and Item is the default member.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Collections.Generic;

namespace Scripting
{
    [ComImport, Guid("42C642C1-97E1-11CF-978F-00A02463E06F"), TypeIdentifier, DefaultMember("Item")]
    public interface IDictionary : System.Collections.IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void Add([In][MarshalAs(UnmanagedType.Struct)] ref object Key, [In][MarshalAs(UnmanagedType.Struct)] ref object Item);
    }
}
