/*
 * Stages one archive entry: the dictionary holds its properties, and AddFile writes files into a
 * private staging folder. Export publishes to destinationPath, either moving a single file with a
 * sidecar properties file or zipping several files with the sidecar beside the zip. It then
 * recurses into children, whose staging folders sit inside this one. Call Create, then add
 * properties, files and children, then Export, then Delete to remove the staging folders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Archive.Data;
using Archive.Data.PropertyStore;
using Configuration;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using Tools.Utilities;
using Tools.Utilities.FileHandling;
using Tools.Utilities.Util;

namespace PluginArchiver
{
  public class ZipStoreCreator : Dictionary<string, object>, IZipStoreCreator
  {
    private readonly static ILog log = LogManager.GetLogger(typeof(ZipStoreCreator));
    private string extension;
    private string originDirectory;
    private string destinationPath;
    private List<string> files = new List<string>();
    private List<IZipStoreCreator> children = new List<IZipStoreCreator>();
    /// <summary>
    /// Static, so setting it changes the flags every instance passes when moving a single file.
    /// </summary>
    public static bool copyDeleteReplace = false;
    private DxObject dxObject;
    public DxObject DxObject {
      get { return dxObject; }
      set {
        dxObject = value;
      }
    }

    private ZipStoreCreator(string id, string extension, string originDirectory, string destinationPath) {
      // Set on every construction and global to SharpZipLib; it picks the code page used for zip
      // entry names.
      ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = 437;
      this[Properties.id] = id;
      this.extension = extension;
      this.originDirectory = originDirectory;
      this.destinationPath = destinationPath;
    }

    public static IZipStoreCreator Create(string id, string extension, string destinationPath, string rootPath = null) {
      // A fresh id per store keeps staging folders apart; AddChild passes this folder as rootPath,
      // nesting the child inside the parent.
      var originDirectory = PathUtil.GetChildPath(string.IsNullOrWhiteSpace(rootPath) ? System.IO.Path.GetTempPath() : rootPath, IdUtil.GetId());
      log.DebugFormat("originDirectory: {0}", originDirectory);
      System.IO.Directory.CreateDirectory(originDirectory);
      return new ZipStoreCreator(id, extension, originDirectory, destinationPath);
    }

    private object Val(string key) {
      return TryGetValue(key, out object value) ? value : null;
    }

    /// <summary>
    /// The uri is a relative path inside the staging folder; saveFile must write the content to the
    /// path it is given, and that path then counts toward Export's file total.
    /// </summary>
    public string AddFile(string uri, Action<string> saveFile) {
      var destinationFile = FileHandler.GetDestinationPath(PathUtil.GetChildPath(this.originDirectory, uri));
      log.DebugFormat("destinationFile: {0}", destinationFile);
      System.IO.Directory.CreateDirectory(PathUtil.GetParentPath(destinationFile));
      saveFile(destinationFile);
      files.Add(destinationFile);
      return destinationFile;
    }

    public IZipStoreCreator AddChild(string id, string extension, string description = null) {
      var child = Create(id, extension, this.destinationPath, this.originDirectory);
      children.Add(child);
      // The parent and children links are recorded only when this store already holds a file.
      if (files.Count > 0) {
        child[Properties.parent] = Val(Properties.id);
        var childrenString = (string)Val(Properties.children);
        log.DebugFormat("childrenString: {0}", childrenString);
        // Tabs and newlines become spaces and slashes become nullSlash; with no description, id
        // "c1" and extension ".pdf" give "c1.pdf". Each entry is id, fileUri and description, and
        // later children are appended after a comma.
        description = string.IsNullOrWhiteSpace(description) ? id + extension : description.Replace('\t', ' ').Replace('\n', ' ').Replace(Archive.Data.Util.slash, Archive.Data.Util.nullSlash);
        var childString = $"{id}{Archive.Data.Util.fileUri}{description}";
        this[Properties.children] = string.IsNullOrWhiteSpace(childrenString) ? childString : childrenString + Archive.Data.Util.comma + childString;
      }
      return child;
    }

    public void Export() {
      if (files.Count > 0) {
        System.IO.Directory.CreateDirectory(destinationPath);
        if (files.Count > 1) {
          var directory = PathUtil.GetChildPath(originDirectory, IdUtil.GetId());
          log.DebugFormat("createZipDirectory: {0}", directory);
          var propertiesFile = new System.IO.FileInfo(PathUtil.GetChildPath(directory, Archive.Data.Util.propertiesUri));
          propertiesFile.Directory.Create();
          var dxObject = this.DxObject != null ?  this.DxObject.Clone() : new DxObject();
          if (dxObject != null) {
            // Keys starting with '-' are left out, and a value DxObject rejects is logged and
            // skipped instead of failing the export.
            foreach (var kv in this.Where(c => c.Key[0] != '-')) {
              try {
                dxObject.SetPropertyValue(kv.Key, kv.Value);
              }
              catch (Exception ex) {
                log.Debug($"{kv.Key}: {kv.Value}", ex);
              }
            }
            // The properties file inside the zip gets an empty list; the values travel in the
            // sidecar saved below.
            SerializerUtil.Serialize(propertiesFile, new PropertySection() { Properties = new List<Property>() });
          }
          else {
            SerializerUtil.Serialize(propertiesFile, new PropertySection() { Properties = this.Where(c => c.Value != null).Select(c => new Property(c)).ToList() });
          }

          // Cutting the staging prefix keeps each file's relative path: with originDirectory
          // "C:\s\a", file "C:\s\a\x\f.pdf" goes to "\x\f.pdf" under the zip folder.
          int fileIndex = originDirectory.Length;
          files.ForEach(f => FileUtil.TryAdd(f, PathUtil.GetChildPath(directory, f.Substring(fileIndex)), AddType.Replace, false, false));

          // The zip is named after the temporary folder plus the store extension, and stays in
          // staging until copied out.
          var createZipPath = directory + extension + Archive.Data.Util.zipFileUriExtension;
          log.DebugFormat("createZipPath: {0}", createZipPath);
          new FastZip().CreateZip(createZipPath, directory, true, Archive.Data.Util.nullSlash);
          dxObject = dxObject ?? this.DxObject;
          if (dxObject != null) {
            dxObject.Save(PathUtil.GetDestinationPath(createZipPath, this.destinationPath) + Archive.Data.Util.propertiesUriExtension);
          }
          FileHandler.TryAdd(createZipPath, PathUtil.GetDestinationPath(createZipPath, this.destinationPath), AddType.AddUniqueStamp, false, false);
        }
        else {
          var dxObject = this.DxObject != null ? this.DxObject.Clone() : new DxObject();
          foreach (var kv in this.Where(c => c.Key[0] != '-')) {
            try {
              dxObject.SetPropertyValue(kv.Key, kv.Value);
            }
            catch (Exception ex) {
              log.Debug($"{kv.Key}: {kv.Value}", ex);
            }
          }

          {
            // The destination name is fixed first so the sidecar and the moved file share it.
            var file = FileHandler.Create(PathUtil.GetDestinationPath(files[0], this.destinationPath), AddType.MoveUniqueStamp);
            log.DebugFormat("type addFile: {0}", file);
            dxObject.Save(file + Archive.Data.Util.propertiesUriExtension);
            if (copyDeleteReplace) {
              FileHandler.TryAdd(files[0], file, AddType.Replace, true, true);
            }
            else {
              FileHandler.TryAdd(files[0], file, AddType.Replace, false, false);
            }
          }
        }
      }
      // Children export after this store even when it has no files of its own.
      children.ForEach(c => c.Export());
    }

    /// <summary>
    /// Children go first, and a failed delete is only logged, so calling Delete from a finally
    /// block never hides the export's own exception.
    /// </summary>
    public void Delete() {
      children.ForEach(c => c.Delete());
      try {
        FileUtil.Delete(this.originDirectory, true, true);
      }
      catch (Exception ex) {
        log.Error($"Error deleting directory, '{this.originDirectory}'. ", ex);
      }
    }
  }
}
