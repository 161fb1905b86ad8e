/*
 * Static helpers for Windows-style path strings: joining and splitting segments, parent, relative
 * and common-root paths, special-folder expansion, backup names and extension tests. Several
 * helpers first turn '/' into '\\' and strip one trailing separator, so their results are
 * backslash-separated with no trailing slash. GetPropertiesPath and SetPropertiesPath share one
 * pattern syntax of <token> placeholders. GetPropertiesPath fills a pattern such as
 * "Out\\<kind>\\<id>" from a property dictionary through GetStringValue. SetPropertiesPath reads
 * values back out of a real path by turning each pattern segment into a regex with
 * GetPatternRegex.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Object = System.Object;

namespace Tools.Utilities.Util
{
    public static class PathUtil
    {
        /// <summary>
        /// Characters that Path.GetInvalidFileNameChars reports for the current platform;
        /// ReplaceIllegalCharacters turns each of them into '-'.
        /// </summary>
        private static readonly Char[] illegalCharacters = Path.GetInvalidFileNameChars();
        /// <summary>
        /// Leading spaces, and trailing spaces or dots, are trimmed away entirely rather than
        /// replaced, along with any invalid character at either end.
        /// </summary>
        private static readonly Char[] illegalStartCharacters = new Char[] { ' ' }.Concat(illegalCharacters).ToArray();
        private static readonly Char[] illegalEndCharacters = new Char[] { ' ', '.' }.Concat(illegalCharacters).ToArray();

        public static String ReplaceIllegalCharacters(this String path)
        {
            // Trimming happens first, then each remaining invalid character becomes "-": if ':' is
            // invalid, " a:b. " becomes "a-b". Two invalid characters in a row give two dashes.
            return String.Join("-", path.TrimStart(illegalStartCharacters).TrimEnd(illegalEndCharacters).Split(illegalCharacters));
        }

        public static String AppendBackslash(String path)
        {
            return path.EndsWith("\\") ? path : path + "\\";
        }

        /// <summary>
        /// Joins path with each non-null part using backslashes. '/' becomes '\\', one leading and
        /// one trailing backslash is stripped from every piece, and blank pieces are dropped, so no
        /// doubled separators appear. Example: "C:/dir/" with "/sub/", null, "f.txt" gives
        /// "C:\\dir\\sub\\f.txt".
        /// </summary>
        public static String GetChildPath(this String path, params String[] paths)
        {
            path = path.Replace('/', '\\');
            // A leading "\\\\" or single "\\" is set aside first, since the per-piece stripping
            // below would otherwise remove one of its backslashes.
            Int32 start = path.StartsWith("\\\\") ? 2 : path.StartsWith("\\") ? 1 : 0;
            return path.Substring(0, start) + String.Join("\\", Enumerable.Repeat(path.Substring(start), 1).Concat(paths.Where(p => p != null).Select(p => p.Replace('/', '\\'))).Select(p =>
            {
                Int32 partStart = p.StartsWith("\\") ? 1 : 0;
                Int32 end = p.EndsWith("\\") ? p.Length - 1 : p.Length;
                return end > partStart ? p.Substring(partStart, end - partStart) : null;
            }).Where(p => !String.IsNullOrWhiteSpace(p)));
        }

        public static String GetChildPath(this DirectoryInfo directory, params String[] paths)
        {
            return GetChildPath(directory.FullName, paths);
        }

        /// <summary>
        /// Removes level segments from the end. One trailing separator is dropped first; a level
        /// below 1 returns the path with only that removed, and running out of separators gives "".
        /// Example: "C:\\a\\b\\c\\" at level 2 becomes "C:\\a\\b\\c", the loop cuts it to
        /// "C:\\a\\b" and stops at level 1, and the final cut returns "C:\\a".
        /// </summary>
        public static String GetParentPath(this String path, Int32 level = 1)
        {
            if (String.IsNullOrWhiteSpace(path))
                return null;

            if (path.EndsWith("/") || path.EndsWith("\\"))
                path = path.Substring(0, path.Length - 1);

            if (level < 1)
                return path;

            Int32 index = path.LastIndexOfAny(new Char[] { '/', '\\' });
            if (level > 1)
            {
                // Each pass cuts one segment and finds the new last separator; the return line
                // makes the final cut, so the loop stops once level reaches 1.
                while (index > -1)
                {
                    path = path.Substring(0, index);
                    index = path.LastIndexOfAny(new Char[] { '/', '\\' });
                    if (--level <= 1)
                        break;
                }
            }

            return index > -1 ? path.Substring(0, index) : "";
        }

        public static String GetParentPath(this FileSystemInfo fsInfo)
        {
            return GetParentPath(fsInfo.FullName, 1);
        }

        /// <summary>
        /// Appends paths to the parent through GetChildPath, so "C:\\a\\b.txt" with "c" gives
        /// "C:\\a\\c".
        /// </summary>
        public static String GetParentPath(this String path, params String[] paths)
        {
            return GetParentPath(path, 1).GetChildPath(paths);
        }

        public static String GetParentPath(this String path, Int32 level, params String[] paths)
        {
            return GetParentPath(path, level).GetChildPath(paths);
        }

        public static String GetParentPath(this FileSystemInfo fsInfo, params String[] paths)
        {
            return GetParentPath(fsInfo.FullName, paths);
        }

        /// <summary>
        /// Returns the last segment after one trailing separator is stripped. The tab default means
        /// "keep the extension"; any other value goes to Path.ChangeExtension, where null removes
        /// the extension and "pdf" turns "x.txt" into "x.pdf".
        /// </summary>
        public static String GetFile(this String path, String extension = "\t")
        {
            if (path.EndsWith("/") || path.EndsWith("\\"))
                path = path.Substring(0, path.Length - 1);

            Int32 index = path.LastIndexOfAny(new Char[] { '/', '\\' });
            if (index > -1)
                path = path.Substring(index + 1);

            return extension != "\t" ? Path.ChangeExtension(path, extension) : path;
        }

        /// <summary>
        /// Joins destinationDirectory with the file name of path, following the same tab convention
        /// for the extension.
        /// </summary>
        public static String GetDestinationPath(this String path, String destinationDirectory, String extension = "\t")
        {
            return destinationDirectory.GetChildPath(path.GetFile(extension));
        }

        public static String GetDestinationPath(this FileSystemInfo fsInfo, String destinationDirectory, String extension = "\t")
        {
            return destinationDirectory.GetChildPath(extension != "\t" ? Path.ChangeExtension(fsInfo.Name, extension) : fsInfo.Name);
        }

        public static String GetAbsolutePath(String rootPath, String path)
        {
            // A blank path yields rootPath itself. A rooted path comes back unchanged; only a
            // relative one is appended to rootPath.
            return String.IsNullOrWhiteSpace(path) ? rootPath : !Path.IsPathRooted(path) ? rootPath.GetChildPath(path) : path;
        }

        /// <summary>
        /// Compares case-insensitively after '/' becomes '\\' and one trailing backslash is
        /// removed. Returns "" when both name the same folder, null when path is not under
        /// directory, and path untouched when directory is blank. Example: "C:/Data/x.txt" against
        /// "c:\\data\\" gives "x.txt". "C:\\Database" against "C:\\Data" gives null, because the
        /// prefix must end at a separator.
        /// </summary>
        public static String GetRelativePath(this String path, String directory)
        {
            if (String.IsNullOrWhiteSpace(directory))
                return path;

            path = path.Replace('/', '\\');
            if (path.EndsWith("\\"))
                path = path.Substring(0, path.Length - 1);

            directory = directory.Replace('/', '\\');
            if (directory.EndsWith("\\"))
                directory = directory.Substring(0, directory.Length - 1);

            return directory.Length > path.Length ? null :
                   directory.Length < path.Length ? (path.StartsWith(directory + "\\", StringComparison.OrdinalIgnoreCase) ? path.Substring(directory.Length + 1) : null) :
                   path.Equals(directory, StringComparison.OrdinalIgnoreCase) ? "" : null;
        }

        public static String GetRelativePath(this FileSystemInfo fsInfo, String directory)
        {
            return GetRelativePath(fsInfo.FullName, directory);
        }

        public static String GetRelativePath(this FileSystemInfo fsInfo, DirectoryInfo directory)
        {
            return GetRelativePath(fsInfo, directory.FullName);
        }

        public static Boolean IsChildPath(this String path, String directory)
        {
            // True both for descendants and for the directory itself, since an exact match gives
            // "" rather than null.
            return GetRelativePath(path, directory) != null;
        }

        /// <summary>
        /// A path starting with '%' names an Environment.SpecialFolder member, matched
        /// case-insensitively, up to the first separator; the rest is appended. Example:
        /// "%ApplicationData/Tool" gives GetFolderPath(ApplicationData) followed by "\\Tool".
        /// Enum.Parse throws ArgumentException when the name is not a member.
        /// </summary>
        public static String ResolveSpecialPath(this String path)
        {
            if (String.IsNullOrWhiteSpace(path) || path[0] != '%')
                return path;

            String[] keys = path.Split(new Char[] { '/', '\\' }, 2);
            path = Environment.GetFolderPath((Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), keys[0].Substring(1), true));
            return keys.Length > 1 ? path.GetChildPath(keys[1]) : path;
        }

        /// <summary>
        /// Resolves lazily, each path against the folder of the previous result, so relative
        /// entries chain: ["C:\\a\\b.txt", "c.txt"] yields "C:\\a\\b.txt" then "C:\\a\\c.txt". Only
        /// the first entry is resolved against the given rootPath.
        /// </summary>
        public static IEnumerable<String> ResolveAbsoluteSpecialPaths(this IEnumerable<String> paths, String rootPath = null)
        {
            foreach (String path in paths)
            {
                String absolutePath = GetAbsolutePath(rootPath, ResolveSpecialPath(path));
                yield return absolutePath;
                rootPath = GetParentPath(absolutePath, 1);
            }
        }

        /// <summary>
        /// Finds the longest run of leading segments shared by all paths, split only on '\\'.
        /// Segments are compared case-insensitively but returned with the first path's casing.
        /// Returns null for no paths and "" as soon as some path shares no first segment. Example:
        /// "C:\\a\\b" and "c:\\A\\c" give "C:\\a".
        /// </summary>
        public static String GetRootPath(IEnumerable<String> paths)
        {
            if (paths.Any())
            {
                String[] splitPath = paths.First().Split('\\');
                Int32 length = splitPath.Length;
                foreach (String path in paths.Skip(1))
                {
                    // Zip stops at the shorter path and TakeWhile counts the matching prefix; the
                    // running minimum keeps the shortest common run.
                    length = Math.Min(length, path.Split('\\').Zip(splitPath, (s, t) => s.Equals(t, StringComparison.OrdinalIgnoreCase)).TakeWhile(b => b).Count());
                    if (length < 1)
                        return "";
                }
                return String.Join("\\", splitPath.Take(length));
            }
            return null;
        }

        public static String GetRootPath(params String[] paths)
        {
            return GetRootPath((IEnumerable<String>)paths);
        }

        /// <summary>
        /// Inserts a UTC stamp formatted yyyyMMddHHmmss into the name. With prefix, "stamp_" goes
        /// before the file name that follows the last backslash; otherwise "_stamp" goes before the
        /// extension. Example: "C:\\d\\f.txt" becomes "C:\\d\\f_" plus the stamp plus ".txt".
        /// </summary>
        public static String GetBackupPath(String path, Boolean prefix = false)
        {
            String backup = DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            if (prefix)
            {
                backup += "_";
                Int32 prefixIndex = path.LastIndexOf('\\');
                return prefixIndex > -1 ? path.Substring(0, prefixIndex + 1) + backup + path.Substring(prefixIndex + 1) : backup + path;
            }
            else
            {
                backup = "_" + backup;
                Int32 index = path.LastIndexOf('.');
                // A dot counts as an extension only if it lies after the last backslash, so
                // "C:\\v1.2\\f" gets the stamp appended at the end.
                return index > path.LastIndexOf('\\') ? path.Substring(0, index) + backup + path.Substring(index) : path + backup;
            }
        }

        /// <summary>
        /// Checks the extension, case-insensitively, against a '|' list such as "pdf:scan|txt". A
        /// leading '!' inverts the result, and an entry "ext:sub" hands sub and the path to
        /// subFilter. A blank type matches everything, and a file without an extension returns
        /// false even when inverted.
        /// </summary>
        public static Boolean ContainsType(this String path, String type, Func<String, String, Boolean> subFilter = null)
        {
            if (String.IsNullOrWhiteSpace(type))
                return true;

            String ext = Path.GetExtension(path).ToUpper();
            if (String.IsNullOrWhiteSpace(ext))
                return false;

            Boolean invert = false;
            if (type.StartsWith("!"))
            {
                invert = true;
                type = type.Substring(1);
            }
            // This '|' and the one prefixed below let "|EXT|" match the first and last entries
            // too. ':' becomes '|' so that an entry carrying a sub-filter still ends right after
            // its extension.
            type += '|';

            Int32 index = ('|' + type.Replace(':', '|').ToUpper()).IndexOf("|" + ext.Substring(1) + "|");
            if (index > -1)
            {
                if (subFilter != null)
                {
                    // index pointed at the '|' before the extension in the prefixed string, which
                    // is where the extension starts in type. Adding the extension length without
                    // its dot lands on the character after it. Example: type "pdf:scan|txt|" with
                    // "a.PDF" gives index 0, then 3, where ':' sends "scan" to subFilter.
                    index += ext.Length - 1;
                    if (type[index] == ':')
                        return invert ^ subFilter(type.Substring(index + 1).Split(new Char[] { '|' }, 2)[0], path);
                }
                return !invert;
            }
            return invert;
        }

        public static Boolean IsExtension(this String path, String extension)
        {
            // Path.GetExtension includes the dot, so extension must be given as ".xml", not "xml".
            return Path.GetExtension(path).Equals(extension, StringComparison.OrdinalIgnoreCase);
        }

        public static Boolean IsExtension(this FileSystemInfo fsInfo, String extension)
        {
            return fsInfo.Extension.Equals(extension, StringComparison.OrdinalIgnoreCase);
        }

        public static Boolean IsConfig(String path)
        {
            return IsExtension(path, ".CONFIG");
        }

        public static Boolean IsConfig(FileInfo file)
        {
            return IsExtension(file, ".CONFIG");
        }

        public static Boolean IsXps(this String path)
        {
            return IsExtension(path, ".XPS");
        }

        public static Boolean IsXps(this FileInfo file)
        {
            return IsExtension(file, ".XPS");
        }

        public static Boolean IsPdf(String path)
        {
            return IsExtension(path, ".PDF");
        }

        public static Boolean IsPdf(FileInfo file)
        {
            return IsExtension(file, ".PDF");
        }

        public static Boolean IsPdfRef(String path)
        {
            return IsExtension(path, ".PDFREF");
        }

        public static Boolean IsPdfRef(FileInfo file)
        {
            return IsExtension(file, ".PDFREF");
        }

        public static Boolean IsTxt(String path)
        {
            return IsExtension(path, ".TXT");
        }

        public static Boolean IsTxt(FileInfo file)
        {
            return IsExtension(file, ".TXT");
        }

        public static Boolean IsXml(String path)
        {
            return IsExtension(path, ".XML");
        }

        public static Boolean IsXml(FileInfo file)
        {
            return IsExtension(file, ".XML");
        }

        public static Boolean IsTiff(String path)
        {
            return IsExtension(path, ".TIF") || IsExtension(path, ".TIFF");
        }

        public static Boolean IsTiff(FileInfo file)
        {
            return IsExtension(file, ".TIF") || IsExtension(file, ".TIFF");
        }

        public static Boolean IsArchivable(this String path)
        {
            return IsXps(path) || IsPdf(path) || IsPdfRef(path);
        }

        public static Boolean IsArchivable(this FileInfo file)
        {
            return IsXps(file) || IsPdf(file) || IsPdfRef(file);
        }

        public static Boolean IsLog(String path)
        {
            return IsExtension(path, ".LOG");
        }

        public static Boolean IsLog(FileInfo file)
        {
            // Passes only the extension string, which Path.GetExtension still reads as that same
            // extension.
            return IsLog(file.Extension);
        }

        /// <summary>
        /// Resolves one token "name[:a[:b[:c]]]"; "dt" means the current UTC time. Int64 and Double
        /// take an optional culture name in a. DateTime uses the last part as its format, and a as
        /// culture only when there are three parts, so "dt:yyyyMMdd" formats in the current
        /// culture. Other values are treated as text. A missing name gives null.
        /// </summary>
        private static String GetStringValue(String key, IDictionary<String, Object> propertyValues)
        {
            String[] ids = key.Split(':');
            Object value;
            if (ids[0] == "dt")
                value = DateTime.UtcNow;
            else
                propertyValues.TryGetValue(ids[0], out value);

            if (value != null)
            {
                if (value is Int64)
                {
                    CultureInfo cultureInfo = ids.Length > 1 ? new CultureInfo(ids[1]) : CultureInfo.CurrentCulture;
                    return ((Int64)value).ToString(cultureInfo);
                }
                else if (value is Double)
                {
                    CultureInfo cultureInfo = ids.Length > 1 ? new CultureInfo(ids[1]) : CultureInfo.CurrentCulture;
                    return ((Double)value).ToString(cultureInfo);
                }
                else if (value is DateTime)
                {
                    CultureInfo cultureInfo = ids.Length > 2 ? new CultureInfo(ids[1]) : CultureInfo.CurrentCulture;
                    return ids.Length > 1 ? ((DateTime)value).ToString(ids.Last(), cultureInfo) : ((DateTime)value).ToString(cultureInfo);
                }

                String val = value.ToString();
                if (ids.Length > 1)
                {
                    // Substring form: a is the start index, a negative start counts back from the
                    // end, and b is the length. A b below 1 means "to the end, minus -b". With
                    // "ABCDEF", "k:-3" gives "DEF", "k:1:-2" gives "BCD", and "k:2:10" gives
                    // "CDEF" because the over-long length is cut.
                    if (Int32.TryParse(ids[1], out Int32 index))
                    {
                        if (index > val.Length - 1)
                            return null;

                        if (index < 0)
                            index = -index > val.Length ? 0 : val.Length + index;

                        Int32 length = ids.Length > 2 ? Int32.Parse(ids[2]) : 0;
                        if (length < 1)
                        {
                            length = val.Length - index + length;
                            if (length < 0)
                                return null;
                        }

                        return index + length <= val.Length ? val.Substring(index, length) : val.Substring(index);
                    }
                    else
                    {
                        // Split form: val is split on a into at most b+2 pieces, or c pieces if c
                        // is given, so the last piece keeps any further separators. "a_b_c" with
                        // "k:_:1" gives "b"; with "k:_:1:2" it gives "b_c".
                        if (Int32.TryParse(ids[2], out Int32 split))
                        {
                            String[] splits = val.Split(new String[] { ids[1] }, ids.Length > 3 ? Int32.Parse(ids[3]) : split + 2, StringSplitOptions.None);
                            return splits.Length > split ? splits[split] : null;
                        }
                        return null;
                    }
                }

                return val;
            }

            return null;
        }

        private static String GetStringValue(IList<String> keys, IDictionary<String, Object> propertyValues)
        {
            // keys are '|' alternatives, and the first non-blank value wins. A trailing empty
            // alternative, as in "<a|b|>", makes the token optional: it turns "no value" into ""
            // instead of null.
            String text = keys.Select(k => GetStringValue(k, propertyValues)).FirstOrDefault(v => !String.IsNullOrWhiteSpace(v));
            return text == null && keys.Last() == "" ? "" : text;
        }

        /// <summary>
        /// Each segment has its tokens replaced and then goes through ReplaceIllegalCharacters;
        /// blank segments vanish. The first token without a value lets its own segment finish but
        /// cuts off every later segment. So "Out\\&lt;kind&gt;\\&lt;id&gt;\\Done" with kind
        /// "Invoice" and no id gives "Out\\Invoice". Returns null when no token resolved at all.
        /// </summary>
        public static String GetPropertiesPath(String pattern, IDictionary<String, Object> propertyValues)
        {
            Boolean valid = false;
            String[] patternPaths = pattern.Split('\\');
            // A segment whose last '<' is not closed before the backslash is merged into the next
            // one, so a token may contain backslashes, for example as a split separator.
            for (Int32 i = 0; i < patternPaths.Length - 1; i++)
                if (patternPaths[i].LastIndexOf('>') < patternPaths[i].LastIndexOf('<'))
                {
                    patternPaths[i + 1] = patternPaths[i] + '\\' + patternPaths[i + 1];
                    patternPaths[i] = null;
                }

            // stop and valid are shared with the lambda below. This works because String.Join
            // enumerates the segments once, in order, before valid is read.
            Boolean stop = false;
            String path = String.Join("\\", patternPaths.Where(s => s != null).Select(p =>
            {
                if (stop)
                    return null;

                StringBuilder sb = new StringBuilder();
                Int32 start = p.IndexOf('<');
                Int32 end = -1;
                while (start > -1)
                {
                    sb.Append(p.Substring(end + 1, start - end - 1));
                    end = p.IndexOf('>', start + 2);
                    String val = GetStringValue(p.Substring(start + 1, end - start - 1).Split('|'), propertyValues);
                    if (val != null)
                    {
                        valid = true;
                        sb.Append(val);
                    }
                    else
                        stop = true;
                    start = p.IndexOf('<', end + 1);
                }
                sb.Append(p.Substring(end + 1));

                return ReplaceIllegalCharacters(sb.ToString());
            }).TakeWhile(p => p != null).Where(p => !String.IsNullOrWhiteSpace(p)));

            return valid ? path : null;
        }

        /// <summary>
        /// Turns one pattern segment into an anchored regex: each &lt;token&gt; becomes a greedy
        /// "([^\\\\]*)" group and literal text is escaped. For each group in order, ids receives
        /// the token's first alternative split on ':', or null for "dt:" tokens so their captures
        /// are ignored. Example: "&lt;kind&gt;_&lt;id&gt;" against "a_b_c" captures kind "a_b" and
        /// id "c".
        /// </summary>
        private static Regex GetPatternRegex(String pattern, out List<String[]> ids)
        {
            ids = new List<String[]>();
            // Splitting on both brackets puts literal text at even indexes and token bodies at odd
            // ones.
            String[] keys = pattern.Split('<', '>');
            for (Int32 i = 0; i < keys.Length; i++)
                if ((i & 1) == 1)
                {
                    ids.Add(keys[i].StartsWith("dt:") ? null : keys[i].Split('|')[0].Split(':'));
                    keys[i] = null;
                }
                else
                    keys[i] = Regex.Escape(keys[i]);

            return new Regex("^" + String.Join("([^\\\\]*)", keys.Where(s => s != null)) + "$");
        }

        /// <summary>
        /// Converts the captured text with PropertyUtil.GetValue, using the type getPropertyType
        /// gives for the name, or String without a callback. A Date from an id with extra parts
        /// that equals DateTime.MinValue yields the default pair, which the caller discards.
        /// </summary>
        private static KeyValuePair<String, Object> GetPropertyValue(String[] id, String value, Func<String, PropertyType> getPropertyType = null)
        {
            PropertyType propertyType = getPropertyType != null ? getPropertyType(id[0]) : PropertyType.String;
            Object val = PropertyUtil.GetValue(value, propertyType);
            return id.Length > 1 && propertyType == PropertyType.Date && val.Equals(DateTime.MinValue) ? default(KeyValuePair<String, Object>) : new KeyValuePair<String, Object>(id[0], val);
        }

        /// <summary>
        /// Splits path and pattern on backslashes and pairs them segment by segment, stopping at
        /// the shorter list; segments that don't match their regex are skipped. A blank path gives
        /// an empty dictionary. When a name appears in several segments, the first value is kept.
        /// </summary>
        public static Dictionary<String, Object> SetPropertiesPath(String path, String pattern, Func<String, PropertyType> getPropertyType = null)
        {
            if (String.IsNullOrWhiteSpace(path))
                return new Dictionary<String, Object>();

            path = path.Replace('/', '\\');
            List<String[]> ids = null;
            // ids is overwritten by each GetPatternRegex call. Zip builds a pair's regex just
            // before calling the result selector, so the ids read inside belong to that same
            // segment.
            return path.Split('\\').Zip(pattern.Split('\\').Select(s => GetPatternRegex(s, out ids)), (p, r) =>
            {
                Match match = r.Match(p);
                // Group 0 is the whole match, so captures start at group 1, lining up with ids.
                return !match.Success ? null : ids.Zip(match.Groups.Cast<Group>().Skip(1).Select(g => g.Value), (i, v) => i == null ? default(KeyValuePair<String, Object>) : GetPropertyValue(i, v, getPropertyType));
            }).Where(v => v != null).Select(v => v.Where(k => !k.Equals(default(KeyValuePair<String, Object>)))).SelectMany(v => v).GroupBy(k => k.Key, (_, g) => g.First()).ToDictionary(k => k.Key, k => k.Value);
        }
    }
}
