/*
 * Reads the leading header lines of a text stream into a list of integer factors and up to two
 * case-insensitive regular expressions. Read builds the object, and its constructor calls ReadLine
 * over and over until the stream ends or the next line starts with something other than '-',
 * backslash, tab or '#'. The reader is then left at that first non-header line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Configuration.Data
{
    public class Header
    {
        public List<Int32> Factors { get; set; }
        public Regex ScanRegex { get; private set; }
        public Regex RepeatRegex { get; private set; }

        private Header (TextReader reader) {
            Factors = null;
            ScanRegex = null;
            RepeatRegex = null;

            Initialize(reader);
        }

        public static Header Read(TextReader reader) {
            return new Header(reader);
        }

        private Boolean ReadLine(TextReader reader) {
            var peeked = reader.Peek();

            // Peek returns -1 at the end of the stream, which ends the header loop without
            // consuming anything.
            if (peeked > -1) {
                switch ((Char)peeked) {
                    case '-': {
                        // Each tab-separated field becomes an integer, and a blank field counts as
                        // 1, so "-1\t\t4" yields [-1, 1, 4]. A later '-' line replaces the earlier
                        // list.
                        Factors = reader.ReadLine().Split('\t').Select(t => String.IsNullOrWhiteSpace(t) ? 1 : Int32.Parse(t)).ToList();
                        return true;
                    }
                    case '\\': {
                        var patterns = reader.ReadLine().Split('\t');

                        // The first field, including its leading backslash, is the scan pattern; a
                        // second field is used only if it is not blank.
                        ScanRegex = new Regex(patterns[0], RegexOptions.IgnoreCase);

                        if (patterns.Length > 1 && !String.IsNullOrWhiteSpace(patterns[1])) {
                            RepeatRegex = new Regex(patterns[1], RegexOptions.IgnoreCase);
                        }

                        return true;
                    }
                    case '\t':
                    case '#': {
                        // Lines led by a tab or '#' are skipped but still count as header, so
                        // reading continues.
                        reader.ReadLine();
                        return true;
                    }
                }
            }

            return false;
        }

        private void Initialize(TextReader reader) {
            while (ReadLine(reader)) { }
        }
    }
}
