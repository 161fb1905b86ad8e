/*
 * Treats a byte range of a shared stream as a node in a tree of length-prefixed sections. A 4-byte
 * length comes before each section's data, the next sibling's prefix follows right after that
 * data, and the first child's prefix sits at the start of the data. GetChild and GetSibling load
 * nodes lazily and link them through next, previous, child and parent. A resize moves the stream
 * bytes after the change point, shifts the offsets of loaded sections that follow, and updates the
 * length prefixes of the section and all its ancestors. Writes mark the topmost first section
 * dirty.
 */
using System;
using System.IO;
using System.Text;
using Tools.Utilities.Util;

namespace Tools.Utilities.BinaryStore
{
    public class BinarySection
    {
        /// <summary>
        /// Stream shared by every section of the tree; set to null once the section is detached.
        /// </summary>
        private Stream str;
        /// <summary>
        /// Absolute stream position of the first data byte; the length prefix occupies the 4 bytes
        /// before it.
        /// </summary>
        private int offset;
        public int Length { get; private set; }

        private int Position
        {
            get
            {
                return (int)str.Position - offset;
            }
        }

        private BinarySection next, child, previous, parent;
        public bool IsDirty { get { return isDirty; } }
        private bool isDirty;

        public BinarySection(Stream str, int offset, int length, bool isDirty = false)
        {
            this.str = str;
            this.offset = offset;
            this.Length = length;
            this.isDirty = isDirty;
        }

        /// <summary>
        /// With parent true the section itself stays put and only what follows moves: its next
        /// siblings and, going up, the siblings after each ancestor. With parent false the section,
        /// its children and its next siblings all move by diff.
        /// </summary>
        private void Shift(int diff, bool parent = false)
        {
            if (parent)
            {
                if (this.parent != null)
                    this.parent.Shift(diff, true);
            }
            else
            {
                offset += diff;
                if (child != null)
                    child.Shift(diff);
            }
            if (next != null)
                next.Shift(diff);
        }

        public void Seek(int offset = 0)
        {
            str.Seek(this.offset + offset, SeekOrigin.Begin);
        }


        public BinaryReader GetReader(int offset = 0)
        {
            Seek(offset);
            return new BinaryReader(new NonClosingStreamDecorator(str));
        }

        private void SetBytes(int value, int offset = 0)
        {
            Seek(offset);
            str.Write(BitConverter.GetBytes(value), 0, 4);
        }

        private const int BufferSize = 524287;
        /// <summary>
        /// Copies count bytes from absolute position offset to offset + diff through the buffer.
        /// </summary>
        private void Resize(byte[] buffer, int offset, int count, int diff)
        {
            str.Seek(offset, SeekOrigin.Begin);
            str.Read(buffer, 0, count);
            str.Seek(offset + diff, SeekOrigin.Begin);
            str.Write(buffer, 0, count);
        }

        /// <summary>
        /// Adds diff to the Length of this section and of every ancestor and rewrites their
        /// prefixes; after a deletion Length is -4, so no prefix is written for the removed
        /// section.
        /// </summary>
        private void SetLength(int diff)
        {
            Length += diff;
            if (Length > -1)
                SetBytes(this.Length, -4);
            if (parent != null)
                parent.SetLength(diff);
        }

