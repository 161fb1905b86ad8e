/*
 * Shortens paths to fit length limits. ConvertPath splits a path into folder and file name, trims
 * the folder with ConvertDirectory, then trims the name with ConvertFile to whatever room the
 * folder leaves.
 */
using log4net;
using System;
using System.IO;
using Tools.Utilities.Util;

namespace Tools.Utilities.FileHandling
{
    public static class Util
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Util));

        #region Convert

        /// <summary>
        /// Trims folders longer than 20 characters, starting from the last and moving left, until
        /// the total fits length. For example, 250 characters against 242 gives diff 8, so a last
        /// folder of 40 characters is cut to 32. A shortened result is joined with backslashes even
        /// if the input used '/'. If it is still too long after every folder has been tried, the
        /// error is logged and PathTooLongException is thrown.
        /// </summary>
        public static string ConvertDirectory(string directory, int length = 242)
        {
            int diff = directory.Length - length;

            if (diff > 0)
            {
                string[] folders = directory.Split('/', '\\');
                int index = Array.FindLastIndex(folders, s => s.Length > 20);

                while (index > -1)
                {
                    string folder = folders[index];
                    // The cut takes at most folder.Length - 24 from a folder. Folders of 21 to 24
                    // characters therefore match the search but cannot be shortened.
                    int cut = Math.Max(0, Math.Min(folder.Length - 24, diff));

                    folders[index] = folder = folder.Substring(0, folder.Length - cut);

                    if ((diff -= cut) <= 0)
                        return string.Join("\\", folders);

                    index = Array.FindLastIndex(folders, index - 1, s => s.Length > 20);
                }

                log.Error(string.Format("Destination directory {0} is too long ({1})", directory, length));

                throw new PathTooLongException("Destination directory is too long");
            }

            return directory;
        }

        /// <summary>
        /// A trailing ".DX_" is set aside before measuring and added back as ".dx_", so the result
        /// can exceed length by those 4 characters.
        /// </summary>
        public static string ConvertFile(string file, int length = 120, bool fixOriginalExtension = true)
        {
            string name = file;
            string dxExtension;

            if (name.IsExtension(".DX_"))
            {
                name = name.Substring(0, name.Length - 4);
                dxExtension = ".dx_";
            }
            else
                dxExtension = "";

            int diff = name.Length - length;

            log.DebugFormat("diff: {0}", diff);

            int index = name.LastIndexOf('.');
            string extension;

            // Only a last dot within the final five characters counts as an extension, so ".pdf"
            // and ".docx" are split off while a longer tail stays in the name.
            if (index < 0 || index < name.Length - 5)
                extension = "";
            else
            {
                extension = name.Substring(index);
                name = name.Substring(0, index);
            }

            log.DebugFormat("str1: {0}, str2: {1}, str3: {2}", name, dxExtension, extension);

            // diff was measured before the extension was split off, so cutting it from the stem
            // alone makes stem plus extension fit. For example, "abcdefghij.pdf" with length 12
            // becomes "abcdefgh.pdf".
            if (diff > 0)
                name = name.Substring(0, name.Length - diff);

            if (extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                if (name != "")
                {
                    // Dots in the stem's last five characters become underscores, so
                    // "report.doc.pdf" becomes "report_doc.pdf".
                    if (fixOriginalExtension)
                        name = name.Length > 5 ? name.Substring(0, name.Length - 5) + name.Substring(name.Length - 5).Replace('.', '_') : name.Replace('.', '_');

                    if (name.EndsWith(" "))
                        name = name.Substring(0, name.Length - 1) + "_";
                }
                else
                    name = "Untitled";
            }

            return name + extension + dxExtension;
        }

        public static string ConvertPath(string path)
        {
            int maxLength = 260;
            string parentPath = PathUtil.GetParentPath(path);

            parentPath = ConvertDirectory(parentPath);

            // Leaves room in the total of 259 for the separator, a "_n" suffix and the
            // extension. For example, a 200-character folder leaves 49 characters for the name.
            int fileLength = 259 - parentPath.Length - 5 - 5;

            if (fileLength > maxLength)
                fileLength = maxLength;

            // A folder at the full 242 characters leaves 7 characters for the file name.
            return PathUtil.GetChildPath(parentPath, ConvertFile(PathUtil.GetFile(path), fileLength));
        }

        #endregion Convert
    }
}
