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
            var pc = reader.Peek();

            if (pc > -1) {
                switch ((Char)pc) {
                    case '-': {
                        Factors = reader.ReadLine().Split('\t').Select(t => String.IsNullOrWhiteSpace(t) ? 1 : Int32.Parse(t)).ToList();
                        return true;
                    }
                    case '\\': {
                        var s = reader.ReadLine().Split('\t');

                        ScanRegex = new Regex(s[0], RegexOptions.IgnoreCase);

                        if (s.Length > 1 && !String.IsNullOrWhiteSpace(s[1])) {
                            RepeatRegex = new Regex(s[1], RegexOptions.IgnoreCase);
                        }

                        return true;
                    }
                    case '\t':
                    case '#': {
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
