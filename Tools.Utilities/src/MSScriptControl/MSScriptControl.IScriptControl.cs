using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.Versioning;

namespace MSScriptControl
{
    /// <summary>
    /// COM script control interface. Calls go through the vtable slots of the dual interface; the
    /// gap members stand for the slots of the members not declared here.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("0E59F1D3-1FBE-11D0-8FF2-00A0D10038BC")]
    public interface IScriptControl
    {
        [DispId(1500)]
        string Language
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1500)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1500)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        void _VtblGap1_17();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2000)]
        void AddCode([In][MarshalAs(UnmanagedType.BStr)] string Code);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2001)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Eval([In][MarshalAs(UnmanagedType.BStr)] string Expression);

        void _VtblGap2_1();

        /// <summary>
        /// Parameters are passed by reference as an array of arguments for the named procedure.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2003)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Run([In][MarshalAs(UnmanagedType.BStr)] string ProcedureName, [In] ref object[] Parameters);
    }
}
