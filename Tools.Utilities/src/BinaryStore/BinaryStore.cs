/*
 * Opens the root of a section tree stored in a stream, where the first 4 bytes hold the root's
 * length and its data starts at position 4. The root is loaded or created once and then cached.
 * IsDirty reports that root's dirty flag, which sections set when they are written.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Tools.Utilities.Util;

namespace Tools.Utilities.BinaryStore
{
    public class BinaryStore
    {
        private Stream str;
        private BinarySection root;
        private int Length => (int)str.Length;

        public bool IsDirty
        {
            get
            {
                // Without a loaded root, no section of this store can have been changed.
                if (root == null)
                    return false;
                return root.IsDirty;
            }
        }

        public BinaryStore(Stream str)
        {
            this.str = str;
        }

        private void Seek(int offset = 0)
        {
            str.Seek(offset, SeekOrigin.Begin);
        }


        private BinaryReader GetReader(int offset = 0)
        {
            Seek(offset);
            return new BinaryReader(new NonClosingStreamDecorator(str));
        }

        private void SetBytes(int value, int offset = 0)
        {
            Seek(offset);
            str.Write(BitConverter.GetBytes(value), 0, 4);
        }

        public BinarySection GetRoot()
        {
            if (root != null) return root;
            // An empty stream has no root.
            if (str.Length > 0)
                using (BinaryReader reader = GetReader())
                    return root = new BinarySection(str, 4, reader.ReadInt32());
            return null;
        }

        public BinarySection CreateRoot(byte[] bytes = null)
        {
            // An existing root is returned unchanged and bytes are ignored.
            if (GetRoot() != null) return root;
            bytes = bytes ?? new byte[0];
            int length = bytes.Length;
            SetBytes(length);
            str.Write(bytes, 0, length);
            // A newly created root starts dirty.
            return root = new BinarySection(str, 4, length, true);
        }

        public BinarySection CreateRoot(string text)
        {
            return CreateRoot(BinarySection.GetBytes(text));
        }

        public BinarySection CreateRoot<T>(T obj)
        {
            return CreateRoot(BinarySection.GetBytes(obj));
        }

        /// <summary>
        /// Reads the whole stream from position 0, root prefix included.
        /// </summary>
        public byte[] GetBytes()
        {
            using (BinaryReader reader = GetReader())
                return reader.ReadBytes(Length);
        }
    }
}
