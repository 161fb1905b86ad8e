using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The properties for the document or template. Read/write.
    /// </summary>
    [ComImport, Guid("2DF8D04D-5BFA-101B-BDE5-00AA0044DE52")]
    public interface DocumentProperties : System.Collections.IEnumerable
    {
        /// <summary>
        /// Dispatch id 0 is the default member, so this indexer takes a property name or a
        /// position.
        /// </summary>
        [DispId(0)]
        DocumentProperty this[[In, MarshalAs(UnmanagedType.Struct)] object Index]
        {
            // LCIDConversion gives the argument position where the locale id is inserted in the
            // COM call.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), LCIDConversion(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }


        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), LCIDConversion(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        DocumentProperty Add([In, MarshalAs(UnmanagedType.BStr)] string Name, [In] bool LinkToContent, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Value, [In, Optional, MarshalAs(UnmanagedType.Struct)] object LinkSource);
    }


    /// <summary>
    /// These declarations with the Office GUIDs stand in for the primary interop assembly's types.
    /// They are not TypeIdentifier (embedded) types: those cannot be named from the add-ins that
    /// override OpenXObject's properties, nor from the host, and Mono does not unify them.
    /// </summary>
    [ComImport, Guid("2DF8D04E-5BFA-101B-BDE5-00AA0044DE52"), DefaultMember("Value")]
    public interface DocumentProperty
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Delete();



        [DispId(3)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), LCIDConversion(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), LCIDConversion(0)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }



        [DispId(0)]
        object Value
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), LCIDConversion(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), LCIDConversion(0)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }

    /// <summary>
    /// The values must match the Office enumeration, because they are passed through COM unchanged.
    /// </summary>
    public enum MsoDocProperties
    {
        //
        // Summary:
        //     Numeric data type.
        msoPropertyTypeNumber = 1,
        //
        // Summary:
        //     Yes/No data type.
        msoPropertyTypeBoolean = 2,
        //
        // Summary:
        //     Date data type.
        msoPropertyTypeDate = 3,
        //
        // Summary:
        //     String data type.
        msoPropertyTypeString = 4,
        //
        // Summary:
        //     Floating-point data type.
        msoPropertyTypeFloat = 5
    }
}
