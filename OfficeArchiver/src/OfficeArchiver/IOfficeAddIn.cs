/*
 * Declares what an Office add-in exposes for a document type TDoc. It covers startup and shutdown
 * handlers, save and export, and on-demand archiving of one object. It also covers hooks around
 * saving and document switches, opening the archive options and user settings, and a FolderChanged
 * event that carries the affected sync folder.
 */
using System;
using PluginArchiver.Configuration;
using PluginArchiver.Util;

namespace OfficeArchiver
{
    public interface IOfficeAddIn<TDoc>
    {
        #region Methods

        void ThisAddIn_Startup(object sender, EventArgs e);
        void ThisAddIn_Shutdown(object sender, EventArgs e);

        event EventHandler<FolderChangedEventArgs> FolderChanged;

        bool Save(TDoc doc);
        void Export(TDoc doc, object path, string extension = null);
        void ProcessObject(object obj, string path = null, ArchivingOptions archivingOptions = ArchivingOptions.None);
        void Application_BeforeSave(TDoc Doc, bool SaveAsUI, ref bool Cancel);
        void Application_AfterSave(TDoc Doc, bool Success);
        void Application_DocChange(TDoc doc);
        void OpenArchiveOptions();
        bool OpenUserSettings();
        #endregion Methods
    }
}
