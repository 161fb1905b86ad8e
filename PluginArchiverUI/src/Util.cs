/*
 * Shows message boxes whose captions are localized strings from Resources.Get. They cover plain
 * information, exception messages, and yes/no questions after export or report failures; the
 * question methods return whether Yes was clicked. AsyncDisplayError runs DisplayError on a
 * thread-pool thread through delegate BeginInvoke, so the caller does not wait for the box to
 * close. Its callback ends the call and shows any exception that came out of it.
 */
namespace PluginArchiverUI
{
  public static class Util
  {
    public static System.Windows.Forms.DialogResult DisplayInfo(string text, System.Windows.Forms.MessageBoxButtons buttons = System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon icon = System.Windows.Forms.MessageBoxIcon.Asterisk)
    {
      return System.Windows.Forms.MessageBox.Show(text, PluginArchiverUI.Localization.Resources.Get("ARCHIVER_CAPTION"), buttons, icon);
    }

    public static System.Windows.Forms.DialogResult DisplayError(System.Exception ex, System.Windows.Forms.MessageBoxButtons buttons = System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon icon = System.Windows.Forms.MessageBoxIcon.Hand)
    {
      // The caption joins the localized archiver caption and the error word with a space.
      return System.Windows.Forms.MessageBox.Show(ex.Message, PluginArchiverUI.Localization.Resources.Get("ARCHIVER_CAPTION") + " " + PluginArchiverUI.Localization.Resources.Get("ERROR"), buttons, icon);
    }

    private static void AsyncDisplayErrorCallback(System.IAsyncResult ar)
    {
      // BeginInvoke passes the callback an AsyncResult whose AsyncDelegate is the invoked
      // delegate, and EndInvoke must be called on that same delegate.
      var caller = (Util.AsyncDisplayErrorDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;
      try
      {
        // EndInvoke rethrows any exception raised inside the delegate, which is then shown
        // synchronously on the callback's thread.
        caller.EndInvoke(ar);
      }
      catch (System.Exception ex)
      {
        Util.DisplayError(ex, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
      }
    }

    public static void AsyncDisplayError(this System.Exception ex, System.Windows.Forms.MessageBoxButtons buttons = System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon icon = System.Windows.Forms.MessageBoxIcon.Hand)
    {
      // The lambda captures ex, buttons and icon, so the delegate itself needs no parameters.
      Util.AsyncDisplayErrorDelegate asyncDisplayErrorDelegate = () => Util.DisplayError(ex, buttons, icon);
      System.AsyncCallback callback = new System.AsyncCallback(Util.AsyncDisplayErrorCallback);
      // No state object is passed, because the callback recovers the delegate from the result.
      asyncDisplayErrorDelegate.BeginInvoke(callback, null);
    }

    public static bool DisplayExportError(System.Exception ex)
    {
      // The question text follows the exception message after a blank line. The method returns
      // true only when Yes is clicked.
      return System.Windows.Forms.MessageBox.Show(ex.Message + "\r\n\r\n" + PluginArchiverUI.Localization.Resources.Get("STOP_EXPORT_QUESTION"), PluginArchiverUI.Localization.Resources.Get("ARCHIVER_CAPTION") + " " + PluginArchiverUI.Localization.Resources.Get("EXPORT_ERROR"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Hand) == System.Windows.Forms.DialogResult.Yes;
    }

    public static bool DisplayReportError(System.Exception ex)
    {
      // Same pattern as the export question, but with the report question and the general error
      // caption.
      return System.Windows.Forms.MessageBox.Show(ex.Message + "\r\n\r\n" + PluginArchiverUI.Localization.Resources.Get("REPORT_ERROR_QUESTION"), PluginArchiverUI.Localization.Resources.Get("ARCHIVER_CAPTION") + " " + PluginArchiverUI.Localization.Resources.Get("ERROR"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Hand) == System.Windows.Forms.DialogResult.Yes;
    }

    /// <summary>
    /// Its parameterless void signature matches the lambda built in AsyncDisplayError.
    /// </summary>
    private delegate void AsyncDisplayErrorDelegate();
  }
}
