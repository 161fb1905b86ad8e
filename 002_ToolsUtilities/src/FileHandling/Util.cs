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
        /// Shortens folder names longer than 20 characters, starting from the last, cutting each to
        /// no less than 24 characters until the path fits. For example, a path 10 over with a
        /// 40-character last folder loses 10 characters from that folder.
        /// </summary>
        public static string ConvertDirectory(string directory, int length = 242)
        {
            int diff = directory.Length - length;

            if (diff > 0)
            {
                string[] strs = directory.Split('/', '\\');
                int index = Array.FindLastIndex(strs, s => s.Length > 20);

                while (index > -1)
                {
                    string str = strs[index];
                    // The cut takes at most str.Length - 24 from a folder. Folders of 21 to 24
                    // characters therefore match the search but cannot be shortened.
                    int diff2 = Math.Max(0, Math.Min(str.Length - 24, diff));

                    strs[index] = str = str.Substring(0, str.Length - diff2);

                    if ((diff -= diff2) <= 0)
                        return string.Join("\\", strs);

                    index = Array.FindLastIndex(strs, index - 1, s => s.Length > 20);
                }

                log.Error(string.Format("Destination directory {0} is too long ({1})", directory, length));

                // Throws when all long folders are used up and the path still exceeds the length.
                throw new PathTooLongException("Destination directory is too long");
            }

            return directory;
        }

        /// <summary>
        /// Trims the name part to the length and keeps an extension of up to four characters after
        /// the dot. A trailing ".DX_" is taken off first and written back as ".dx_".
        /// </summary>
        public static string ConvertFile(string file, int length = 120, bool fixOriginalExtension = true)
        {
            string str1 = file;
            string str2;

            if (str1.IsExtension(".DX_"))
            {
                str1 = str1.Substring(0, str1.Length - 4);
                str2 = ".dx_";
            }
            else
                str2 = "";

            int diff = str1.Length - length;

            log.DebugFormat("diff: {0}", diff);

            int index = str1.LastIndexOf('.');
            string str3;

            // A dot more than five characters from the end is treated as part of the name, not as
            // an extension.
            if (index < 0 || index < str1.Length - 5)
                str3 = "";
            else
            {
                str3 = str1.Substring(index);
                str1 = str1.Substring(0, index);
            }

            log.DebugFormat("str1: {0}, str2: {1}, str3: {2}", str1, str2, str3);

            // The cut is worked out on the name plus extension, so the extension's characters come
            // out of the name.
            if (diff > 0)
                str1 = str1.Substring(0, str1.Length - diff);

            if (str3.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                if (str1 != "")
                {
                    // For PDFs, dots in the last five characters of the name become underscores,
                    // so a leftover extension such as "x.doc" cannot be mistaken for the real one.
                    // A trailing space also becomes an underscore.
                    if (fixOriginalExtension)
                        str1 = str1.Length > 5 ? str1.Substring(0, str1.Length - 5) + str1.Substring(str1.Length - 5).Replace('.', '_') : str1.Replace('.', '_');

                    if (str1.EndsWith(" "))
                        str1 = str1.Substring(0, str1.Length - 1) + "_";
                }
                else
                    str1 = "Untitled";
            }

            return str1 + str3 + str2;
        }

        public static string ConvertPath(string path)
        {
            int length1 = 260;
            string parentPath = PathUtil.GetParentPath(path);

            parentPath = ConvertDirectory(parentPath);

            // Leaves room in the total of 259 for the separator, a "_n" suffix and the
            // extension. For example, a 200-character folder leaves 49 characters for the name.
            int length2 = 259 - parentPath.Length - 5 - 5;

            if (length2 > length1)
                length2 = length1;

            return PathUtil.GetChildPath(parentPath, ConvertFile(PathUtil.GetFile(path), length2));
        }

        #endregion Convert
    }
}
