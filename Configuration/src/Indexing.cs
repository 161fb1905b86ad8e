/*
 * Describes how a field is indexed: an indexing type kept as a string, whether the field is
 * stored, and a default value. GetIndexingType turns the string back into the enum, and static
 * presets cover the common combinations.
 */
using System.Runtime.Serialization;

namespace Configuration
{
    [DataContract]
    public class Indexing
    {
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public bool Stored { get; set; }

        [DataMember]
        public object DefaultValue { get; set; }

        public Indexing() { }

        public Indexing(IndexingType indexingType, bool stored, object defaultValue = null)
        {
            // Type holds the enum name, so GetIndexingType can parse it back.
            Type = indexingType.ToString();
            Stored = stored;
            DefaultValue = defaultValue;
        }

        public IndexingType GetIndexingType()
        {
            // A null or unrecognised Type counts as No.
            if (!System.Enum.TryParse<IndexingType>(this.Type, out var type))
            {
                return IndexingType.No;
            }
            else
            {
                return type;
            }
        }

        public Indexing Clone()
        {
            // DefaultValue is copied as a reference, not cloned.
            return new Indexing
            {
                Type = Type,
                Stored = Stored,
                DefaultValue = DefaultValue
            };
        }

        /// <summary>
        /// Presets are single shared instances with settable properties, so changing one changes it
        /// for every user; clone before editing. The DEFAULT variants carry an empty string as
        /// DefaultValue, and the others carry null.
        /// </summary>
        public static readonly Indexing ANALYZED = new Indexing(IndexingType.Analyzed, false);
        public static readonly Indexing ANALYZED_STORED = new Indexing(IndexingType.Analyzed, true);
        public static readonly Indexing ANALYZED_STORED_DEFAULT = new Indexing(IndexingType.Analyzed, true, "");
        public static readonly Indexing SORTABLE_ANALYZED = new Indexing(IndexingType.SortableAnalyzed, false);
        public static readonly Indexing SORTABLE_ANALYZED_STORED = new Indexing(IndexingType.SortableAnalyzed, true);
        public static readonly Indexing SORTABLE_ANALYZED_STORED_DEFAULT = new Indexing(IndexingType.SortableAnalyzed, true, "");
        public static readonly Indexing NOT_ANALYZED = new Indexing(IndexingType.NotAnalyzed, false);
        public static readonly Indexing NOT_ANALYZED_STORED = new Indexing(IndexingType.NotAnalyzed, true);
        public static readonly Indexing NOT_ANALYZED_STORED_DEFAULT = new Indexing(IndexingType.NotAnalyzed, true, "");
        public static readonly Indexing STORED = new Indexing(IndexingType.No, true);
    }
}
