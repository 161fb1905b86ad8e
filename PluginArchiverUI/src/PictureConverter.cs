/*
 * Converts between System.Drawing images or icons and the COM IPictureDisp type. It subclasses
 * AxHost only to reach that class's protected static conversion helpers.
 */
namespace PluginArchiverUI
{
  internal class PictureConverter : System.Windows.Forms.AxHost
  {
    /// <summary>
    /// Private, so the class is used only through its static methods.
    /// </summary>
    private PictureConverter() : base (string.Empty)
    {
    }

    public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
    {
      try
      {
        return (stdole.IPictureDisp) System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
      }
      catch (System.NotImplementedException)
      {
        // A runtime without COM pictures (Mono) shows the control without its image.
        return null;
      }
    }

    public static stdole.IPictureDisp IconToPictureDisp(System.Drawing.Icon icon)
    {
      // Icons are converted through a bitmap copy, so they get the same conversion and the same
      // null fallback.
      return PictureConverter.ImageToPictureDisp(icon.ToBitmap());
    }

    public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp picture)
    {
      return System.Windows.Forms.AxHost.GetPictureFromIPicture(picture);
    }
  }
}
