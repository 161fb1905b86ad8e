/*
 * Stores a list of variable-length byte entries, with optional fixed-size keys, inside one
 * BinarySection and keeps their offsets and keys cached in memory. The section holds a 4-byte
 * entry count, then the entries back to back, then a table with one row per entry: a 4-byte offset
 * followed by the key. The constructor loads that table, and reads find entries through the cached
 * offsets. SetBytes is the one write path behind every Set and SetText overload and the indexer;
 * it resizes the section, writes the new entries, rewrites the table tail and then the count. An
 * empty catalog is an empty section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tools.Utilities.Util;

namespace Tools.Utilities.BinaryStore
{
    public class BinaryCatalog
    {
        /// <summary>
        /// Section-relative start of each entry; the first one is 4, just past the count field.
        /// </summary>
        private List<int> offsets = new List<int>();
        /// <summary>
        /// Keys parallel to offsets; stays empty when size is 0.
        /// </summary>
        private List<byte[]> keys = new List<byte[]>();
        private BinarySection section;
        /// <summary>
        /// Byte length of every key; 0 means there are no keys and each table row is 4 bytes.
        /// </summary>
        private int size;
        public int Count => offsets.Count;

        public BinaryCatalog(BinarySection section, int size = 0)
        {
            this.section = section;
            this.size = size;
            if (section.Length > 0)
            {
                using (BinaryReader reader = section.GetReader())
                {
                    int count = reader.ReadInt32();

                    // Moves the shared stream to the table at the section's end; the reader
                    // follows because it reads from that same stream.
                    section.Seek(section.Length - (count * (4 + size)));

                    for (int i = 0; i < count; ++i)
                    {
                        offsets.Add(reader.ReadInt32());
                        if (size > 0)
                            keys.Add(reader.ReadBytes(size));
                    }
                }
            }
        }

        public List<byte[]> GetKeys()
        {
            return keys.Select(k => (byte[])k.Clone()).ToList();
        }

        /// <summary>
        /// Returns the total byte length of entries index through index+count-1 and clamps count to
        /// the entries that exist. Example: entries of 3 and 5 bytes have offsets 4 and 7 and the
        /// data ends at 12 (Length minus the table); GetLength(0, 2) reaches the last entry, so it
        /// returns 12 - 4 = 8.
        /// </summary>
        private int GetLength(int index, ref int count)
        {
            if (count > 0)
            {
                if (index + count < offsets.Count)
                    return offsets[index + count] - offsets[index];
                if (index + count > offsets.Count)
                    count = offsets.Count - index;
                return section.Length - (offsets.Count * (4 + size)) - offsets[index];
            }
            return 0;
        }

        private int GetLength(int index, int count)
        {
            return GetLength(index, ref count);
        }

        /// <summary>
        /// Seeks once and then lazily yields one entry per step, so each read relies on the shared
        /// stream staying where the previous read left it; count is clamped to the entries that
        /// exist.
        /// </summary>
        public IEnumerable<byte[]> GetBytes(int index, int count)
        {
            if (index + count > offsets.Count)
                count = offsets.Count - index;

            using (BinaryReader reader = section.GetReader(GetOffset(index)))
                for (int i = 0; i < count; ++i)
                    yield return reader.ReadBytes(GetLength(index + i, 1));
        }

        /// <summary>
        /// Reads count consecutive entries as one concatenated array and hands the clamped count
        /// back through the ref.
        /// </summary>
        public byte[] GetBytes(int index, ref int count)
        {
            using (BinaryReader reader = section.GetReader(offsets[index]))
                return reader.ReadBytes(GetLength(index, ref count));
        }

        public IEnumerable<string> GetText(int index, int count)
        {
            return GetBytes(index, count).Select(b => BinarySection.GetText(b));
        }

        public IEnumerable<int> GetOffsets(int index, int count)
        {
            // Offsets are shifted down by 4, so they count from just past the leading count field.
            return offsets.Skip(index).Take(count).Select(o => o - 4);
        }

        public string GetText(int index, ref int count)
        {
            return BinarySection.GetText(GetBytes(index, ref count));
        }

        public T Get<T>(int index)
        {
            using (var stream = new MemoryStream(this[index]))
                return SerializerUtil.Deserialize<T>(stream);
        }

        public byte[] this[int index]
        {
            get
            {
                // Gives null when index is at or past Count, because the clamped count yields
                // nothing.
                return GetBytes(index, 1).FirstOrDefault();
            }
            set
            {
                // Replaces the single entry at index and keeps its existing key; a null value
                // removes the entry instead.
                SetBytes(value != null ? new byte[][] { value } : null, value != null && size > 0 ? new byte[][] { keys[index] } : null, index, 1);
            }
        }

        /// <summary>
        /// Position where entry index starts: 4 plus the length of all entries before it. For index
        /// equal to Count this is the end of the data, just before the table; in the earlier
        /// example GetOffset(2) is 12.
        /// </summary>
        private int GetOffset(int index)
        {
            return 4 + GetLength(0, ref index);
        }

        /// <summary>
        /// Writes rows for the given offsets over the last rows of the table, so callers pass the
        /// rows from some index to the end. Because length and count are equal, the section size
        /// does not change.
        /// </summary>
        private void SetOffsets(IList<int> offsets, IList<byte[]> keys = null)
        {
            byte[] offsetBytes = new byte[(offsets.Count) * (4 + size)];
            for (int i = 0; i < offsets.Count; ++i)
            {
                int offset = i * (4 + size);
                Array.Copy(BitConverter.GetBytes(offsets[i]), 0, offsetBytes, offset, 4);
                if (size > 0)
                {
                    if (keys[i].Length != size)
                        throw new InvalidDataException("Invalid key size");
                    Array.Copy(keys[i], 0, offsetBytes, offset + 4, size);
                }
            }
            section.SetBytes(offsetBytes, section.Length - offsetBytes.Length, offsetBytes.Length);
        }

        /// <summary>
        /// Replaces count entries starting at index with the new ones; count 0 inserts, index -1
        /// appends, and a null or empty list deletes. The data gap is resized first, the new
        /// entries are written, then the table grows or shrinks at the end and its tail is
        /// rewritten, and the count field is updated last.
        /// </summary>
        public void SetBytes(IList<byte[]> bytes,
            IList<byte[]> keys = null,
            int index = -1,
            int count = 0)
        {
            if (index < 0)
                index = Count;

            int offset = GetOffset(index);

            List<int> offsets = new List<int>();
            bytes = bytes ?? new List<byte[]>();
            // Keys are checked before the section changes, so a bad key leaves the catalog as it was.
            if (size > 0 && ((keys?.Count ?? 0) != bytes.Count || (keys?.Any(k => k.Length != size) ?? false)))
                throw new InvalidDataException("Invalid key size");
            for (int i = 0; i < bytes.Count; ++i)
            {
                offsets.Add(offset);
                offset += bytes[i].Length;
            }
            // Entries after the replaced range keep their relative layout and move by the
            // difference between the new data end and their old start; the lambda reads
            // this.offsets[index + count] only when such entries exist.
            offsets.AddRange(this.offsets.Skip(index + count).Select(o => o + offset - this.offsets[index + count]));

            // Net change in data size; an empty section also needs 4 bytes for the count. Example:
            // appending a 5-byte entry to an empty catalog gives offset 4 + 5 = 9, and diff is 9 -
            // 4 + 4 = 9.
            int diff = offset - GetOffset(index + count);
            if (section.Length < 1)
                diff += 4;

            if (diff != 0)
                section.Resize(diff, GetOffset(index + count));
            for (int i = 0; i < bytes.Count; ++i)
                section.SetBytes(bytes[i], offsets[i], bytes[i].Length);
            // Grows or shrinks the table area at the section's end by one row for each entry
            // gained or lost.
            if (bytes.Count != count)
                section.Resize((bytes.Count - count) * (4 + size));

            keys = (keys ?? new List<byte[]>()).Concat(this.keys.Skip(index + count)).ToList();

            if (offsets.Count > 0)
                SetOffsets(offsets, keys);
            // The cached lists are rebuilt only after the section has been written.
            this.offsets = this.offsets.Take(index).Concat(offsets).ToList();
            this.keys = this.keys.Take(index).Concat(keys).ToList();

            // When no entries remain, the whole section is emptied, count field included, which
            // matches the constructor's empty case.
            if (this.offsets.Count > 0)
            {
                section.SetBytes(BitConverter.GetBytes(this.offsets.Count), 0, 4);
            }
            else
                section.SetBytes(new byte[0]);
        }

        public void SetText(IList<string> text,
            IList<byte[]> keys = null, int index = -1, int count = 0)
        {
            // Text is stored as UTF-8.
            SetBytes(text != null ? text.Select(t => BinarySection.GetBytes(t)).ToList() : null,
                keys, index, count);
        }

        public void SetText(string text, byte[] key = null, int index = -1, int count = 0)
        {
            SetText(text != null ? new string[] { text } : null,
                key != null ? new byte[][] { key } : null, index, count);
        }

        public void Set<T>(IList<T> objects,
            IList<byte[]> keys = null, int index = -1, int count = 0)
        {
            // Objects are stored as their SerializerUtil output.
            SetBytes(objects != null ? objects.Select(o => BinarySection.GetBytes(o)).ToList() : null,
                keys, index, count);
        }

        public void Set<T>(object obj, byte[] key = null, int index = -1, int count = 0)
        {
            Set(obj != null ? new object[] { obj } : null,
                key != null ? new byte[][] { key } : null, index, count);
        }
    }
}
