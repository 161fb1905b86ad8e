/*
 * Stores values as fixed-size records in one file, slot i at byte offset i times size, converting
 * them with the supplied delegates. Count is the file's record count, deleted slots included.
 * Deleting an inner slot only marks it in memory, while deleting the last one shortens the file
 * along with any marked slots just before it. Dispose fills the remaining marked slots from the
 * end of the file before closing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tools.Utilities.Util;

namespace Tools.Utilities.ObjectDictionary
{
	public class ObjectList<T> : IDisposable
	{
		FileStream fs;
		int size;
		Func<T, byte[]> getBytes;
		Func<byte[], int, T> getObject;

		HashSet<int> deleted;

		public virtual int Count => (int)(this.fs.Length / size);

		public ObjectList(string path, int size, Func<T, byte[]> getBytes, Func<byte[], int, T> getObject)
		{
			this.fs = FileUtil.TryOpen(path, false);
			this.size = size;
			this.getBytes = getBytes;
			this.getObject = getObject;
			this.deleted = new HashSet<int>();
		}

		private byte[] GetBytes(T obj)
		{
			byte[] bytes = this.getBytes(obj);
			// Short encodings are zero-padded to size and longer ones throw, so a record never
			// spills into the next slot.
			if (bytes.Length < this.size)
				return bytes.Concat(new byte[this.size - bytes.Length]).ToArray();
			else if (bytes.Length > this.size)
				throw new InvalidDataException("Byte array too long");
			else return bytes;
		}

		public T[] Get(int index, int count)
		{
			long offset = (long)index * this.size;

			// if we're at the end of the file, just return nothing
			if (offset > fs.Length - 1)
				return null;
			
			// A count below one or past the end is cut to the records left: with size 8, a length
			// of 80 and index 8, the offset is 64 and the count becomes 2.
			if (count < 1 || offset + (long)count * size > fs.Length - 1) count = (int)((fs.Length - offset) / size);
			fs.Seek(offset, SeekOrigin.Begin);

			var bytes = new byte[count * this.size];
			fs.Read(bytes, 0, bytes.Length);
			return Enumerable.Range(0, count).Select(i => this.getObject(bytes, i * this.size)).ToArray();
		}

		public T Get(int index)
		{
			long offset = (long)index * this.size;
			
			// if we're at the end of the file, just return nothing
			if (offset > fs.Length - 1)
				return default(T);

			fs.Seek(offset, SeekOrigin.Begin);

			var bytes = new byte[this.size];
			fs.Read(bytes, 0, this.size);
			return this.getObject(bytes, 0);
		}

		private void Set(T obj, out byte[] bytes)
		{
			bytes = GetBytes(obj);
			// Writes at the stream's current position, which callers set by seeking first.
			fs.Write(bytes, 0, this.size);
		}

		public virtual void Set(T obj, int index, out byte[] bytes)
		{
			long offset = (long)index * size;
			// An offset equal to the length is allowed, so the slot just past the end appends.
			if (offset > fs.Length)
				throw new ArgumentOutOfRangeException("index");
			
			fs.Seek(offset, SeekOrigin.Begin);
			this.Set(obj, out bytes);
			this.deleted.Remove(index);
		}

		public void Set(T obj, int index)
		{
			this.Set(obj, index, out byte[] bytes);
		}
		
		public virtual int Add(T obj, out byte[] bytes)
		{
			int index = (int)(fs.Length / size);
			fs.Seek(0, SeekOrigin.End);
			this.Set(obj, out bytes);
			return index;
		}

		public int Add(T obj)
		{
			return this.Add(obj, out byte[] bytes);
		}

		public virtual int[] Add(params T[] objects)
		{
			// All records go into one buffer and one write; the returned indices run consecutively
			// from the old record count.
			var bytes = new byte[objects.Length * size];
			
			for (int i = 0; i < objects.Length; ++i)
				GetBytes(objects[i]).CopyTo(bytes, i * size);

			int index = (int)(fs.Length / size);
			fs.Seek(0, SeekOrigin.End);
			fs.Write(bytes, 0, bytes.Length);

			return Enumerable.Range(index, objects.Length).ToArray();
		}

		public virtual bool Delete(int index)
		{
			long offset = (long)index * size;
			if (offset < fs.Length)
			{
				// if this is not the last entry in the file, mark it as deleted
				if (offset < fs.Length - size)
				{
					// Returns false if the slot was already marked.
					return this.deleted.Add(index);
				}
				else
				{
					// if this is the last value, remove it
					this.deleted.Remove(index);
					while (this.deleted.Remove(--index)) offset -= size;
					fs.SetLength(offset);
					return true;
				}
			}
			else return false;
		}

		public virtual void Clear()
		{
			fs.SetLength(0);
			this.deleted.Clear();
		}

		public T this[int index] => this.Get(index);

		public virtual void Flush()
		{
			this.fs.Flush();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		bool disposed = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					try
					{
						// On dispose each deleted interior slot, from the highest down, gets the
						// current last record copied into it and the file is shortened, so slot
						// numbers of moved records change.
						this.deleted.OrderByDescending(i => i).ToList().ForEach(i =>
						{
							long offset = (long)i * size;
							if (offset < fs.Length)
							{
								if (offset < fs.Length - size)
								{
									// Copies the current last record here, then sets offset to
									// that record's position so the truncation below drops it.
									T prev = Get((int)(fs.Length / size) - 1);
									fs.Seek(offset, SeekOrigin.Begin);
									this.Set(prev, out byte[] bytes);
									offset = fs.Length - size;
								}
								fs.SetLength(offset);
							}
						});
					}
					finally
					{
						fs.Close();
					}
				}

				this.disposed = true;
			}
		}

		~ObjectList()
		{
			this.Dispose(false);
		}
	}
}
