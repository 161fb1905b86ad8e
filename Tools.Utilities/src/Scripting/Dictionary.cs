using System.Runtime.InteropServices;

namespace Scripting
{
    /// <summary>
    /// COM dictionary class; <c>new Dictionary()</c> creates the registered COM object.
    /// </summary>
    [ComImport, Guid("42C642C1-97E1-11CF-978F-00A02463E06F"), CoClass(typeof(DictionaryClass))]
    public interface Dictionary : IDictionary
    {
    }

    [ComImport, Guid("EE09B103-97E0-11CF-978F-00A02463E06F"), ClassInterface(ClassInterfaceType.None)]
    public class DictionaryClass
    {
    }
}
