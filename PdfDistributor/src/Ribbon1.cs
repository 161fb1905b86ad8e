/*
 * Word ribbon tab with two buttons. On load it prepares configuration, sets localized labels and
 * hides both buttons when no configuration is returned. Split and distribute lets the user pick a
 * profile in SendToDialog and exports the active document as a PDF named with a new id into that
 * profile's destination folder. It can also write a .dx_ file beside the PDF. Paths sent in this
 * session are remembered, so sending the same document again asks for confirmation first. Options
 * opens the configuration file in the configured editor.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Win32;
using log4net;
using System.Diagnostics;
using Archive.Data;
using PluginArchiver.Configuration;
using PdfDistributor.Configuration;
using PdfDistributor.UI;
using PdfDistributor.Properties;
using Tools.Utilities.Util;
using Microsoft.Office.Interop.Word;

namespace PdfDistributor {
  public partial class Ribbon1 : RibbonBase {
    private static readonly ILog log = LogManager.GetLogger(typeof(PdfDistributor.Ribbon1));

    private static readonly string applicationSupplierKey = "applicationSupplier";

    /// <summary>
    /// The document paths sent in this session.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<string> distributed = new System.Collections.Generic.HashSet<string>();

    private void Ribbon1_Load(object sender, RibbonUIEventArgs e) {

      var sw = Stopwatch.StartNew();

      ThisAddIn.InitConfiguration();

      try {

        // Refreshes without initializing. A null result means the plugin is off, but the labels
        // below are still set.
        if (DistributorConfiguration.GetCurrent(true, false) == null) {
          log.Info("Plugin is disabled");
          rbDistribute.Visible = false;
          rbOptions.Visible = false;
        }

        rgFennoZo.Label = PluginArchiver.Configuration.Configuration.AppSettings[applicationSupplierKey];

        rbDistribute.Label = PluginArchiverUI.Localization.Resources.Get("SPLIT_AND_DISTRIBUTE_CAPTION");
        rbDistribute.Image = PluginArchiverUI.Localization.Resources.GetBitmap("Send-To-Back-107fc9.png");

        rbOptions.Label = PluginArchiverUI.Localization.Resources.Get("DISTRIBUTOR_OPTIONS_CAPTION");

      } catch (Exception error) {
        log.Error(error);
        PluginArchiverUI.Util.AsyncDisplayError(error);
      }

      sw.Stop();
      // Elapsed.Milliseconds is only the millisecond part of the elapsed time (0–999), not the
      // total.
      log.InfoFormat("Finished Ribbon1_Load (sw.Elapsed.Milliseconds: {0})", sw.Elapsed.Milliseconds);
    }

    private void rbDistribute_Click(object sender, RibbonControlEventArgs e) {
      try {

        var path = Globals.ThisAddIn.Application.ActiveDocument.FullName;
        log.DebugFormat("path: {0}", path);

        // Because of the short-circuit, the confirmation box appears only for a path already sent;
        // Cancel ends the click with nothing exported.
        if (!distributed.Contains(path) || MessageBox.Show(PluginArchiverUI.Localization.Resources.Get("ALREADY_DISTRIBUTED_QUESTION", PathUtil.GetFile(path, "\t")), PluginArchiverUI.Localization.Resources.Get("DISTRIBUTE_FILE_CAPTION", PathUtil.GetFile(path, "\t")), MessageBoxButtons.OKCancel) == DialogResult.OK) {
          using (var dialog = new SendToDialog(PathUtil.GetFile(path, "\t"))) {

            // A height of zero means no size was ever saved, so the dialog is centred instead of
            // restored.
            if (Settings.Default.SendToDialogSize.Height != 0) {
              dialog.StartPosition = FormStartPosition.Manual;
              dialog.Location = Settings.Default.SendToDialogLocation;
              dialog.Size = Settings.Default.SendToDialogSize;
            } else {
              dialog.StartPosition = FormStartPosition.CenterParent;
            }

            dialog.FormClosed += (a, eventArgs) => {

              // Position and size are saved only when the dialog is closed with OK.
              if (dialog.DialogResult == DialogResult.OK) {
                Settings.Default.SendToDialogLocation = dialog.Location;
                Settings.Default.SendToDialogSize = dialog.Size;
                Settings.Default.Save();
              }

            };

            if (dialog.ShowDialog() == DialogResult.OK) {

              System.IO.Directory.CreateDirectory(dialog.Profile.DestinationPath);

              // The new id names both the PDF and its .dx_ file, e.g. <destination>\<id>.pdf and
              // <destination>\<id>.pdf.dx_.
              var id = IdUtil.GetId(null);

              var destinationPath = PathUtil.GetChildPath(dialog.Profile.DestinationPath, id) + ".pdf";

              log.DebugFormat("destinationPath: {0}", destinationPath);

              DxObject dx = dialog.InitCache(id);
              // InitCache may return null, in which case only the PDF is written.
              if (dx != null) {
                dx.Save(destinationPath + ".dx_");
              }

              // Exports the whole document as PDF without opening it afterwards or creating
              // bookmarks. It includes document properties, IRM, structure tags and bitmaps for
              // missing fonts, and does not use the ISO 19005-1 format.
              Globals.ThisAddIn.Application.ActiveDocument.ExportAsFixedFormat(destinationPath, WdExportFormat.wdExportFormatPDF, false, WdExportOptimizeFor.wdExportOptimizeForOnScreen, WdExportRange.wdExportAllDocument, 1, 1, WdExportItem.wdExportDocumentContent, true, true, WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, false);

              // The path is recorded only after the export finished; an exception above leaves it
              // unrecorded, so a retry is not asked about.
              distributed.Add(path);

              PluginArchiverUI.Util.DisplayInfo(PluginArchiverUI.Localization.Resources.Get("SUCCESSFULLY_SENT_MESSAGE", PathUtil.GetFile(path, "\t")));
            }
          }
        }
      } catch (Exception error) {
        log.Error(error);
        PluginArchiverUI.Util.DisplayError(error);
      }
    }

    private void rbOptions_Click(object sender, RibbonControlEventArgs e) {
      try {

        var configEditor = DistributorConfiguration.GetCurrent().ConfigEditor;

        log.DebugFormat("configEditor: {0}", configEditor);

        // Three cases: no editor opens the file with the shell's default program. A custom editor
        // gets the quoted path. The default editor is resolved with PathUtil.GetParentPath from
        // configPath and the editor name, and also gets the extra distributor argument.
        if (String.IsNullOrWhiteSpace(configEditor)) {
          Process.Start(PluginArchiver.Configuration.Configuration.configurationPath);
        } else if (configEditor != PluginArchiver.Configuration.Configuration.defaultConfigEditor) {
          Process.Start(configEditor, '"' + PluginArchiver.Configuration.Configuration.configurationPath + '"');
        } else {
          Process.Start(PathUtil.GetParentPath(PluginArchiver.Configuration.Configuration.configPath, configEditor), '"' + PluginArchiver.Configuration.Configuration.configurationPath + '"' + " distributor");
        }

      } catch (Exception error) {

        log.Error(error);

        PluginArchiverUI.Util.DisplayError(error);

        // After a failed launch, the file is opened directly as a fallback; a second failure is
        // only logged.
        try {
          Process.Start(PluginArchiver.Configuration.Configuration.configurationPath);
        } catch (Exception e2) {
          log.Error(e2);
        }
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
