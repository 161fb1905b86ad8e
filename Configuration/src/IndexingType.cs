using System;

namespace Configuration {
    /// <summary>
    /// Index type
    /// </summary>
    public enum IndexingType {
        /// <summary>
        /// not indexed
        /// </summary>
        No,
        /// <summary>
        /// analyzed and index / folder
        /// </summary>
        Analyzed,
        /// <summary>
        /// analyzed and index and sortable / folder
        /// </summary>
        SortableAnalyzed,
        /// <summary>
        /// not analyzed, not index / archive
        /// </summary>
        NotAnalyzed
    }
}
