/*
 * Treats a file and its same-named sibling files as one unit, so they can be moved, copied or
 * deleted together. The first element is the primary file. The constructor adds it, and Initialize
 * then scans its folder for companions. TryAdd moves the primary first. Only if that succeeds does
 * it send each companion to the primary's new path with the companion's own extension, so a
 * renamed primary keeps its companions beside it.
 */
using log4net;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tools.Utilities.Util;

namespace Tools.Utilities.FileHandling
{
    public class FileGroupHandler : List<FileHandler>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FileGroupHandler));

        #region Constructor

        public FileGroupHandler(FileHandler fileHandler, string type = null)
        {
            Add(fileHandler);
            Initialize(type);
        }

        public FileGroupHandler(string path, string type = null)
            : this(new FileHandler(path), type)
        {
        }

        private void Initialize(string type)
        {
            string fileName = PathUtil.GetFile(this[0].Path);

            // Companions are found with the pattern fileName + ".*" in the primary's folder. A
            // name is kept only when the text after fileName is non-blank, has no dot past its
            // first character, differs from the primary's extension ignoring case, and passes
            // PathUtil.ContainsType for type. For example, a trailing ".xml" is kept while
            // ".old.xml" is dropped.
            AddRange(Directory.GetFiles(PathUtil.GetParentPath(this[0].Path), fileName + ".*")
                .Where(p =>
                {
                    string suffix = PathUtil.GetFile(p, "\t").Substring(fileName.Length);

                    return !string.IsNullOrWhiteSpace(suffix) && suffix.LastIndexOf('.') <= 0 && !suffix.Equals(this[0].Extension, System.StringComparison.OrdinalIgnoreCase)
                        && PathUtil.ContainsType(suffix, type);
                })
                .Select(p => new FileHandler(p)));
        }

        #endregion Constructor

        #region Add

        public FileHandler Add(string path)
        {
            // The lookup ignores case, so adding a path already in the group returns the existing
            // handler instead of a duplicate.
            FileHandler fileHandler = this.FirstOrDefault(h => h.Path.Equals(path, System.StringComparison.OrdinalIgnoreCase));

            if (fileHandler != null)
                return fileHandler;

            fileHandler = new FileHandler(path);

            base.Add(fileHandler);

            return fileHandler;
        }

        #endregion Add

        #region Delete

        public bool TryDelete(FileHandler fileHandler, int tryCount = 3, int interval = 99)
        {
            // If the delete still fails after its retries, the exception propagates and the
            // handler stays in the list.
            fileHandler.TryDelete(tryCount, interval);

            return Remove(fileHandler);
        }

        public void TryDelete(int tryCount = 3, int interval = 99)
        {
            // Handlers remain in the list, and the first delete that throws stops the rest.
            ForEach(h => h.TryDelete(tryCount, interval));
        }

        #endregion Delete

        #region TryAdd

        public bool TryAdd(string destinationPath, AddType type = AddType.Error, bool copy = false, bool delete = false, int tryCount = 3, int interval = 99)
        {
            if (this[0].TryAdd(Util.ConvertPath(destinationPath), type, copy, delete, tryCount, interval))
            {
                foreach (FileHandler fileHandler in this.Skip(1))
                {
                    // By this point this[0].Path already points at the primary's new location. For
                    // example, "D:\out\a_1.pdf" sends a ".xml" companion to "D:\out\a_1.xml",
                    // replacing any file there. Companion results are not checked.
                    fileHandler.TryAdd(Path.ChangeExtension(this[0].Path, fileHandler.Extension), AddType.Replace, copy, delete, tryCount, interval);
                }

                return true;
            }

            return false;
        }

        public bool TryAddToDirectory(string destinationDirectory, AddType type = AddType.Error, bool copy = false, bool delete = false, int tryCount = 3, int interval = 99)
        {
            return TryAdd(this[0].Path.GetDestinationPath(destinationDirectory), type, copy, delete, tryCount, interval);
        }

        #endregion TryAdd

        public override string ToString()
        {
            return string.Join(",", this);
        }
    }
}
