/*
 * Archives one plugin object per ProcessObject call by gathering properties and exported files
 * into a ZipStoreCreator. That store is then either queued on an ExportController or exported and
 * deleted on the calling thread. The object is saved only after the hand-off succeeds. Dispose
 * stops with cancellation, which leaves queued stores unexported, before disposing the controller.
 */
using System;
using System.Threading;
using Archive.Data;
using Configuration;
using log4net;
using PluginArchiver.Configuration;
using Tools.Utilities.Util;
using static PluginArchiver.Configuration.Configuration;

namespace PluginArchiver
{
  public class SyncArchiver : IDisposable
  {
    private readonly static ILog log = LogManager.GetLogger(typeof(SyncArchiver));
    private IExportController exportController;

    public SyncArchiver(Func<Exception, bool> callback) {
      // Int32.Parse throws if the setting is missing or not a number; a positive value is the
      // number of parallel exports, and zero or less leaves exportController null so every export
      // runs inline.
      var ms = Int32.Parse(AppSettings["ms"]);
      log.DebugFormat("AppSettings: ms = {0}", ms);
      if (ms > 0) {
        exportController = new ExportController(ms, callback, CancellationToken.None);
      }
    }
      
    public string ProcessObject(IPluginObject pluginObject, SyncProfile profile, string path, string id = null, ArchivingOptions archivingOptions = ArchivingOptions.None) {
      if (profile.SetArchived) {
        pluginObject.SetPropertyValue(Properties.archived, DateTime.UtcNow);
      }
      id = id ?? IdUtil.GetId();
      log.DebugFormat("Id = {0}", id);
      // Flags are ORed, so a caller can add options to the profile's but never remove them.
      archivingOptions = archivingOptions | (ArchivingOptions)profile.ArchivingOptions;
      log.DebugFormat("ArchivingOptions = {0}", archivingOptions);

      var extension = SyncProfile.GetExtension(archivingOptions);
      log.DebugFormat("extension = {0}", extension);
      var file = PathUtil.GetFile(pluginObject.Uri);
      log.DebugFormat("file = {0}", file);
      // An empty extension keeps the source file's own extension for the store name.
      var sourceZipper = ZipStoreCreator.Create(id, string.IsNullOrWhiteSpace(extension) ? System.IO.Path.GetExtension(file) : extension, PathUtil.GetChildPath(profile.DestinationPath, path), PluginArchiver.Configuration.Configuration.rootPath);

      // Writes go in this order, so for the same key the object's values overwrite profile values,
      // which overwrite created properties.
      Archive.Data.Util.GetCreatedProperties().ForEach(p => sourceZipper[p.Id] = p.Value);
      profile.Properties?.ForEach(p => sourceZipper[p.Id] = p.Value);
      // Title, subject and description are stored only under the ids the profile maps them to, and
      // are dropped when that mapping is blank.
      pluginObject.GetProperties().ForEach(p => {
        switch (p.Id) {
          case Properties.title:
            if (!string.IsNullOrWhiteSpace(profile.TitlePropertyId)) {
              sourceZipper[profile.TitlePropertyId] = p.Value;
            }
            break;
          case Properties.subject:
            if (!string.IsNullOrWhiteSpace(profile.SubjectPropertyId)) {
              sourceZipper[profile.SubjectPropertyId] = p.Value;
            }
            break;
          case Properties.description:
            if (!string.IsNullOrWhiteSpace(profile.DescriptionPropertyId)) {
              sourceZipper[profile.DescriptionPropertyId] = p.Value;
            }
            break;
          default:
            sourceZipper[p.Id] = p.Value;
            break;
        }
      });
      sourceZipper[Properties.uri] = archivingOptions.HasFlag(ArchivingOptions.Editable) ? new Uri(pluginObject.Uri).AbsoluteUri : pluginObject.Uri;

      if (profile.DxObject != null) {
        sourceZipper.DxObject = profile.DxObject.Clone();
      }
      // With an extension and ArchiveOriginal the store holds two files, which makes Export zip
      // them instead of moving one file.
      if (string.IsNullOrWhiteSpace(extension)) {
        sourceZipper.AddFile(Archive.Data.Util.fileUri + file, destinationFile => pluginObject.Export(destinationFile));
      } else {
        sourceZipper.AddFile(Archive.Data.Util.fileUri + System.IO.Path.ChangeExtension(file, extension), destinationFile => pluginObject.Export(destinationFile, extension));
        if (profile.ArchiveOriginal) {
          sourceZipper.AddFile(Archive.Data.Util.originalFileUri + file, destinationFile => pluginObject.Export(destinationFile));
        }
      }
      if (exportController != null) {
        // If the controller refuses the store, the object is not saved and the caller gets an
        // exception.
        if (exportController.Enqueue(sourceZipper)) {
          pluginObject.Save();
          return id;
        }
        throw new InvalidOperationException("ExportController can not Enqueue when ExportController.Stopped = True");
      }
      // Export deletes the staging folder even on failure, and its exception skips Save.
      ExportController.Export(sourceZipper);
      pluginObject.Save();
      return id;
    }

    public void Stop(bool cancel = false) {
      exportController?.Stop(cancel);
    }

    public void Dispose() {
      try {
        Stop(true);
      }
      finally {
        exportController?.Dispose();
      }
    }
  }
}
