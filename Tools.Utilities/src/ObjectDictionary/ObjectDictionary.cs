/*
 * Maps long keys to fixed-size values using two files that share slot numbers: a HashList of keys
 * at path and an ObjectList of values at path plus ".dat". Keys are added before values, and a
 * value is written only when its key is new, so both files grow together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tools.Utilities.ObjectDictionary
{
	public class ObjectDictionary<T> : IObjectDictionary<T>
	{
		HashList indexes;
		ObjectList<T> objects;

		ObjectDictionary(string path, int size, Func<T, byte[]> getBytes, Func<byte[], int, T> getObject)
		{
			this.indexes = new HashList(path);
			this.objects = new ObjectList<T>(path + ".dat", size, getBytes, getObject);
		}

		public static IObjectDictionary<T> Create(string path, int size, Func<T, byte[]> getBytes, Func<byte[], int, T> getObject)
			=> new ObjectDictionary<T>(path, size, getBytes, getObject);

		public int Count => this.indexes.Count;

		public int Add(long key, T value)
		{
			return this.indexes.Add(key) > -1 ? this.objects.Add(value) : -1;
		}

		public int[] Add(KeyValuePair<long, T>[] objects)
		{
			int index = this.Count;

			// Keys repeated in the batch or already stored get -1, and their values are left out
			// of the append.
			var indices = objects.Select(o => !this.indexes.ContainsKey(o.Key) ? this.indexes.Add(o.Key) : -1).ToArray();

			this.objects.Add(objects.Zip(indices, (o, i) => i > -1 ? o as KeyValuePair<long, T>? : null)
				.Where(o => o.HasValue).Select(o => o.Value.Value).ToArray());

			return indices;
		}

		/// <summary>
		/// Deletes the same slot from both lists; when it is the trailing slot, both files get
		/// shorter.
		/// </summary>
		public bool Delete(long key)
		{
			int i = this.indexes[key];
			if (i > -1)
			{
				this.objects.Delete(i);
				this.indexes.Delete(i);
				return true;
			}
			else return false;
		}

		public bool ContainsKey(long key) => this.indexes.ContainsKey(key);

		public bool TryGetValue(long key, out T value)
		{
			int i = this.indexes[key];
			if (i > -1)
			{
				value = this.objects.Get(i);
				return true;
			}
			else
			{
				value = default(T);
				return false;
			}
		}

		public T this[long key]
		{
			get
			{
				int i = this.indexes[key];
				return i > -1 ? this.objects.Get(i) : default(T);
			}
			set
			{
				// An existing key rewrites its value slot and the same key; a new key appends to
				// both files.
				int i = this.indexes[key];
				if (i > -1)
				{
					this.objects.Set(value, i);
					this.indexes.Set(key, i);
				}
				else
				{
					this.objects.Add(value);
					this.indexes.Add(key);
				}
			}
		}

		public void Flush()
		{
			this.objects.Flush();
			this.indexes.Flush();
		}

		public void Clear()
		{
			this.objects.Clear();
			this.indexes.Clear();
		}

		public void Dispose()
		{
			this.objects.Dispose();
			this.indexes.Dispose();
		} 
	}
}
