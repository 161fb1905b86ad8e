/*
 * Stores distinct long values as 8-byte records in a file and keeps an in-memory map from each
 * value to its slot, rebuilt from the file at construction. Every change checks the map first, so
 * a value already present is refused and only accepted values reach the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tools.Utilities.ObjectDictionary
{
	public class HashList : ObjectList<long>
	{
		const int chunkSize = 99999;

		protected Dictionary<long, int> indexes;

		public override int Count => indexes.Count;

		public HashList(string path)
			: base(path, 8, BitConverter.GetBytes, BitConverter.ToInt64)
		{
			this.indexes = new Dictionary<long, int>();
			int index = 0;
			// Reads the file in chunks of 99999 records until Get returns null past the end; a
			// value repeated in the file makes Add throw.
			long[] arr = Get(index, chunkSize);
			while (arr != null)
			{
				foreach (long l in arr)
					this.indexes.Add(l, index++);
				arr = Get(index, chunkSize);
			}
		}

		public override void Set(long obj, int index, out byte[] bytes)
		{
			long k = Get(index);
			if (this.indexes.Remove(k))
			{
				// If the new value is already indexed elsewhere, the old mapping is put back and
				// the exception rethrown, leaving the file unchanged.
				try { this.indexes.Add(obj, index); }
				catch (ArgumentException)
				{
					this.indexes.Add(k, index);
					throw;
				}
				base.Set(obj, index, out bytes);
			}
			else bytes = null;
		}

		public override int Add(long obj, out byte[] bytes)
		{
			if (this.indexes.ContainsKey(obj))
			{
				bytes = null;
				return -1;
			}

			int index = base.Add(obj, out bytes);
			this.indexes.Add(obj, index);
			return index;
		}

		/// <summary>
		/// Duplicates get -1 and are dropped from the batch written to disk; other values get
		/// consecutive indices from the file's record count, deleted slots included.
		/// </summary>
		public override int[] Add(params long[] objects)
		{
			int index = base.Count;

			// A value repeated within the batch gets -1 on its second occurrence, because the
			// first one is already in the map.
			int[] indices = objects.Select(o =>
			{
				if (this.indexes.ContainsKey(o)) return -1;
				this.indexes.Add(o, index);
				return index++;
			}).ToArray();

			base.Add(objects.Zip(indices, (o, i) => i > -1 ? o as long? : null).Where(o => o.HasValue).Select(o => o.Value).ToArray());
			return indices;
		}

		public override bool Delete(int index)
		{
			long k = Get(index);
			if (this.indexes.Remove(k))
			{
				base.Delete(index);
				return true;
			}
			else return false;
		}

		public override void Clear()
		{
			base.Clear();
			this.indexes.Clear();
		}

		public bool ContainsKey(long key) => this.indexes.ContainsKey(key);

		public int this[long key]
		{
			get
			{
				return this.indexes.TryGetValue(key, out int i) ? i : -1;
			}
		}
	}
}
