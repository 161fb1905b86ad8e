/*
 * Produces short ids in base 30, using digits followed by the letters g through z. With no input,
 * the id comes from a fresh GUID, so it is random per call. With a string, the id is SHA-1 of the
 * string's UTF-16 bytes, so the same string always gives the same id. In both cases 16 bytes are
 * folded into 64 bits by XORing their two halves. Each 32-bit half is then written in base 30 and
 * the two results are concatenated.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Tools.Utilities.Util
{
  public static class IdUtil
  {
    const string radixStr = "0123456789ghijklmnopqrstuvwxyz";

    /// <summary>
    /// Writes digits from the right. For example, 65 gives 65 % 30 = 5, then 60 / 30 = 2, producing
    /// "25". The largest uint needs 7 digits, well within the 32-char buffer.
    /// </summary>
    static string Convert(uint value)
    {
      if (value > 0)
      {
        var radix = (uint)radixStr.Length;

        var chars = new char[32];

        int index = chars.Length - 1;

        do
        {
          var mod = (int)(value % radix);

          chars[index--] = radixStr[mod];

          value = (uint)(value - mod) / radix;
        }
        while (value > 0);

        return new string(chars, index + 1, chars.Length - index - 1);
      }

      return "0";
    }

    static string GetHashCode(object obj)
    {
      return Convert((uint)obj.GetHashCode());
    }

    static string Convert(ulong value, int radix = 1)
    {
      var bytes = BitConverter.GetBytes(value);

      return Convert(BitConverter.ToUInt32(bytes, 0)) + Convert(BitConverter.ToUInt32(bytes, 4));
    }

    static string GetHashCode(byte[] bytes)
    {
      return Convert(BitConverter.ToUInt64(bytes, 0) ^ BitConverter.ToUInt64(bytes, 8));
    }

    static string GetHashCode(Guid guid)
    {
      return GetHashCode(guid.ToByteArray());
    }

    public static string GetId() => GetId(null);

    public static string GetId(this string str)
    {
      if (str != null)
      {
        using (var algorithm = SHA1.Create())
        {
          // SHA-1 yields 20 bytes. Only the first 16 are kept, to match the GUID-sized fold in
          // GetHashCode(byte[]).
          return GetHashCode(algorithm.ComputeHash(Encoding.Unicode.GetBytes(str)).Take(16).ToArray());
        }
      }
      else
      {
        return GetHashCode(Guid.NewGuid());
      }
    }
  }
}
