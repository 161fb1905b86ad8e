using System.Runtime.InteropServices;

namespace MSScriptControl
{
    /// <summary>
    /// COM script control class; <c>new ScriptControl()</c> creates the registered COM object.
    /// </summary>
    [ComImport]
    [Guid("0E59F1D3-1FBE-11D0-8FF2-00A0D10038BC")]
    [CoClass(typeof(ScriptControlClass))]
    public interface ScriptControl : IScriptControl
    {
    }

    [ComImport]
    [Guid("0E59F1D5-1FBE-11D0-8FF2-00A0D10038BC")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ScriptControlClass
    {
    }
}
