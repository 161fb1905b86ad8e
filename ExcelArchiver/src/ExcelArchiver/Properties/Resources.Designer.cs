namespace ExcelArchiver.Properties
{
    /// <summary>The add-in's images, embedded as "ExcelArchiver.Resources.{file name}" (blank placeholders).</summary>
    internal class Resources
    {
        internal static System.Drawing.Bitmap Documents_Add_107fc9 => new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("ExcelArchiver.Resources.Documents-Add-107fc9.png"));
    }
}
