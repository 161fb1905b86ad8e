// Stand-in for SevenZipSharp (namespace SevenZip), which no registry here serves.
// Only the members that Extraction.Zip calls; it hands the work on to SharpCompress, so no
// native 7z library is loaded: SetLibraryPath only remembers the path it is given.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SharpCompress.Archives;

namespace SevenZip
{
    public abstract class SevenZipBase
    {
        public static string LibraryPath { get; private set; }

        public static void SetLibraryPath(string libraryPath)
        {
            LibraryPath = libraryPath;
        }
    }

    public struct ArchiveFileInfo
    {
        public int Index { get; set; }
        public string FileName { get; set; }
        public DateTime LastWriteTime { get; set; }
        public long Size { get; set; }
        public bool IsDirectory { get; set; }
    }

    public class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly IArchive archive;
        private readonly IArchiveEntry[] entries;

        public SevenZipExtractor(string archiveFullName)
        {
            archive = ArchiveFactory.Open(archiveFullName);
            entries = archive.Entries.ToArray();
            ArchiveFileData = new ReadOnlyCollection<ArchiveFileInfo>(entries.Select((e, i) => new ArchiveFileInfo
            {
                Index = i,
                FileName = e.Key,
                LastWriteTime = e.LastModifiedTime ?? DateTime.MinValue,
                Size = e.Size,
                IsDirectory = e.IsDirectory
            }).ToList());
        }

        public ReadOnlyCollection<ArchiveFileInfo> ArchiveFileData { get; }

        public void ExtractFile(int index, Stream stream)
        {
            using (var entryStream = entries[index].OpenEntryStream())
                entryStream.CopyTo(stream);
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
