/*
 * Builds 64-bit hashes by packing two 32-bit values side by side. Also reads and writes records
 * framed as a four-byte total length, then a four-byte int key, then the payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tools.Utilities.ObjectDictionary
{
	public static class HashUtil
	{
		/// <summary>
		/// The first four bytes of the result come from first's hash code and the next four from
		/// second's.
		/// </summary>
		public static long GetHashCode(object first, object second) => BitConverter.ToInt64(BitConverter.GetBytes
			(first.GetHashCode()).Concat(BitConverter.GetBytes(second.GetHashCode())).ToArray(), 0);

		public static long GetHashCode(byte[] bytes, int index = 0)
		{
			// With more than four bytes left, the int at index is paired with the recursive hash
			// of the rest, cut to 32 bits; with four or fewer, zero bytes pad the tail, so {1,2,3}
			// is read as 1,2,3,0.
			if (bytes.Length - index > 4)
			{
				return BitConverter.ToInt64(BitConverter.GetBytes(BitConverter.ToInt32(bytes, index).GetHashCode()).Concat(
					BitConverter.GetBytes((int)GetHashCode(bytes, index + 4))).ToArray(), 0);
			}
			else return BitConverter.ToInt32(bytes.Skip(index).Concat(BitConverter.GetBytes(0)).ToArray(), 0).GetHashCode();
		}

		public static long GetHashCode(string str)
		{
			// An odd middle character goes to the second half: "abcde" gives "ab" and "cde".
			int half = str.Length >> 1;
			return GetHashCode(str.Substring(0, half), str.Substring(half));
		}

		public static string GetUTF8String(byte[] bytes, int index)
			=> System.Text.Encoding.UTF8.GetString(bytes.Skip(index).TakeWhile(b => b != 0).ToArray());

		public static byte[] GetBytes<T>(int key, T value, Func<T, byte[]> getBytes)
		{
			byte[] retval = getBytes(value);
			int len = retval.Length;
			// Moves the payload up eight bytes and writes the total length before the key: a
			// 5-byte payload gives a length of 13.
			Array.Resize(ref retval, 8 + retval.Length);
			Buffer.BlockCopy(retval, 0, retval, 8, len);
			Array.Copy(BitConverter.GetBytes(key), 0, retval, 4, 4);
			Array.Copy(BitConverter.GetBytes(retval.Length), 0, retval, 0, 4);
			return retval;
		}

		public static byte[] GetBytes<T>(KeyValuePair<int, T> keyVal, Func<T, byte[]> getBytes)
			=> GetBytes(keyVal.Key, keyVal.Value, getBytes);

		public static T GetObject<T>(byte[] bytes, int offset, Func<byte[], T> getObject, out int key)
		{
			int len = BitConverter.ToInt32(bytes, offset) - 4 - 4;
			byte[] objBytes = new byte[len];
			Buffer.BlockCopy(bytes, offset + 4 + 4, objBytes, 0, len);
			key = BitConverter.ToInt32(bytes, offset + 4);
			return getObject(objBytes);
		}

		public static KeyValuePair<int, T> GetObject<T>(byte[] bytes, int offset, Func<byte[], T> getObject)
		{
			int key;
			T retval = GetObject(bytes, offset, getObject, out key);
			return new KeyValuePair<int, T>(key, retval);
		}
	}
}