        /// <summary>
        /// Inserts diff bytes, or removes -diff bytes, at a section-relative position clamped to
        /// Length and moves everything after it in the stream.
        /// </summary>
        public void Resize(int diff, int offset)
        {
            if (offset > Length)
                offset = Length;

            offset += this.offset;
            if (offset < str.Length)
            {
                byte[] buffer = new byte[Math.Min((int)str.Length - offset, BufferSize)];
                int count = buffer.Length;
                // Growing copies chunks from the stream end backwards, so no write lands on bytes
                // still waiting to move, and the last chunk is trimmed to start at offset.
                // Shrinking copies forwards and then truncates the stream.
                if (diff > 0)
                {
                    int i = (int)str.Length - count;
                    while (true)
                    {
                        if (i < offset)
                        {
                            count -= offset - i;
                            if (count < 1)
                                break;
                            i = offset;
                        }
                        Resize(buffer, i, count, diff);
                        i -= count;
                    }
                }
                else
                {
                    for (int i = offset; true; i += count)
                    {
                        if (i + count > str.Length)
                        {
                            count = (int)str.Length - i;
                            if (count < 1)
                                break;
                        }
                        Resize(buffer, i, count, diff);
                    }
                    str.SetLength(str.Length + diff);
                }
            }
            else
            {
                // At or past the stream end nothing needs moving, so only the stream length
                // changes.
                str.SetLength(offset + diff);
            }

            // Sections after this one and after each ancestor move by diff; this section and its
            // ancestors keep their start and grow by diff.
            Shift(diff, true);
            SetLength(diff);
        }

        public void Resize(int diff)
        {
            Resize(diff, this.Length);
        }

        /// <summary>
        /// Detaches this section, its children and any siblings still linked after it from the
        /// stream.
        /// </summary>
        private void Close()
        {
            str = null;
            if (next != null)
                next.Close();
            if (child != null)
                child.Close();
        }

        public static byte[] GetBytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Serializes through SerializerUtil into a fresh memory stream.
        /// </summary>
        public static byte[] GetBytes<T>(T obj)
        {
            using (MemoryStream str = new MemoryStream())
            {
                SerializerUtil.Serialize(obj, str);
                return str.ToArray();
            }
        }

