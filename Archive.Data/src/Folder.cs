/*
 * Plain data for one folder node and its aggregated counts and sizes. Parent and Folders can link
 * nodes into a tree, but nothing here keeps the two directions consistent.
 */
using System;
using System.Collections.Generic;

namespace Archive.Data
{
    public class Folder
    {
        public string Id { get; set; }
        public string Caption { get; set; }
        public bool HasChildren { get; set; }
        public DateTime Date { get; set; }
        public FolderStatistics Statistics { get; set; }
        public Folder Parent { get; set; }
        public List<Folder> Folders { get; set; }
    }

    public class FolderStatistics
    {
        public int DocCount { get; set; }
        public int PageCount { get; set; }
        public long TotalDataSize { get; set; }
        public long SourceDataSize { get; set; }
        public long OriginalDataSize { get; set; }
        public long OtherDataSize { get; set; }

        /// <summary>
        /// Copies all six counters into a new, independent instance; Folder has no clone of its
        /// own.
        /// </summary>
        public FolderStatistics Clone()
        {
            return new FolderStatistics()
            {
                DocCount = this.DocCount,
                PageCount = this.PageCount,
                TotalDataSize = this.TotalDataSize,
                SourceDataSize = this.SourceDataSize,
                OriginalDataSize = this.OriginalDataSize,
                OtherDataSize = this.OtherDataSize,
            };
        }

        /// <summary>
        /// Produces a single line of label and value pairs for every counter, in declaration order.
        /// </summary>
        public override string ToString()
        {
            return string.Format("DocCount: {0}, PageCount: {1}, TotalDataSize: {2}, SourceDataSize: {3}, OriginalDataSize: {4}, OtherDataSize: {5}",
                this.DocCount, this.PageCount, this.TotalDataSize, this.SourceDataSize, this.OriginalDataSize, this.OtherDataSize);
        }
    }
}
