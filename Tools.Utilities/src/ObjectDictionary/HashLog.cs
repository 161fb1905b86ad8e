/*
 * Keeps a file of 16-byte key/value records and an in-memory map from each key to its slot and
 * value, loaded from the file when created. Reads come from the map; writes update the map and
 * then the file, and keys already present are refused. Instances come only from Create, typed as
 * the interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tools.Utilities.ObjectDictionary
{
	public class HashLog : ObjectList<KeyValuePair<long, long>>, IHashLog
	{
		const int chunkSize = 99999;

		Dictionary<long, KeyValuePair<int, long>> entries;

		/// <summary>
		/// Record layout: eight key bytes then eight value bytes, in BitConverter's byte order.
		/// </summary>
		static byte[] GetBytes(KeyValuePair<long, long> k) => BitConverter.GetBytes(k.Key).Concat(BitConverter.GetBytes(k.Value)).ToArray();

		static KeyValuePair<long, long> GetObject(byte[] bytes, int index)
			=> new KeyValuePair<long, long>(BitConverter.ToInt64(bytes, index), BitConverter.ToInt64(bytes, index + 8));

		HashLog(string path)
			: base(path, 16, GetBytes, GetObject)
		{
			this.entries = new Dictionary<long, KeyValuePair<int, long>>();
			int index = 0;
			// Loads 99999 records per read until Get returns null; a key repeated in the file
			// makes Add throw.
			KeyValuePair<long, long>[] arr = Get(index, chunkSize);
			while (arr != null)
			{
				foreach (KeyValuePair<long, long> o in arr)
					this.entries.Add(o.Key, new KeyValuePair<int, long>(index++, o.Value));
				arr = Get(index, chunkSize);
			}
		}

		public static IHashLog Create(string path) => new HashLog(path);
		
		public override void Set(KeyValuePair<long, long> obj, int index, out byte[] bytes)
		{
			KeyValuePair<long, long> k = Get(index);
			// Only a slot whose current key is mapped is rewritten; otherwise bytes is null and
			// nothing is written.
			if (this.entries.Remove(k.Key))
			{
				// A new key already mapped elsewhere restores the old entry and rethrows before
				// the file is touched.
				try { this.entries.Add(obj.Key, new KeyValuePair<int, long>(index, obj.Value)); }
				catch (ArgumentException)
				{
					this.entries.Add(k.Key, new KeyValuePair<int, long>(index, k.Value));
					throw;
				}
				base.Set(obj, index, out bytes);
			}
			else bytes = null;
		}

		public override int Add(KeyValuePair<long, long> obj, out byte[] bytes)
		{
			if (this.entries.ContainsKey(obj.Key))
			{
				bytes = null;
				return -1;
			}

			int index = base.Add(obj, out bytes);
			this.entries.Add(obj.Key, new KeyValuePair<int, long>(index, obj.Value));
			return index;
		}

		/// <summary>
		/// Indices are handed out from the file's record count, deleted slots included, so they match
		/// the slots written; a duplicate key gets -1 and is not written.
		/// </summary>
		public override int[] Add(params KeyValuePair<long, long>[] objects)
		{
			int index = base.Count;
			
			int[] indices = objects.Select(o =>
			{
				if (this.entries.ContainsKey(o.Key)) return -1;
				this.entries.Add(o.Key, new KeyValuePair<int, long>(index, o.Value));
				return index++;
			}).ToArray();

			base.Add(objects.Zip(indices, (o, i) => i > -1 ? o as KeyValuePair<long, long>? : null).Where(o => o.HasValue).Select(o => o.Value).ToArray());
			return indices;
		}

		public override bool Delete(int index)
		{
			KeyValuePair<long, long> k = Get(index);
			if (this.entries.Remove(k.Key))
			{
				base.Delete(index);
				return true;
			}
			else return false;
		}

		public override int Count => entries.Count;

		/// <summary>
		/// Calls the single-object Add, which reaches the override above and returns the new slot.
		/// </summary>
		public int Add(long key, long value) => !this.entries.ContainsKey(key) ? Add(new KeyValuePair<long, long>(key, value)) : -1;

		public bool Delete(long key)
		{
			if (this.entries.TryGetValue(key, out KeyValuePair<int, long> e) && this.entries.Remove(key))
			{
				// The slot comes from the map, so the record need not be read back as Delete(int)
				// does.
				base.Delete(e.Key);
				return true;
			}
			return false;
		}

		public bool ContainsKey(long key) => this.entries.ContainsKey(key);

		public bool TryGetValue(long key, out long value)
		{
			if (this.entries.TryGetValue(key, out KeyValuePair<int, long> e))
			{
				value = e.Value;
				return true;
			}
			
			value = 0;
			return false;
		}

		public long this[long key]
		{
			get
			{
				// A missing key throws from the dictionary rather than returning a default.
				return this.entries[key].Value;
			}
			set
			{
				if (this.entries.TryGetValue(key, out KeyValuePair<int, long> e))
				{
					// Set goes through the Set override above, which already stores the new value
					// in the map; the next line writes the same entry again.
					this.Set(new KeyValuePair<long, long>(key, value), e.Key);
					this.entries[key] = new KeyValuePair<int, long>(e.Key, value);
				}
				else
				{
					// Add records the new key in the map, and the assignment after it stores the
					// same entry.
					int index = this.Add(new KeyValuePair<long, long>(key, value));
					this.entries[key] = new KeyValuePair<int, long>(index, value);
				}
			}
		}

		public override void Clear()
		{
			base.Clear();
			this.entries.Clear();
		}
	}
}
