/*
 * Provides hex and Base64 encoding helpers, random strings, file and string hashes, and decryption
 * of passphrase-encrypted Base64 text in the OpenSSL "Salted__" layout that CryptoJS AES produces.
 * DecryptCryptoJSAESString drives the decryption. ParseOpenSSLString checks the header, takes the
 * 8-byte salt, derives key and IV with OpenSSLAES256DeriveKeyAndIV and sets them on the caller's
 * algorithm object, so the decryptor must be created only after it returns. The random and hash
 * methods use the hex helpers for their hex output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Tools.Utilities
{
    public static class CryptoUtil
    {
        // NOTE: https://stackoverflow.com/questions/11654829/convert-character-to-hex-and-hex-to-character-using-c-sharp
        public static byte[] HexStringToBytes(string hex)
        {
            // Each pair of hex digits, in either case, becomes one byte, e.g. "0aFF" gives {0x0A,
            // 0xFF}. With an odd length the final digit is ignored because the count is Length >>
            // 1, and a non-hex pair makes Convert.ToByte throw.
            return Enumerable.Range(0, hex.Length >> 1).Select(x => Convert.ToByte(hex.Substring(x << 1, 2), 16)).ToArray();
        }

        // NOTE: https://stackoverflow.com/questions/311165/how-do-you-convert-a-byte-array-to-a-hexadecimal-string-and-vice-versa
        public static string BytesToHexString(byte[] bytes)
        {
            // Gives two uppercase digits per byte with no separators, e.g. {0x0A, 0xFF} becomes
            // "0AFF", so HexStringToBytes reads the result back to the same bytes.
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// length counts random bytes, not output characters: 16 bytes give 32 hex characters or 24
        /// Base64 characters.
        /// </summary>
        public static string GetRngString(int length, bool hex = false)
        {
            using (var rngService = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[length];
                rngService.GetBytes(bytes);
                return hex ? BytesToHexString(bytes) : Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Hashes the whole file by streaming it. type is the algorithm name passed to
        /// HashAlgorithm.Create, SHA1 by default, and the digest comes back as Base64 unless hex is
        /// set.
        /// </summary>
        public static string GetHashString(string path, string type = "SHA1", bool hex = false)
        {
            using (var stream = File.OpenRead(path))
            using (var hash = HashAlgorithm.Create(type))
            {
                var bytes = hash.ComputeHash(stream);
                return hex ? BytesToHexString(bytes) : Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Null input returns null rather than throwing; otherwise the UTF-8 bytes are hashed and
        /// returned as 40 uppercase hex characters.
        /// </summary>
        public static string SHA1HashStringForUTF8String(string str)
        {
            if (str == null)
            {
                return null;
            }
            using (var sha1 = SHA1.Create())
            {
                return BytesToHexString(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(str)));
            }
        }

        /// <summary>
        /// Derives a 32-byte key and a 16-byte IV OpenSSL-style with MD5. Each block is MD5 of the
        /// previous block, then data, then salt; the first block has no previous part. Each block
        /// is then rehashed so that count MD5 rounds apply in all.
        /// </summary>
        private static void OpenSSLAES256DeriveKeyAndIV(byte[] data, byte[] salt, int count, out byte[] key, out byte[] iv)
        {
            // NOTE: https://stackoverflow.com/questions/51982826/what-does-openssl-encryption-with-aes256-cbc-and-added-salt-look-like-internal
            var bytes = new byte[data.Length + (salt == null ? 0 : salt.Length)];
            Buffer.BlockCopy(data, 0, bytes, 0, data.Length);
            if (salt != null)
            {
                Buffer.BlockCopy(salt, 0, bytes, data.Length, salt.Length);
            }
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(bytes);
                // A count below 2 leaves a single MD5 round.
                for (int i = 1; i < count; ++i)
                {
                    hash = md5.ComputeHash(hash);
                }
                var concat = new List<byte>(hash);
                // Each MD5 block adds 16 bytes, so the totals go 16, 32, then 48, and the loop
                // stops after three blocks.
                while (concat.Count < 48)
                {
                    bytes = new byte[hash.Length + data.Length + (salt == null ? 0 : salt.Length)];
                    Buffer.BlockCopy(hash, 0, bytes, 0, hash.Length);
                    Buffer.BlockCopy(data, 0, bytes, hash.Length, data.Length);
                    if (salt != null)
                    {
                        Buffer.BlockCopy(salt, 0, bytes, hash.Length + data.Length, salt.Length);
                    }
                    hash = md5.ComputeHash(bytes);
                    for (int i = 1; i < count; ++i)
                    {
                        hash = md5.ComputeHash(hash);
                    }
                    concat.AddRange(hash);
                }
                // Blocks one and two form the key, and block three is the IV.
                key = concat.Take(32).ToArray();
                iv = concat.Skip(32).Take(16).ToArray();
            }
        }

        private static byte[] ParseOpenSSLString(string base64EncodedString, string passphrase, SymmetricAlgorithm algo)
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(base64EncodedString)))
            using (var binaryReader = new BinaryReader(stream))
            {
                // The header is eight ASCII bytes. Each half is reversed on little-endian hosts so
                // that ToInt32 reads it big-endian and can match the constants.
                byte[] markWord1Bytes = binaryReader.ReadBytes(4), markWord2Bytes = binaryReader.ReadBytes(4);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(markWord1Bytes);
                    Array.Reverse(markWord2Bytes);
                }
                // NOTE: https://stackoverflow.com/questions/1933475/difference-between-aes-ecb-and-aes-cbc-decryption-in-openssldec
                if (BitConverter.ToInt32(markWord1Bytes, 0) != 0x53616C74/*Salt*/ || BitConverter.ToInt32(markWord2Bytes, 0) != 0x65645F5F/*ed__*/)
                {
                    throw new InvalidDataException("markWord1/markWord2 is invalid.");
                }

                // The 8 bytes after the header are the salt.
                var salt = binaryReader.ReadBytes(8);
                byte[] key, iv;
                // One MD5 round per block, with the passphrase as UTF-8 bytes; key and IV are set
                // on the algorithm passed in, and only the ciphertext is returned.
                OpenSSLAES256DeriveKeyAndIV(System.Text.Encoding.UTF8.GetBytes(passphrase), salt, 1, out key, out iv);
                algo.Key = key;
                algo.IV = iv;
                // Everything after the 16 header and salt bytes is ciphertext.
                return binaryReader.ReadBytes((int)stream.Length - 16);
            }
        }

        public static string DecryptCryptoJSAESString(string openSSLString, string passphrase)
        {
            // RijndaelManaged keeps its default 128-bit block, so with the 32-byte derived key
            // this is AES-256 in CBC mode with PKCS7 padding.
            using (var algo = new RijndaelManaged()
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
            })
            {
                // This call must come before CreateDecryptor, since it is what sets Key and IV on
                // algo.
                byte[] encryptedBytes = ParseOpenSSLString(openSSLString, passphrase, algo);
                using (var decryptor = algo.CreateDecryptor())
                using (var decryptStream = new MemoryStream(encryptedBytes))
                using (var cryptoStream = new CryptoStream(decryptStream, decryptor, CryptoStreamMode.Read))
                using (var streamReader = new StreamReader(cryptoStream))
                {
                    // StreamReader decodes the plaintext as UTF-8 unless a byte order mark says
                    // otherwise.
                    return streamReader.ReadToEnd();
                }
            }
        }
    }
}
