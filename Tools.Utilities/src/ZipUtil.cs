/*
 * Reads and adds entries in a zip archive with DotNetZip. Reads accept a stream or a file path and
 * make the entry name start with "/". When no entry has that exact name, a read rebuilds the
 * content from numbered piece entries stored under it. Writes open an existing archive at the
 * path, add one entry and save back over the same file.
 */
using System;
using System.IO;
using Ionic.Zip;
using Tools.Utilities.Util;

namespace Tools.Utilities
{
    public static class ZipUtil
    {
        private static byte[] GetEntry(ZipFile zipFile, string uri)
        {
            using (var memory = new MemoryStream())
            {
                var entry = zipFile[uri];
                if (entry != null)
                {
                    entry.Extract(memory);
                }
                else
                {
                    // Starts at -1 because the loop pre-increments, so the first piece tried is
                    // [0].
                    int no = -1;

                    // Pieces are appended in index order until one is missing. With [0] and [1]
                    // present, no ends at 2 and [2].last.piece is tried next.
                    while ((entry = zipFile[$"{uri}/[{++no}].piece"]) != null)
                    {
                        entry.Extract(memory);
                    }

                    entry = zipFile[$"{uri}/[{no}].last.piece"];
                    if (entry != null)
                    {
                        entry.Extract(memory);
                    }
                }
                // If neither the entry nor any piece exists, the result is an empty array.
                return memory.ToArray();
            }
        }

        public static byte[] GetEntry(Stream str, string uri)
        {
            // Names are looked up with a leading slash, so "a/b" and "/a/b" find the same entry.
            if (!uri.StartsWith("/"))
            {
                uri = "/" + uri;
            }
            using (var zipFile = ZipFile.Read(str))
            {
                return GetEntry(zipFile, uri);
            }
        }

        public static byte[] GetEntry(string path, string uri)
        {
            using (var stream = FileUtil.TryOpenRead(path))
            {
                return GetEntry(stream, uri);
            }
        }

        public static void AddEntry(string path, Stream str, string uri)
        {
            using (var zipFile = ZipFile.Read(path))
            {
                // -1 turns off parallel deflate, so compression runs on one thread.
                zipFile.ParallelDeflateThreshold = -1;
                zipFile.AddEntry(uri, str);
                // Saving rewrites the archive in place at the same path it was read from.
                zipFile.Save(path);
            }
        }

        public static void AddEntry(string path, byte[] bytes, string uri)
        {
            using (var zipFile = ZipFile.Read(path))
            {
                zipFile.ParallelDeflateThreshold = -1;
                zipFile.AddEntry(uri, bytes);
                zipFile.Save(path);
            }
        }
    }
}
