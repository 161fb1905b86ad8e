/*
 * Wraps common file-system work (opening, reading, writing, deleting, touching, listing and
 * recycling files and directories) in helpers that retry on sharing conflicts, tolerate missing
 * items and log failures instead of failing hard. The read and write helpers all go through two
 * retry loops: TryOpen for reading and TryCreate for writing. Each loop makes a few attempts and
 * doubles its wait after each failure. Directory walks return lazy pre-order sequences, which can
 * be shuffled through a shared random generator guarded by a lock. Touch and age helpers compare
 * items by the later of their creation and last-write times.
 */
using Tools.Utilities.FileHandling;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Tools.Utilities.Util
{
  public static class FileUtil
  {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(FileUtil));

    /// <summary>
    /// Managed mirror of the shell32 file-operation struct, marshalled by reference to
    /// SHFileOperation, so field order and types must match the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFILEOPSTRUCT
    {
      public IntPtr hwnd;
      [MarshalAs(UnmanagedType.U4)]
      public int wFunc;
      public string pFrom;
      public string pTo;
      public short fFlags;
      [MarshalAs(UnmanagedType.Bool)]
      public bool fAnyOperationsAborted;
      public IntPtr hNameMappings;
      public string lpszProgressTitle;
    }

    /// <summary>
    /// Shell operation code and flags passed to SHFileOperation by Recycle.
    /// </summary>
    public const int FO_DELETE = 3;

    public const int FOF_ALLOWUNDO = 0x40;

    public const int FOF_NOCONFIRMATION = 0x0010;

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    public static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

    /// <summary>
    /// Shared by every Shuffle call; System.Random is not thread-safe, so Shuffle locks on it.
    /// </summary>
    static System.Random rng = new System.Random();

    /// <summary>
    /// Retries opening the file on IOException, sleeping and doubling the wait each time. With the
    /// defaults, attempt 1 fails, it sleeps 99 ms; attempt 2 fails, it sleeps 198 ms; attempt 3
    /// fails and the exception is rethrown, so there are three attempts and 297 ms of waiting.
    /// </summary>
    static FileStream TryOpen(FileInfo file, bool readOnly, int tryCount = 3, int interval = 99)
    {
      while (true)
      {
        try
        {
          // Read mode requires an existing file and lets other readers share it. Write mode
          // creates the file if it is absent and holds it exclusively.
          return file.Open(readOnly ? FileMode.Open : FileMode.OpenOrCreate,
            readOnly ? FileAccess.Read : FileAccess.ReadWrite,
            readOnly ? FileShare.Read : FileShare.None);
        }
        catch (IOException ex)
        {
          // A missing file will not appear by waiting, so it is rethrown at once. Any other
          // IOException is treated as transient until the tries run out.
          if (ex is FileNotFoundException ||
            --tryCount < 1)
            throw;

          log.Debug(ex);

          Thread.Sleep(interval);
          interval *= 2;
        }
      }
    }

    public static FileStream TryOpen(string path, bool readOnly)
    {
      return TryOpen(new FileInfo(path), readOnly);
    }

    public static FileStream TryOpenRead(this FileInfo file)
    {
      return TryOpen(file, true);
    }

    public static FileStream TryOpenRead(this string path)
    {
      return TryOpenRead(new FileInfo(path));
    }

    /// <summary>
    /// The file stream is closed before ToArray runs, so the lock on the file is released as soon
    /// as the copy ends.
    /// </summary>
    public static byte[] TryReadAllBytes(FileInfo file)
    {
      using (var ms = new MemoryStream())
      {
        using (var fs = TryOpenRead(file))
          fs.CopyTo(ms);

        return ms.ToArray();
      }
    }

    public static byte[] TryReadAllBytes(string path)
    {
      return TryReadAllBytes(new FileInfo(path));
    }

    /// <summary>
    /// An iterator, so the file is not opened until enumeration starts. It stays open until the
    /// enumeration finishes or the enumerator is disposed.
    /// </summary>
    public static IEnumerable<string> TryReadLines(FileInfo file, Encoding encoding)
    {
      using (var sr = new StreamReader(TryOpenRead(file), encoding))
      {
        string line;

        while ((line = sr.ReadLine()) != null)
          yield return line;
      }
    }

    public static IEnumerable<string> TryReadLines(string path, Encoding encoding)
    {
      return TryReadLines(new FileInfo(path), encoding);
    }

    public static IEnumerable<string> TryReadLines(FileInfo file)
    {
      return TryReadLines(file, Encoding.UTF8);
    }

    public static IEnumerable<string> TryReadLines(string path)
    {
      return TryReadLines(new FileInfo(path));
    }

    public static string TryReadAllText(FileInfo file, Encoding encoding)
    {
      using (var sr = new StreamReader(TryOpenRead(file), encoding))
      {
        return sr.ReadToEnd();
      }
    }

    public static string TryReadAllText(string path, Encoding encoding)
    {
      return TryReadAllText(new FileInfo(path), encoding);
    }

    public static string TryReadAllText(FileInfo file)
    {
      return TryReadAllText(file, Encoding.UTF8);
    }

    public static string TryReadAllText(string path)
    {
      return TryReadAllText(new FileInfo(path));
    }

    /// <summary>
    /// The stream is disposed after XDocument.Load has parsed it fully, so the returned document
    /// holds no file handle.
    /// </summary>
    public static XDocument TryLoadXDoc(this FileInfo file)
    {
      using (var fs = TryOpenRead(file))
      {
        return XDocument.Load(fs);
      }
    }

    public static XDocument TryLoadXDoc(this string path)
    {
      return TryLoadXDoc(new FileInfo(path));
    }

    /// <summary>
    /// Creates the file, or truncates an existing one, with exclusive access. Unlike the read loop
    /// it retries every IOException, including a missing directory, before rethrowing.
    /// </summary>
    public static FileStream TryCreate(this FileInfo file, int tryCount = 3, int interval = 99)
    {
      while (true)
      {
        try
        {
          return file.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException ex)
        {
          if (--tryCount < 1)
            throw;

          log.Debug(ex);

          Thread.Sleep(interval);
          interval *= 2;
        }
      }
    }

    public static FileStream TryCreate(this string path)
    {
      return TryCreate(new FileInfo(path));
    }

    /// <summary>
    /// Probes whether the file can be opened exclusively for writing, closing it again at once. An
    /// IOException yields false. Other exceptions, such as access denied, propagate.
    /// </summary>
    public static bool TryOpen(FileInfo file)
    {
      try
      {
        // XOR only runs when the flag is set, so it always clears it. The flag stays cleared even
        // if the open then fails.
        if (file.Attributes.HasFlag(FileAttributes.ReadOnly))
          file.Attributes ^= FileAttributes.ReadOnly;

        using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
          return true;
      }
      catch (IOException ex)
      {
        log.Debug(ex);
      }

      return false;
    }

    public static bool TryOpen(string path)
    {
      return TryOpen(new FileInfo(path));
    }

    public static void TryWriteAllBytes(FileInfo file, byte[] bytes)
    {
      using (var fs = TryCreate(file))
        fs.Write(bytes, 0, bytes.Length);
    }

    public static void TryWriteAllBytes(string path, byte[] bytes)
    {
      TryWriteAllBytes(new FileInfo(path), bytes);
    }

    public static void TryWriteAllText(this FileInfo file, string text, Encoding encoding)
    {
      using (var sw = new StreamWriter(TryCreate(file), encoding))
        sw.Write(text);
    }

    public static void TryWriteAllText(this string path, string text, Encoding encoding)
    {
      TryWriteAllText(new FileInfo(path), text, encoding);
    }

    public static void TryWriteAllText(this FileInfo file, string text)
    {
      TryWriteAllText(file, text, Encoding.UTF8);
    }

    public static void TryWriteAllText(this string path, string text)
    {
      TryWriteAllText(new FileInfo(path), text);
    }

    /// <summary>
    /// The XmlTextWriter owns the stream from TryCreate and closes it when disposed.
    /// </summary>
    public static void TryWriteAllText(this FileInfo file, XmlDocument doc, Encoding encoding)
    {
      using (var tr = new XmlTextWriter(TryCreate(file), encoding)
      {
        Formatting = Formatting.Indented
      })
      {
        doc.Save(tr);
      }
    }

    public static void TryWriteAllText(this string path, XmlDocument doc, Encoding encoding)
    {
      TryWriteAllText(new FileInfo(path), doc, encoding);
    }

    public static void TryWriteAllText(this FileInfo file, XmlDocument doc)
    {
      TryWriteAllText(file, doc, Encoding.UTF8);
    }

    public static void TryWriteAllText(this string path, XmlDocument doc)
    {
      TryWriteAllText(new FileInfo(path), doc);
    }

    public static void TrySave(this XDocument xDoc, FileInfo file)
    {
      using (var fs = TryCreate(file))
        xDoc.Save(fs);
    }

    public static void TrySave(this XDocument xDoc, string path)
    {
      xDoc.TrySave(new FileInfo(path));
    }

    /// <summary>
    /// Chooses a directory or a file handler depending on what exists at the path and delegates the
    /// add to it. It returns the handler's resulting path on success, and null when nothing exists
    /// at the path or the handler reports failure.
    /// </summary>
    static string TryAdd(string path, string destinationPath, out bool isDirectory, AddType type = AddType.Error, bool copy = false, bool delete = false)
    {
      isDirectory = false;

      // Directory.Exists runs only when no file matches, so isDirectory stays false for files.
      if (File.Exists(path) ||
        (isDirectory = Directory.Exists(path)))
      {
        if (isDirectory)
        {
          var dh = new DirectoryHandler(path);

          if (dh.TryAdd(destinationPath, type, copy, delete))
            return dh.Path;
        }
        else
        {
          var fgh = new FileGroupHandler(path, null);

          if (fgh.TryAdd(destinationPath, type, copy, delete))
            return fgh[0].Path;
        }
      }

      return null;
    }

    public static string TryAdd(string path, string destinationPath, AddType type = AddType.Error, bool copy = false, bool delete = false)
    {
      bool isDirectory;

      return TryAdd(path, destinationPath, out isDirectory, type, copy, delete);
    }

    /// <summary>
    /// In-place Fisher–Yates shuffle. For three items, index 2 swaps with a random index in 0..2,
    /// then index 1 swaps with a random index in 0..1.
    /// </summary>
    static void Shuffle<T>(this IList<T> list)
    {
      lock (rng)
      {
        var n = list.Count;

        while (n > 1)
        {
          n--;

          var k = rng.Next(n + 1);

          var value = list[k];
          list[k] = list[n];
          list[n] = value;
        }
      }
    }

    /// <summary>
    /// Yields the directory itself first, then each subdirectory's own subtree, depth-first. The
    /// filter prunes children and everything under them, but the starting directory is always
    /// included.
    /// </summary>
    public static IEnumerable<DirectoryInfo> GetDirectories(DirectoryInfo directory, Func<DirectoryInfo, bool> filter = null, bool shuffle = false)
    {
      log.DebugFormat("directory: {0}", directory);

      try
      {
        var directories = filter != null ?
          directory.EnumerateDirectories().Where(d => filter(d)) :
          directory.EnumerateDirectories();

        if (shuffle)
        {
          // Materialising into a List makes the IList cast valid and gives Shuffle a mutable list
          // to reorder.
          directories = directories.ToList();

          Shuffle((IList<DirectoryInfo>)directories);
        }

        return Enumerable.Repeat(directory, 1)
          .Concat(directories.SelectMany(d => GetDirectories(d, filter, shuffle)));
      }
      catch (Exception ex)
      {
        log.Error(string.Format("Get directories error (directory: {0})", directory), ex);
      }

      // If listing fails, the directory is still returned alone so that callers can continue.
      return Enumerable.Repeat(directory, 1);
    }

    /// <summary>
    /// Same walk as the DirectoryInfo overload, but on path strings.
    /// </summary>
    public static IEnumerable<string> GetDirectories(string path, Func<string, bool> filter = null, bool shuffle = false)
    {
      log.DebugFormat("path: {0}", path);

      try
      {
        var paths = filter != null ?
          Directory.EnumerateDirectories(path).Where(p => filter(p)) :
          Directory.EnumerateDirectories(path);

        if (shuffle)
        {
          paths = paths.ToList();

          Shuffle((IList<string>)paths);
        }

        return Enumerable.Repeat(path, 1)
          .Concat(paths.SelectMany(p => GetDirectories(p, filter, shuffle)));
      }
      catch (Exception ex)
      {
        log.Error(string.Format("Get directories error (path: {0})", path), ex);
      }

      return Enumerable.Repeat(path, 1);
    }

    /// <summary>
    /// Lists the files of the directory, or of every directory from GetDirectories when recursive.
    /// The filter and shuffle only apply when recursive. A directory whose files cannot be listed
    /// is logged and contributes nothing.
    /// </summary>
    public static IEnumerable<FileInfo> GetFiles(DirectoryInfo directory, bool recursive = false, Func<DirectoryInfo, bool> filter = null, string searchPattern = null, bool shuffle = false)
    {
      return (recursive ?
        GetDirectories(directory, filter, shuffle) :
        Enumerable.Repeat(directory, 1))
        .SelectMany(d =>
        {
          try
          {
            return string.IsNullOrWhiteSpace(searchPattern) ? d.EnumerateFiles() : d.EnumerateFiles(searchPattern);
          }
          catch (Exception ex)
          {
            log.Error(string.Format("Get files error (d: {0}, searchPattern: {1})", d, searchPattern), ex);
          }

          return Enumerable.Empty<FileInfo>();
        });
    }

    public static IEnumerable<string> GetFiles(string path, bool recursive = false, Func<string, bool> filter = null, string searchPattern = null, bool shuffle = false)
    {
      return (recursive ?
        FileUtil.GetDirectories(path, filter, shuffle) :
        Enumerable.Repeat(path, 1))
        .SelectMany(p =>
        {
          try
          {
            return string.IsNullOrWhiteSpace(searchPattern) ? Directory.EnumerateFiles(p) : Directory.EnumerateFiles(p, searchPattern);
          }
          catch (Exception ex)
          {
            log.Error(string.Format("Get files error (p: {0}, searchPattern: {1})", p, searchPattern), ex);
          }

          return Enumerable.Empty<string>();
        });
    }

    /// <summary>
    /// Lock failures of any kind are logged and reported as false rather than thrown.
    /// </summary>
    public static bool Lock(this FileInfo file, bool replace, int tryCount = 3, int interval = 99)
    {
      try
      {
        return new FileHandler(file).TryLock(replace, tryCount, interval);
      }
      catch (Exception ex)
      {
        log.Error(string.Format("Lock error (file: {0})", file), ex);
      }

      return false;
    }

    public static bool Lock(this DirectoryInfo directory, int tryCount = 3, int interval = 99)
    {
      try
      {
        return new DirectoryHandler(directory).TryLock(tryCount, interval);
      }
      catch (Exception ex)
      {
        log.Error(string.Format("Lock error (directory: {0})", directory), ex);
      }

      return false;
    }

    /// <summary>
    /// Deletes depth-first: a directory's contents are removed before the directory itself. Items
    /// that have already vanished are logged and skipped. Other IOExceptions propagate.
    /// </summary>
    static void Delete(FileSystemInfo fsInfo)
    {
      try
      {
        if (fsInfo is DirectoryInfo)
          Delete(((DirectoryInfo)fsInfo).EnumerateFileSystemInfos());

        // Read-only items would refuse deletion, so the flag is cleared first.
        if (fsInfo.Attributes.HasFlag(FileAttributes.ReadOnly))
          fsInfo.Attributes ^= FileAttributes.ReadOnly;

        fsInfo.Delete();
      }
      catch (IOException ex)
      {
        if (ex is FileNotFoundException)
          log.Debug(string.Format("File not found (fsInfo: {0})", fsInfo), ex);
        else if (ex is DirectoryNotFoundException)
          log.Debug(string.Format("Directory not found (fsInfo: {0})", fsInfo), ex);
        else
          throw;
      }
    }

    static void Delete(IEnumerable<FileSystemInfo> fsInfos)
    {
      foreach (var fsInfo in fsInfos)
        Delete(fsInfo);
    }

    /// <summary>
    /// The non-recursive path deletes only an empty directory. A missing one is ignored, but a
    /// non-empty one throws.
    /// </summary>
    public static void Delete(this DirectoryInfo directory, bool recursive = false)
    {
      if (recursive)
      {
        Delete((FileSystemInfo)directory);
      }
      else
      {
        try
        {
          if (directory.Attributes.HasFlag(FileAttributes.ReadOnly))
            directory.Attributes ^= FileAttributes.ReadOnly;

          directory.Delete();
        }
        catch (DirectoryNotFoundException ex)
        {
          log.Debug(string.Format("Directory not found (directory: {0})", directory), ex);
        }
      }
    }

    public static void Delete(this FileInfo file)
    {
      Delete((FileSystemInfo)file);
    }

    public static void Delete(this string path, bool isDirectory = false, bool recursive = false)
    {
      if (isDirectory)
      {
        Delete(new DirectoryInfo(path), recursive);
      }
      else
      {
        // System.IO.File.Delete()の仕様と挙動の齟齬回避
        // 存在確認をすればタイミングによってはException

        if (File.Exists(path))
          Delete(new FileInfo(path));
      }
    }

    /// <summary>
    /// Opening with FileMode.Open throws if the file is missing or cannot be opened for writing,
    /// before any timestamp is set.
    /// </summary>
    public static void Touch(this FileInfo file)
    {
      using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.Read)) ;

      // https://msdn.microsoft.com/ja-jp/library/windows/desktop/ms724290(v=vs.85).aspx
      // 定義に則しているのはFile.SetLastWriteTimeUtc()系ですが、仕様を流用している箇所が多いので全体に適用です
      // 結局File.OpenWrite()系はNTFSの履歴管理には記録されず、File.SetLastWriteTime()系はユーザ操作扱いで記録されます
      // まぁMSDNは定義のみで実装解説していないし、実測すると本記事の解釈も怪しいことが分かって信用できない

      // 万一File.OpenRead()で更新されたらバグとして対処してください

      file.LastWriteTimeUtc = DateTime.UtcNow;

      // Refreshes the cached FileInfo state so later reads of the times see the new value.
      file.Refresh();
    }

    /// <summary>
    /// Sets the directory's write time directly. If that fails with an IOException, it instead
    /// creates and removes an entry inside the directory to change its contents.
    /// </summary>
    public static void Touch(this DirectoryInfo directory)
    {
      try
      {
        directory.LastWriteTimeUtc = DateTime.UtcNow;
      }
      catch (IOException ex)
      {
        // HACK: 同名のディレクトリに何かファイルが格納されていると無視

        log.Debug(string.Format("Touch error (directory: {0})", directory), ex);

        // A fresh id from IdUtil.GetId keeps the temporary name from colliding with existing
        // entries.
        var path = directory.GetChildPath(IdUtil.GetId() + ".~x~");

        // FileShare.Delete lets File.Delete succeed while the stream is still open, so the file is
        // gone once the handle closes.
        using (new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Delete))
          File.Delete(path);
      }

      directory.Refresh();
    }

    public static void Touch(this FileSystemInfo fsInfo)
    {
      if (fsInfo is FileInfo)
        Touch((FileInfo)fsInfo);
      else
        Touch((DirectoryInfo)fsInfo);
    }

    /// <summary>
    /// With rootPath set, it expands the items to include each file's containing directories up to
    /// rootPath. Duplicates are merged case-insensitively, and the callback can veto any item. It
    /// then touches every item that exists, logging per-item errors so that one failure does not
    /// stop the rest.
    /// </summary>
    public static void Touch(this IEnumerable<FileSystemInfo> fsInfos, string rootPath = null, Func<FileSystemInfo, bool> callback = null)
    {
      log.Debug(string.Format("rootPath: {0}", rootPath));

      if (rootPath != null)
      {
        var fullNameToFsInfo = new Dictionary<string, FileSystemInfo>(StringComparer.OrdinalIgnoreCase);

        foreach (var fsInfo in fsInfos)
        {
          log.Debug(string.Format("fsObject: {0}", fsInfo));

          DirectoryInfo parent;

          if (fsInfo is FileInfo)
          {
            // A vetoed or already-seen file is skipped along with its ancestors.
            if ((callback != null && !callback(fsInfo)) || fullNameToFsInfo.ContainsKey(fsInfo.FullName))
              continue;

            fullNameToFsInfo[fsInfo.FullName] = fsInfo;

            parent = ((FileInfo)fsInfo).Directory;
          }
          else
          {
            parent = (DirectoryInfo)fsInfo;
          }

          // Climbs toward rootPath. It stops at a vetoed directory or at one already recorded,
          // since that directory's ancestors were added with it.
          do
          {
            if ((callback != null && !callback(parent)) || fullNameToFsInfo.ContainsKey(parent.FullName))
              break;

            fullNameToFsInfo[parent.FullName] = parent;

            parent = parent.Parent;
          }
          while (parent.GetRelativePath(rootPath) != null);
        }

        // Replaces the input with the collected set, so each path is touched at most once.
        fsInfos = fullNameToFsInfo.Values;
      }

      foreach (var fsInfo in fsInfos.Where(o => o.Exists))
      {
        log.Debug(string.Format("Touching {0}...", fsInfo));

        try
        {
          fsInfo.Touch();
        }
        catch (Exception ex)
        {
          log.Error(string.Format("Touch error (fsInfo : {0})", fsInfo), ex);
        }
      }
    }

    /// <summary>
    /// Takes the later of the creation and last-write times. A file copied now keeps its old write
    /// time but gets a new creation time, so it sorts as new.
    /// </summary>
    public static DateTime GetSortDate(this FileSystemInfo fsInfo)
    {
      return fsInfo.CreationTimeUtc > fsInfo.LastWriteTimeUtc ? fsInfo.CreationTimeUtc : fsInfo.LastWriteTimeUtc;
    }

    /// <summary>
    /// The value is in seconds: 3600 means the sort date is more than an hour before now.
    /// </summary>
    public static bool IsOlderThan(this FileSystemInfo fsInfo, double value)
    {
      return fsInfo.GetSortDate().AddSeconds(value) < DateTime.UtcNow;
    }

    /// <summary>
    /// Sorting oldest first lets TakeWhile stop at the first item that is too recent, so all and
    /// only the older items are returned.
    /// </summary>
    public static IEnumerable<T> OlderThan<T>(this IEnumerable<T> fsInfos, double value) where T : FileSystemInfo
    {
      return fsInfos
        .OrderBy(i => i.GetSortDate())
        .TakeWhile(i => i.IsOlderThan(value));
    }

    /// <summary>
    /// True when fsInfo2 is more than diffSeconds newer than fsInfo1. For example, 10:00:00 against
    /// 10:00:01.5 differs by 1.5 s, which exceeds the default of 1.
    /// </summary>
    public static bool IsOlderThan(this FileSystemInfo fsInfo1, FileSystemInfo fsInfo2, double diffSeconds = 1)
    {
      return fsInfo2.GetSortDate().Subtract(fsInfo1.GetSortDate()).TotalSeconds > diffSeconds;
    }

    // Recycle (ゴミ箱に移動)

    public static void Recycle(string path)
    {
      // Deletes through the shell with undo allowed, which moves the item to the Recycle Bin
      // without a confirmation prompt.
      FileUtil.SHFILEOPSTRUCT FileOp = new FileUtil.SHFILEOPSTRUCT();

      FileOp.wFunc = FileUtil.FO_DELETE;
      FileOp.fFlags = FileUtil.FOF_ALLOWUNDO | FileUtil.FOF_NOCONFIRMATION;

      // pFrom is a list that must end with two null characters. Marshalling adds one, and the
      // appended '\0' supplies the other.
      FileOp.pFrom = path + '\0';
      FileOp.pTo = null;

      var result = FileUtil.SHFileOperation(ref FileOp);
      // A non-zero return is a shell failure code, reported in hex in the IOException.
      if (result != 0) throw new IOException(string.Format("Recycle failed (path: {0}, error: 0x{1:X})", path, result));
    }
  }
}
