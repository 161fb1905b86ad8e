/*
 * Stores text page by page in a BinaryCatalog, built either over a given BinarySection or over the
 * root of a new BinaryStore on a stream. Public methods take 1-based page numbers: a start below 1
 * means page 1, and a count below 1 or past the end means all remaining pages. They then call the
 * catalog with a 0-based start. Each page written through SetText ends in exactly one page
 * separator.
 */
using Tools.Utilities.Util;
using Tools.Utilities.BinaryStore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Archive.Data.TextStore
{
    public class TextStore : Store, ITextStore
    {
        private BinaryCatalog catalog;
        public TextStore(BinarySection section) : base(null)
        {
            this.catalog = new BinaryCatalog(section, 0);
        }
        public TextStore(Stream str) : base(str)
        {
            var binaryStore = new BinaryStore(str);
            this.catalog = new BinaryCatalog(binaryStore.CreateRoot(), 0);
        }
        public int Pages
        {
            get { return this.catalog.Count; }
        }
        private static string GetText(string text)
        {
            // Strips one trailing separator, turns form feeds into spaces and appends the
            // separator, so "a\fb" is stored as "a b" plus separator and a page that already ended
            // in one does not get two.
            return (text.EndsWith(Util.pageSeparator) ? text.Substring(0, text.Length - Util.pageSeparator.Length) : text).Replace('\f', ' ') + Util.pageSeparator;
        }
        public void SetText(IList<string> text, int start = -1, int count = -1)
        {
            if (start < 1) start = 1;
            // With 10 pages and start 3 this gives 8, so a count of 20 is clamped to 8; a start
            // past the last page makes it zero or negative.
            var pagesFromStart = this.catalog.Count - start + 1;
            if (count < 1 || count > pagesFromStart) count = pagesFromStart;
            this.catalog.SetText(text.Select(t => GetText(t)).ToList(), null, start - 1, count);
            base.RaiseChanged();
        }
        public List<string> GetText(int start = -1, int count = -1)
        {
            if (start < 1) start = 1;
            var pagesFromStart = this.catalog.Count - start + 1;
            if (count < 1 || count > pagesFromStart) count = pagesFromStart;
            return this.catalog.GetText(start - 1, count).ToList();
        }

        public string GetText(int start, int count, out int pages)
        {
            if (start < 1) start = 1;
            var pagesFromStart = this.catalog.Count - start + 1;
            if (count < 1 || count > pagesFromStart) count = pagesFromStart;
            pages = count;
            // A start past the last page leaves no pages, so pages is 0 or less and the result is
            // null.
            if (count <= 0) return null;
            return this.catalog.GetText(start - 1, ref count);
        }
        public int[] GetOffsets(int start = -1, int count = -1)
        {
            if (start < 1) start = 1;
            var pagesFromStart = this.catalog.Count - start + 1;
            if (count < 1 || count > pagesFromStart) count = pagesFromStart;
            return this.catalog.GetOffsets(start - 1, count).ToArray();
        }
    }
}
