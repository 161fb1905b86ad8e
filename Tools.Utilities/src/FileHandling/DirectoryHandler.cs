/*
 * Wraps one directory, known either by a path string or by a DirectoryInfo, and moves, merges,
 * copies, renames or deletes it with retries. Path and Directory are derived lazily from each
 * other, and setting either one clears the other. TryLock and Unlock rename the directory to and
 * from a ".~x~" suffix. TryAdd either renames the whole directory into place or merges it file by
 * file through FileGroupHandler and FileHandler, recursing into subdirectories. The static
 * overloads wrap a new handler and return its final path, or null.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using Tools.Utilities.Util;

namespace Tools.Utilities.FileHandling {
    public class DirectoryHandler {
        private static readonly ILog log = LogManager.GetLogger(typeof(DirectoryHandler));

        public string Path {
            get {
                // Computed from the DirectoryInfo and cached. After a move it is cleared, so the
                // next read reflects the DirectoryInfo's new location.
                return path ?? (path = Directory.FullName);
            }
            set {
                path = value;
                directory = null;
            }
        }
        public DirectoryInfo Directory {
            get {
                return directory ?? (directory = new DirectoryInfo(path));
            }
            set {
                directory = value;
                path = null;
            }
        }
        public bool Exists {
            get {
                // With a DirectoryInfo, this uses its cached state, which Refresh updates;
                // otherwise it asks the file system about the path.
                return ((directory == null) ? System.IO.Directory.Exists(path) : directory.Exists);
            }
        }
        private string path;
        private DirectoryInfo directory;

        public DirectoryHandler(string path) {
            this.path = path;
        }

        public DirectoryHandler(DirectoryInfo directory) {
            this.directory = directory;
        }

        /// <summary>
        /// Only a DirectoryInfo holds cached state, so with just a path this does nothing.
        /// </summary>
        public void Refresh() {
            if (directory != null) {
                directory.Refresh();
            }
        }

        public void Touch() {
            Directory.Touch();
        }

        /// <summary>
        /// tryCount counts attempts: with the defaults, a failing delete runs three times, sleeping
        /// 99 ms and then 198 ms between attempts, and the third IOException is rethrown.
        /// </summary>
        public void TryDelete(bool recursive = false, int tryCount = 3, int interval = 99) {
            while (true) {
                try {
                    FileUtil.Delete(Directory, recursive);
                    break;
                } catch (IOException e) {
                    if (--tryCount < 1) {
                        throw;
                    }
                    var errorCode = (uint)Marshal.GetHRForException(e);
                    log.Debug(string.Format("Delete error (hr: {0})", errorCode), e);
                    // A non-recursive delete that fails with HRESULT 0x80070091 is rethrown at
                    // once; a recursive delete retries on any IOException.
                    if ((errorCode != 0x80070091) || recursive) {
                        Thread.Sleep(interval);
                        interval <<= 1;
                        Refresh();
                        continue;
                    } else throw;
                }
            }
        }

        public bool TryLock(int tryCount = 3, int interval = 99) {
            // Example: C:\data\job becomes C:\data\job.~x~. Any directory already at that name is
            // deleted first.
            var destinationPath = Path + ".~x~";
            while (true) {
                try {
                    if (System.IO.Directory.Exists(destinationPath)) {
                        FileUtil.Delete(destinationPath, true, false);
                    }
                    if (Directory.Attributes.HasFlag(FileAttributes.ReadOnly)) {
                        Directory.Attributes &= ~FileAttributes.ReadOnly;
                    }
                    Directory.MoveTo(destinationPath);
                    // MoveTo points the DirectoryInfo at the new location, and clearing path makes
                    // Path read that location, so Path now ends in .~x~ as Unlock expects.
                    path = null;
                    return true;
                } catch (DirectoryNotFoundException) {
                    return false;
                } catch (IOException e) {
                    if (--tryCount < 1) {
                        throw;
                    }
                    var errorCode = (uint)Marshal.GetHRForException(e);
                    log.Debug(string.Format("Lock error (path: {0}, hr: {1})", path, errorCode), e);
                    // Same rule as a non-recursive TryDelete: HRESULT 0x80070091 is rethrown at
                    // once, and other errors are retried with doubling sleeps.
                    if (errorCode != 0x80070091) {
                        Thread.Sleep(interval);
                        interval <<= 1;
                        Refresh();
                        continue;
                    } else throw;
                }
            }
        }

        public void Unlock() {
            // Cuts from the last .~x~, turning C:\data\job.~x~ back into C:\data\job. A Path
            // without the suffix gives -1, and Substring then throws ArgumentOutOfRangeException.
            // No retry is made.
            var destinationPath = Path.Substring(0, Path.LastIndexOf(".~x~"));
            if (System.IO.Directory.Exists(destinationPath)) {
                FileUtil.Delete(destinationPath, true, false);
            }
            if (Directory.Attributes.HasFlag(FileAttributes.ReadOnly)) {
                Directory.Attributes &= ~FileAttributes.ReadOnly;
            }
            Directory.MoveTo(destinationPath);
            path = null;
        }

        /// <summary>
        /// Merges the contents of path into destinationPath. Archivable files are grouped first,
        /// and each group member is recorded so that the loose-file loop handles only files no
        /// group claimed. IOExceptions from single files or groups are logged and skipped, but
        /// errors from subdirectories propagate.
        /// </summary>
        private static void TryAdd(string path, string destinationPath, AddType type = AddType.Error, bool copy = false, bool delete = false, int tryCount = 3, int interval = 99) {
            System.IO.Directory.CreateDirectory(destinationPath);
            var filePaths = System.IO.Directory.GetFiles(path);
            var handledFilePaths = new System.Collections.Generic.HashSet<string>();
            foreach (var fileGroupHandler in filePaths.Where(p => p.IsArchivable()).Select(p => new FileGroupHandler(p))) {
                handledFilePaths.UnionWith(fileGroupHandler.Select(h => h.Path));
                try {
                    fileGroupHandler.TryAddToDirectory(destinationPath, type, copy, delete, tryCount, interval);
                } catch (IOException e) {
                    log.Error(string.Format("File group handler error (fileGroupHandler: {0})", fileGroupHandler), e);
                }
            }
            foreach (var fileHandler in filePaths.Except(handledFilePaths).Select(f => new FileHandler(f))) {
                try {
                    fileHandler.TryAddToDirectory(destinationPath, type, copy, delete, tryCount, interval);
                } catch (IOException e) {
                    log.Error(string.Format("File handler error (fileHandler: {0})", fileHandler), e);
                }
            }
            // Each subdirectory is added beneath destinationPath through the instance method, so
            // the same rules apply at every level.
            foreach (var directoryHandler in System.IO.Directory.GetDirectories(path).Select(p => new DirectoryHandler(p))) {
                directoryHandler.TryAddToDirectory(destinationPath, type, copy, delete, tryCount, interval);
            }
            // When moving, the source is deleted non-recursively, which succeeds only if
            // everything was moved out; if it fails, the error is logged.
            if (!copy) {
                try {
                    System.IO.Directory.Delete(path);
                } catch (IOException e) {
                    log.Error(string.Format("Delete directory error (path: {0})", path), e);
                }
            }
        }

        /// <summary>
        /// Returns false if the source is missing. A move to a destination that does not exist is
        /// one rename after creating its parent. Copying, or a destination that already exists,
        /// uses the recursive merge. An IOException reruns the whole step on whatever remains, up
        /// to tryCount attempts with doubling sleeps.
        /// </summary>
        public bool TryAdd(string destinationPath, AddType type = AddType.Error, bool copy = false, bool delete = false, int tryCount = 3, int interval = 99) {
            if (System.IO.Directory.Exists(Path)) {
                while (true) {
                    try {
                        if (copy || System.IO.Directory.Exists(destinationPath)) {
                            TryAdd(Path, destinationPath, type, copy, delete, tryCount, interval);
                        } else {
                            new DirectoryInfo(destinationPath).Parent.Create();
                            if (Directory.Attributes.HasFlag(FileAttributes.ReadOnly)) {
                                Directory.Attributes &= ~FileAttributes.ReadOnly;
                            }
                            Directory.MoveTo(destinationPath);
                        }
                        // From here on, the handler points at the destination, so the static
                        // wrappers return the new path.
                        path = destinationPath;
                        directory = null;
                        return true;
                    } catch (DirectoryNotFoundException) {
                        return false;
                    } catch (IOException e) {
                        if (--tryCount < 1) {
                            throw;
                        }
                        log.Debug(string.Format("Add directory error (path: {0}, destinationPath: {1})", path, destinationPath), e);
                        Thread.Sleep(interval);
                        interval <<= 1;
                        Refresh();
                        continue;
                    }
                }
            } else return false;
        }

        public bool TryAddToDirectory(string destinationDirectory, AddType type = AddType.Error, bool copy = false, bool delete = false, int tryCount = 3, int interval = 99) {
            // The target path is derived from destinationDirectory by GetDestinationPath on this
            // directory.
            return TryAdd(Directory.GetDestinationPath(destinationDirectory), type, copy, delete, tryCount, interval);
        }

        private static string TryAdd(DirectoryHandler directoryHandler, string destinationPath, AddType type, bool copy, bool delete = false) {
            // These helpers use the default tryCount and interval, and return the handler's path
            // after the add, or null on false.
            return directoryHandler.TryAdd(destinationPath, type, copy, delete) ? directoryHandler.Path : null;
        }

        public static string TryAdd(string path, string destinationPath, AddType type = AddType.Error, bool copy = false, bool delete = false) {
            return TryAdd(new DirectoryHandler(path), destinationPath, type, copy, delete);
        }

        public static string TryAdd(DirectoryInfo directory, string destinationPath, AddType type = AddType.Error, bool copy = false, bool delete = false) {
            return TryAdd(new DirectoryHandler(directory), destinationPath, type, copy, delete);
        }

        private static string TryAddToDirectory(DirectoryHandler directoryHandler, string destinationDirectory, AddType type, bool copy, bool delete = false) {
            return directoryHandler.TryAddToDirectory(destinationDirectory, type, copy, delete) ? directoryHandler.Path : null;
        }

        public static string TryAddToDirectory(string path, string destinationDirectory, AddType type = AddType.Error, bool copy = false, bool delete = false) {
            return TryAddToDirectory(new DirectoryHandler(path), destinationDirectory, type, copy, delete);
        }

        public static string TryAddToDirectory(DirectoryInfo directory, string destinationDirectory, AddType type = AddType.Error, bool copy = false, bool delete = false) {
            return TryAddToDirectory(new DirectoryHandler(directory), destinationDirectory, type, copy, delete);
        }

        public static void TryDelete(string path, bool recursive = false) {
            new DirectoryHandler(path).TryDelete(recursive);
        }

        public static void TryDelete(DirectoryInfo directory, bool recursive = false) {
            new DirectoryHandler(directory).TryDelete(recursive);
        }

        public override string ToString() {
            return Path;
        }
    }
}