        public static string GetText(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Walks diff steps along the siblings. Forward steps load the next sibling from its prefix
        /// while the parent's range, or the stream for a top-level section, still has bytes past
        /// this one; backward steps only follow links already loaded. Returns null when the walk
        /// runs out.
        /// </summary>
        public BinarySection GetSibling(int diff = 1)
        {
            if (diff > 0)
            {
                if (next != null)
                    return next.GetSibling(diff - 1);
                if ((parent != null ? parent.offset + parent.Length : (int)str.Length) > offset + Length)
                {
                    using (BinaryReader reader = GetReader(Length))
                    {
                        next = new BinarySection(str, offset + Length + 4, reader.ReadInt32())
                        {
                            previous = this,
                            parent = this.parent
                        };
                    }
                    return next.GetSibling(diff - 1);
                }
            }
            else if (diff < 0)
            {
                if (previous != null)
                    return previous.GetSibling(diff + 1);
            }
            else
                return this;
            return null;
        }

        /// <summary>
        /// Appends after the last sibling and grows the parent by the new prefix and data at its
        /// end, which is where the last sibling ends. A top-level section has no parent, and since
        /// no sibling follows, the bytes go to the end of the stream.
        /// </summary>
        public BinarySection CreateSibling(byte[] bytes = null)
        {
            if (GetSibling() != null)
                return next.CreateSibling(bytes);
            SetDirty();
            bytes = bytes ?? new byte[0];
            int length = bytes.Length;
            if (parent != null)
                parent.Resize(4 + length);
            SetBytes(length, Length);
            if (length > 0)
                str.Write(bytes, 0, length);
            return next = new BinarySection(str, offset + Length + 4, length)
            {
                previous = this,
                parent = this.parent
            };
        }

        public BinarySection CreateSibling(string text)
        {
            return CreateSibling(GetBytes(text));
        }

        public BinarySection CreateSibling<T>(T obj)
        {
            return CreateSibling(GetBytes(obj));
        }

        /// <summary>
        /// Loads the first child from the prefix at the start of the data; a section shorter than 4
        /// bytes has no child.
        /// </summary>
        public BinarySection GetChild(int diff = 0)
        {
            if (child != null)
                return child.GetSibling(diff);
            if (Length >= 4)
            {
                using (BinaryReader reader = GetReader())
                {
                    child = new BinarySection(str, offset + 4, reader.ReadInt32())
                    {
                        parent = this
                    };
                }

                return child.GetSibling(diff);
            }
            return null;
        }

        /// <summary>
        /// Adds a child after any existing ones. With no child yet the section is shorter than 4
        /// bytes; the space is added at its end and the prefix written at its start, and these are
        /// the same place when Length is 0.
        /// </summary>
        public BinarySection CreateChild(byte[] bytes = null)
        {
            if (GetChild() != null)
                return child.CreateSibling(bytes);
            SetDirty();
            bytes = bytes ?? new byte[0];
            int length = bytes.Length;
            Resize(4 + length);
            SetBytes(length);
            if (length > 0)
                str.Write(bytes, 0, length);
            return child = new BinarySection(str, offset + 4, length)
            {
                parent = this
            };
        }

        public BinarySection CreateChild(string text)
        {
            return CreateChild(GetBytes(text));
        }

        public BinarySection CreateChild<T>(T obj)
        {
            return CreateChild(GetBytes(obj));
        }

        /// <summary>
        /// A negative count reads to the end of the section.
        /// </summary>
        public byte[] GetBytes(int offset = 0, int count = -1)
        {
            if (count < 0)
                count = Length - offset;
            using (BinaryReader reader = GetReader(offset))
                return reader.ReadBytes(count);
        }

        public string GetText()
        {
            return GetText(GetBytes());
        }

        public T Get<T>()
        {
            // An empty section gives the type's default value.
            if (Length > 0)
            {
                using (var stream = new MemoryStream(GetBytes()))
                    return SerializerUtil.Deserialize<T>(stream);
            }
            return default(T);
        }

        /// <summary>
        /// Dirtiness passes up through parents and back through previous siblings, so this method
        /// sets the flag only on the first top-level section, which is the root that BinaryStore
        /// reads.
        /// </summary>
        private void SetDirty()
        {
            if (parent != null)
                parent.SetDirty();
            else if (previous != null)
                previous.SetDirty();
            else
                isDirty = true;
        }

        /// <summary>
        /// Replaces the whole content. A different length resizes at the end and rewrites the
        /// prefix before writing from the start; the same length overwrites in place. Null deletes
        /// the section with its prefix, unlinks it from its siblings or its parent, and detaches
        /// it.
        /// </summary>
        public void SetBytes(byte[] bytes)
        {
            if (bytes != null)
            {
                int length = bytes.Length;
                int diff = length - Length;
                if (diff != 0)
                {
                    SetDirty();
                    Resize(diff);
                    SetBytes(length, -4);
                    if (length > 0)
                        str.Write(bytes, 0, length);
                }
                else if (length > 0)
                {
                    SetDirty();
                    Seek();
                    str.Write(bytes, 0, length);
                }
            }
            else
            {
                SetDirty();
                // Removes the data and the 4-byte prefix, leaving Length at -4.
                Resize(-Length - 4);
                if (next != null)
                    next.previous = this.previous;
                if (this.previous != null)
                    previous.next = next;
                else if (parent != null)
                    parent.child = next;
                next = this.previous = this.parent = null;
                Close();
            }
        }

        /// <summary>
        /// Replaces count bytes at a section-relative offset with bytes, which must not be null.
        /// Example: with Length 10, offset 2, count 5 and three new bytes, diff is -2, so two bytes
        /// are removed at position 7 (bytes 7-9 move to 5-7), the new bytes fill 2-4, and Length
        /// becomes 8.
        /// </summary>
        public void SetBytes(byte[] bytes, int offset, int count)
        {
            int length = bytes.Length;
            int diff = length - count;
            if (diff != 0)
            {
                Resize(diff, offset + count);
                SetBytes(Length, -4);
            }
            if (length > 0)
            {
                SetDirty();
                Seek(offset);
                str.Write(bytes, 0, length);
            }
        }

        /// <summary>
        /// Stores the text as UTF-8.
        /// </summary>
        public void SetText(string text)
        {
            SetBytes(Encoding.UTF8.GetBytes(text));
        }

        public void Set<T>(T obj)
        {
            using (MemoryStream str = new MemoryStream())
            {
                SerializerUtil.Serialize(obj, str);
                SetBytes(str.ToArray());
            }
        }
    }
}
