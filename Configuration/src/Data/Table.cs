/*
 * Reads a tab-separated table file, or an encrypted Base64 copy of it stored beside it, and turns
 * its rows into column arrays, expanded combinations or per-column lookup indexes. The reader is
 * opened once in the constructor and read forward only. The Header property reads the header rows
 * from it on first use, before any data rows. Each enumeration of rows therefore consumes the
 * reader, and Close or Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Tools.Utilities.Util;

namespace Configuration.Data
{
    public class Table : IDisposable
    {
        private StreamReader sr;
        private Header header;

        /// <summary>
        /// Derives a 256-bit key from the pass phrase and salt with PBKDF2 over 10000 iterations,
        /// then decrypts CBC ciphertext with zero padding. The plaintext is written back into the
        /// ciphertext buffer, and trailing NUL characters left by the zero padding are trimmed.
        /// </summary>
        private static string Decrypt(string encryptedText, string passPhrase, string salt, string initVector) {
            int iterations = 10000, keySize = 256;
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector), saltBytes = Encoding.ASCII.GetBytes(salt), cipherTextBytes = Convert.FromBase64String(encryptedText);
            using (RijndaelManaged symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros })
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltBytes, iterations)) {
                byte[] encryptKey = password.GetBytes(keySize / 8);
                using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(encryptKey, initVectorBytes)) {
                    int decryptedByteCount = 0;
                    using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes)) {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read)) {
                            decryptedByteCount = cryptoStream.Read(cipherTextBytes, 0, cipherTextBytes.Length);
                            cryptoStream.Close();
                        }
                        memoryStream.Close();
                    }
                    return Encoding.UTF8.GetString(cipherTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
                }
            }
        }

        /// <summary>
        /// Cached after the first read, so the header rows are consumed only once and the stream
        /// position then sits at the first data row.
        /// </summary>
        public Header Header { get => header ?? (header = Data.Header.Read(sr)); }

        private Table (FileInfo file) {
            
            // When a sibling file named like the table plus ".b64.txt" exists, it takes
            // precedence: its text is decrypted and served from memory instead of the table file.
            var destFileName = file.FullName + ".b64.txt";
            if (File.Exists(destFileName)) {
                string txtFile = FileUtil.TryReadAllText(destFileName);
                txtFile = Decrypt(txtFile, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "IV_PLACEHOLDER__");
                sr = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(txtFile)));
            } else {
                sr = new StreamReader(file.TryOpenRead());
            }
        }

        public static Table Open(FileInfo file) {
            return new Table(file);
        }

        public static Table Open(String path) {
            return Open(new FileInfo(path));
        }

        public static void Create(String path, Header header, IEnumerable<String> lines) {
            using (var sw = new StreamWriter(path.TryCreate(), Encoding.UTF8)) {
                if (header != null) {
                    if (header.Factors != null) {
                        // A factor of 1 is written as an empty cell.
                        sw.WriteLine(String.Join("\t", header.Factors.Select(f => f == 1 ? null : f.ToString())));
                    }

                    if (header.ScanRegex != null) {
                        sw.WriteLine(String.Join("\t", header.ScanRegex, header.RepeatRegex));
                    }
                }

                foreach (var line in lines) {
                    sw.WriteLine(line);
                }
            }
        }

        public IEnumerable<String> ReadLines() {
            if (Header != null) {
                // Lines are read straight from the shared reader, so a second enumeration starts
                // where the first stopped and yields nothing after a full pass. Blank lines and
                // lines starting with '#' are skipped.
                for (String line; (line = sr.ReadLine()) != null;) {
                    if (!String.IsNullOrWhiteSpace(line) && !line.StartsWith("#")) {
                        yield return line;
                    }
                }
            }
        }

        private static IEnumerable<IEnumerable<String>> GetListValues(String[] values, List<Int32> valueCols, Int32 index = 0) {
            // A missing column counts as one empty value. A present one is split on '^' into
            // alternatives.
            var lValues = valueCols[index] < values.Length ? values[valueCols[index]].Split('^').Select(s => new String[] { s }) : Enumerable.Repeat(new[] { "" }, 1);

            // Builds the cross product of the alternatives across all value columns. For example,
            // columns holding "a^b" and "c" yield ["a","c"] and ["b","c"].
            return index >= valueCols.Count - 1 ? lValues : GetListValues(values, valueCols, index + 1).SelectMany(r => lValues.Select(l => l.Concat(r)));
        }

        public IEnumerable<String[]> GetListValues(Int32 type = 0) {
            var header = Header;

            if (header != null) {
                var factors = header.Factors;

                if (factors != null) {
                    var keyCols = type > 0 ? new List<Int32>() : null;
                    var valueCols = new List<Int32>();
                    var count = 1;

                    // Factor -1 marks a value column and -2 a key column; key columns are used
                    // only when type is above 0, and any other factor ignores the column. count
                    // tracks the highest used column index.
                    for (var i = 0; i < factors.Count; i++) {
                        switch (factors[i]) {
                            case -2: {
                                if (type <= 0) { continue; }

                                keyCols.Add(i);
                                break;
                            }
                            case -1: {
                                valueCols.Add(i);
                                break;
                            }
                            default: {
                                continue;
                            }
                        }

                        if (count < i) { count = i; }
                    }

                    // Used as the split limit, so every used column is separated and the rest of
                    // the line lands in one extra trailing cell. For example, a highest used
                    // column of 3 gives a limit of 5.
                    count += 2;

                    return type > 0
                        ? ReadLines().Select(l => {
                            var values = l.Split(new[] { '\t' }, count);

                            // With a type above 0, key columns are joined with '|' into the first
                            // cell, followed by the value columns without '^' expansion.
                            return new[] { String.Join("|", keyCols.Select(c => c < values.Length ? values[c] : "")) }.Concat(valueCols.Select(c => c < values.Length ? values[c] : "")).ToArray();
                        })
                        : ReadLines().SelectMany(l => GetListValues(l.Split(new[] { '\t' }, count), valueCols).Select(v => v.ToArray()));
                }

                if (header.ScanRegex != null) {
                    // Rows are split on every tab, and with a type of 0 or less the first column
                    // is dropped.
                    return ReadLines().Select(l => l.Split('\t').Skip(type > 0 ? 0 : 1).ToArray());
                }
            }

            // With no header every row is skipped, so this returns nothing. With a type above 1,
            // each row gets its index among the returned rows as an extra first column.
            return (type > 1
                ? ReadLines().Select((l, i) => (i + "\t" + l).Split('\t'))
                : ReadLines().Select(l => l.Split('\t'))).ToArray();
        }

        public static KeyValuePair<Dictionary<String, HashSet<Int32>>[], List<String[]>> GetIndexedListValues (List<String[]> listValues) {
            Dictionary<String, HashSet<Int32>>[] keyValueIndexes = null;

            var index = 0;

            // Records that the current row index holds this value in column i. Keys pass through
            // ReplaceIllegalCharacters and compare case-insensitively.
            Action<Int32, String> add = (i, v) => {
                var legalValue = v.ReplaceIllegalCharacters();

                if (keyValueIndexes[i].TryGetValue(legalValue, out var indices)) {
                    indices.Add(index);
                } else {
                    keyValueIndexes[i].Add(legalValue, new HashSet<Int32> { index });
                }
            };

            listValues.ForEach(v => {
                // The array of column indexes grows whenever a row is wider than any before it. An
                // empty list leaves it null.
                if (keyValueIndexes == null || keyValueIndexes.Length < v.Length) {
                    keyValueIndexes = (keyValueIndexes ?? new Dictionary<String, HashSet<Int32>>[0]).Concat(Enumerable.Range(0, v.Length - (keyValueIndexes?.Length ?? 0)).Select(_ => new Dictionary<String, HashSet<Int32>>(StringComparer.OrdinalIgnoreCase))).ToArray();
                }

                for (var i = 0; i < v.Length; i++) {
                    // Cells are split on '|', so each part of a joined key cell is indexed
                    // separately.
                    foreach (var s in v[i].Split('|')) {
                        add(i, s);
                    }
                }

                index++;
            });

            return new KeyValuePair<Dictionary<String, HashSet<Int32>>[], List<String[]>>(keyValueIndexes, listValues);
        }

        public KeyValuePair<Dictionary<String, HashSet<Int32>>[], List<String[]>> GetIndexedListValues () {
            return GetIndexedListValues(GetListValues().ToList());
        }

        public List<Dictionary<String, String>> GetIndexedKeyValues () {
            var result = new List<Dictionary<String, String>>();

            foreach (var v in GetListValues()) {
                if (result.Count < v.Length) {
                    result.AddRange(Enumerable.Range(0, v.Length - result.Count).Select(_ => new Dictionary<String, String>()));
                }

                for (var i = 0; i < v.Length; i++) {
                    var value = v[i];
                    // A later value with the same key replaces the earlier one in that column.
                    result[i][value.GetValueKey()] = value;
                }
            }

            return result;
        }

        public void Close () {
            // Clearing the reader makes repeated calls, and Dispose after Close, do nothing more.
            if (sr != null) {
                sr.Close();
                sr = null;
            }
        }

        public void Dispose() { Close(); }
    }
}
