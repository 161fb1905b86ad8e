/*
 * Wraps one file, held either as a path string or as a cached FileInfo, and moves, copies, deletes
 * and renames it with retries. The Path and File setters each clear the other field, and the
 * getters rebuild the missing one on demand, so both describe the same file. IOExceptions are
 * retried after a delay that doubles on each attempt. After a successful move or copy the handler
 * points at the new location, which is how FileGroupHandler reads the primary's new path. TryLock
 * renames the file to a ".~x~" name and Unlock renames it back.
 */
using log4net;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Tools.Utilities.Util;

namespace Tools.Utilities.FileHandling
{
    public class FileHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FileHandler));

        private string path;
        private FileInfo file;

        #region Properties

        public string Path
        {
            get { return path ?? (path = File.FullName); }
            set
            {
                path = value;
                file = null;
            }
        }

        public FileInfo File
        {
            get { return file ?? (file = new FileInfo(path)); }
            set
            {
                file = value;
                path = null;
            }
        }

        public string Extension
        {
            // Uses the cached FileInfo if there is one and otherwise the path string, so neither
            // this property nor Exists forces a FileInfo to be created.
            get { return file == null ? System.IO.Path.GetExtension(path) : file.Extension; }
        }

        public bool Exists
        {
            get { return file == null ? System.IO.File.Exists(path) : file.Exists; }
        }

        #endregion Properties

        #region Constructor

        public FileHandler(string path)
        {
            this.path = path;
        }

        public FileHandler(FileInfo file)
        {
            this.file = file;
        }

        /// <summary>
        /// Only a cached FileInfo holds state that can go stale. A handler holding just a path
        /// checks the disk on each use of Exists anyway.
        /// </summary>
        public void Refresh()
        {
            if (file != null)
                file.Refresh();
        }

        #endregion Constructor

        #region Touch

        public void Touch()
        {
            File.Touch();
        }

        #endregion Touch

        #region Delete

        /// <summary>
        /// Each IOException uses one of tryCount attempts. With the defaults of 3 and 99, the waits
        /// are 99 ms and then 198 ms, and the third failure is rethrown. A tryCount of 1 or less
        /// rethrows the first failure, and exceptions other than IOException are not caught.
        /// </summary>
        public void TryDelete(int tryCount = 3, int interval = 99)
        {
            while (true)
            {
                try
                {
                    FileUtil.Delete(File);
                }
                catch (IOException ex)
                {
                    if ((tryCount -= 1) < 1)
                        throw;

                    log.Debug(ex);

                    Thread.Sleep(interval);
                    interval <<= 1;

                    // Drops cached attributes so the next attempt sees the file's current state.
                    Refresh();

                    continue;
                }

                break;
            }
        }

        #endregion Delete

        #region Lock

        /// <summary>
        /// Returns false when the file does not exist and true once it has been renamed to Path +
        /// ".~x~". Other IOExceptions are retried with doubling waits, as in TryDelete. The lock
        /// name is fixed before the loop, so every attempt targets the same name.
        /// </summary>
        public bool TryLock(bool replace = false, int tryCount = 3, int interval = 99)
        {
            String destinationPath = Path + ".~x~";

            while (true)
            {
                try
                {
                    if (replace)
                        destinationPath.Delete(false, false);

                    if (FileAttributes.ReadOnly == (File.Attributes & FileAttributes.ReadOnly))
                    {
                        // XOR clears the flag here because the check above has just shown it is
                        // set.
                        File.Attributes ^= FileAttributes.ReadOnly;
                    }

                    File.MoveTo(destinationPath);

                    // FileInfo.MoveTo moves the cached FileInfo to the new name. Clearing path
                    // therefore makes Path rebuild from it and report the ".~x~" name.
                    path = null;

                    return true;
                }
                catch (IOException ex)
                {
                    if (ex is FileNotFoundException)
                        return false;

                    if ((tryCount -= 1) < 1)
                        throw;

                    uint hr = (uint)Marshal.GetHRForException(ex);

                    log.Debug(string.Format("Lock error (path: {0}, hr: {1})", path, hr), ex);

                    if (hr == 0x80070050 && !replace)
                        throw;

                    Thread.Sleep(interval);
                    interval <<= 1;

                    Refresh();
                }
            }
        }

        public void Unlock()
        {
            // Precondition: Path contains ".~x~", as it does after TryLock. Everything from the
            // last occurrence on is dropped, so "C:\d\a.pdf.~x~" returns to "C:\d\a.pdf". Without
            // the marker, LastIndexOf gives -1 and Substring throws.
            string destinationPath = Path.Substring(0, Path.LastIndexOf(".~x~"));

            // Any file now at the original name is deleted so that MoveTo does not fail on an
            // existing target.
            if (System.IO.File.Exists(destinationPath))
                System.IO.File.Delete(destinationPath);

            if (FileAttributes.ReadOnly == (File.Attributes & FileAttributes.ReadOnly))
            {
                File.Attributes ^= FileAttributes.ReadOnly;
            }

            File.MoveTo(destinationPath);

            path = null;
        }

        #endregion Lock

        #region Add

        /// <summary>
        /// Opens a write stream for destinationPath according to type and may change
        /// destinationPath through ref. Error throws if the file exists. Replace and Copy create or
        /// truncate. Ignore returns null when the file exists. Suffix picks a free numbered name.
        /// Any other type gets null. The caller must dispose the stream.
        /// </summary>
        public static FileStream Create(ref string destinationPath, AddType type)
        {
            switch (type)
            {
                case AddType.Error:
                    return System.IO.File.Open(destinationPath, FileMode.CreateNew, FileAccess.Write, FileShare.None);

                case AddType.Ignore:
                    try
                    {
                        // An IOException raised between this check and the open is logged and
                        // falls through to return null when its HRESULT is 0x80070050; any other
                        // is rethrown.
                        if (!System.IO.File.Exists(destinationPath))
                            return Create(ref destinationPath, AddType.Error);
                    }
                    catch (IOException ex)
                    {
                        uint hr = (uint)Marshal.GetHRForException(ex);

                        log.Debug(string.Format("Create error (destinationPath: {0}, hr: {1})", destinationPath, hr), ex);

                        if (hr != 0x80070050)
                            throw;
                    }

                    return null;

                case AddType.Replace:
                case AddType.Copy:
                    return System.IO.File.Open(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None);

                case AddType.Suffix:
                    // Makes up to 99 attempts. Each asks GetDestinationPath for an unused name and
                    // tries to create it exclusively. Another name is tried only when the open
                    // fails with HRESULT 0x80070050.
                    int tryCount = 99;

                    while (true)
                    {
                        destinationPath = GetDestinationPath(destinationPath);

                        log.DebugFormat("destinationPath: {0}", destinationPath);

                        try
                        {
                            return Create(ref destinationPath, AddType.Error);
                        }
                        catch (IOException ex)
                        {
                            if ((tryCount -= 1) < 1)
                                throw;

                            uint hr = (uint)Marshal.GetHRForException(ex);

                            log.Debug(string.Format("Create error (destinationPath: {0}, hr: {1})", destinationPath, hr), ex);

                            if (hr != 0x80070050)
                                throw;
                        }
                    }
            }

            return null;
        }

        /// <summary>
        /// Returns the path unchanged when neither a file nor a folder has that name. Otherwise it
        /// splits the name at the first dot of the last segment and numbers the stem: "a.tar.gz"
        /// tries "a_1.tar.gz", then "a_2.tar.gz", and so on. A trailing "_" plus one to five digits
        /// is taken as an earlier number, so "rep_7.pdf" continues at "rep_8.pdf".
        /// </summary>
        public static string GetDestinationPath(string destinationPath)
        {
            if (System.IO.File.Exists(destinationPath) || Directory.Exists(destinationPath))
            {
                string prefix, extension;
                int length = destinationPath.IndexOf('.', destinationPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);

                if (length > -1)
                {
                    prefix = destinationPath.Substring(0, length);
                    extension = destinationPath.Substring(length);
                }
                else
                {
                    prefix = destinationPath;
                    extension = "";
                }

                int number;

                if (Regex.IsMatch(prefix, "_\\d{1,5}$"))
                {
                    length = prefix.LastIndexOf('_');
                    number = int.Parse(prefix.Substring(length + 1)) + 1;
                    prefix = prefix.Substring(0, length);
                }
                else
                    number = 1;

                do
                {
                    destinationPath = prefix + "_" + (number++).ToString() + extension;
                }
                while (System.IO.File.Exists(destinationPath) || Directory.Exists(destinationPath));
            }

            return destinationPath;
        }

        /// <summary>
        /// Creates or truncates the file according to type, closes it at once and returns the name
        /// actually used, which Suffix may have changed. The null stream that Ignore can return is
        /// accepted by using.
        /// </summary>
        public static string Create(string destinationPath, AddType type)
        {
            using (Create(ref destinationPath, type))
            { }

            return destinationPath;
        }

        /// <summary>
        /// Copies or moves the file to destinationPath and then points this handler at the result.
        /// It returns false when the source is missing, the target already equals the source and
        /// copy is not set, or Ignore finds the target already there.
        /// </summary>
        public bool TryAdd(string destinationPath, AddType type = AddType.Error, bool copy = false, bool delete = false, int tryCount = 3, int interval = 99)
        {
            // AddType.Copy implies copy even when the flag is false. When not copying and the
            // target equals Path ignoring case, nothing is done and false is returned. A missing
            // source also gives false.
            copy |= type == AddType.Copy;
            if (copy || !Path.Equals(destinationPath, StringComparison.OrdinalIgnoreCase))
            {
                if (System.IO.File.Exists(Path))
                {
                    Directory.CreateDirectory(PathUtil.GetParentPath(destinationPath));

                    while (true)
                    {
                        bool fileCreated = false;

                        try
                        {
                            // The stream copy is used in every case except one: a plain Replace
                            // move onto an existing target for which PathUtil.GetRootPath returns
                            // a non-blank value. That case uses FileInfo.Replace instead.
                            if (copy || type != AddType.Replace || string.IsNullOrWhiteSpace(PathUtil.GetRootPath(Path, destinationPath)) || !System.IO.File.Exists(destinationPath))
                            {
                                using (FileStream inputStream = File.OpenRead())
                                {
                                    try
                                    {
                                        using (FileStream outputStream = Create(ref destinationPath, type))
                                        {
                                            if (outputStream == null)
                                            {
                                                return false;
                                            }

                                            // The flag is set only once the output is open, so the
                                            // catch below deletes a partly written target but not
                                            // a target whose open failed. The flag is reset before
                                            // rethrowing so that the outer loop may retry.
                                            fileCreated = true;
                                            inputStream.CopyTo(outputStream);
                                        }
                                    }
                                    catch
                                    {
                                        if (fileCreated)
                                        {
                                            destinationPath.Delete(false, false);
                                            fileCreated = false;
                                        }

                                        throw;
                                    }
                                }

                                // A move, or a copy with delete set, removes the source
                                // afterwards. The handler then points at the destination,
                                // including any name changed by Suffix.
                                if (!copy | delete)
                                    TryDelete();

                                path = destinationPath;
                                file = null;
                            }
                            else
                            {
                                if (FileAttributes.ReadOnly == (File.Attributes & FileAttributes.ReadOnly))
                                {
                                    File.Attributes ^= FileAttributes.ReadOnly;
                                }

                                try
                                {
                                    // FileInfo.Replace puts this file in place of the target with
                                    // no backup and returns the target's FileInfo, so the handler
                                    // now describes the destination.
                                    file = File.Replace(destinationPath, null);
                                }
                                catch (IOException ex)
                                {
                                    log.Error(string.Format("File.Replace error (path: {0}, destinationPath: {1}", path, destinationPath), ex);

                                    // On failure, falls back to a stream copy with copy and delete
                                    // set. That copy overwrites the target, then deletes the
                                    // source, and uses the default retry settings.
                                    return TryAdd(destinationPath, AddType.Replace, true, true);
                                }

                                fileCreated = true;
                                path = null;
                            }

                            return fileCreated;
                        }
                        catch (IOException ex)
                        {
                            // A source that disappears gives false instead of a retry.
                            if (ex is FileNotFoundException)
                                return false;

                            // Once the target is complete, later errors such as a failed source
                            // delete are rethrown rather than retried, so the copy is not
                            // repeated. Other IOExceptions back off as in TryDelete.
                            if (fileCreated || (tryCount -= 1) < 1)
                                throw;

                            log.Debug(string.Format("Add file error (path: {0}, destinationPath: {1})", path, destinationPath), ex);

                            Thread.Sleep(interval);
                            interval <<= 1;

                            Refresh();
                        }
                    }
                }
            }

            return false;
        }

        public bool TryAddToDirectory(string destinationDirectory, AddType type = AddType.Error, bool copy = false, bool delete = false, int tryCount = 3, int interval = 99)
        {
            return TryAdd(PathUtil.GetDestinationPath(File, destinationDirectory), type, copy, delete, tryCount, interval);
        }

        /// <summary>
        /// Returns the handler's new path on success and null when TryAdd reports false.
        /// </summary>
        private static string TryAdd(FileHandler fileHandler, string destinationPath, AddType type, bool copy, bool delete = false)
        {
            if (!fileHandler.TryAdd(destinationPath, type, copy, delete))
                return null;

            return fileHandler.Path;
        }

        public static string TryAdd(string path, string destinationPath, AddType type = AddType.Error, bool copy = false, bool delete = false)
        {
            return TryAdd(new FileHandler(path), destinationPath, type, copy, delete);
        }

        public static string TryAdd(FileInfo file, string destinationPath, AddType type = AddType.Error, bool copy = false, bool delete = false)
        {
            return TryAdd(new FileHandler(file), destinationPath, type, copy, delete);
        }

        private static string TryAddToDirectory(FileHandler fileHandler, string destinationDirectory, AddType type, bool copy, bool delete = false)
        {
            if (!fileHandler.TryAddToDirectory(destinationDirectory, type, copy, delete))
                return null;

            return fileHandler.Path;
        }

        public static string TryAddToDirectory(string path, string destinationDirectory, AddType type = AddType.Error, bool copy = false, bool delete = false)
        {
            return TryAddToDirectory(new FileHandler(path), destinationDirectory, type, copy, delete);
        }

        public static string TryAddToDirectory(FileInfo file, string destinationDirectory, AddType type = AddType.Error, bool copy = false, bool delete = false)
        {
            return TryAddToDirectory(new FileHandler(file), destinationDirectory, type, copy, delete);
        }

        #endregion Add

        #region Delete

        public static void TryDelete(string path)
        {
            new FileHandler(path).TryDelete();
        }

        public static void TryDelete(FileInfo file)
        {
            new FileHandler(file).TryDelete();
        }

        #endregion Delete

        public override string ToString()
        {
            return Path;
        }
    }
}
