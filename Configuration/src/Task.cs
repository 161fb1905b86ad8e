/*
 * Describes one processing task: a tag, a priority, the processor that runs it, and lists of plain
 * and editable properties. The static strings are property key names and the constants are
 * processor identifiers, and nothing in this class reads them. Clone starts from the inherited
 * Clone<Task>() and then copies the fields this class adds, calling Clone on each element of both
 * lists so the copy gets its own lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration {
    [DataContract]
    public class Task : Configurable {
        #region property

        public static readonly String copyOriginal = "copyOriginal";
        public static readonly String extractionType = "extractionType";
        public static readonly String extractionConfigPath = "extractionConfigPath";
        public static readonly String extractionResultsPath = "extractionResultsPath";
        public static readonly String extractionResultsLogType = "extractionResultsLogType";

        public static readonly String distributeStart = "distributeStart";
        public static readonly String distributeFinished = "distributeFinished";

        public static readonly String originalType = "originalType";
        public static readonly String replace = "replace";

        public static readonly String exportStart = "exportStart";
        public static readonly String exportFinished = "exportFinished";

        /// <summary>
        /// Ends with a colon, unlike the other key names.
        /// </summary>
        public static readonly String task = "task:";

        #endregion

        /// <summary>
        /// Processor identifiers in lowercase with hyphens; as const values they are built into the
        /// calling code, unlike the static readonly keys above.
        /// </summary>
        public const String externalOcr = "external-ocr";
        public const String pdfSplitter = "pdf-splitter";
        public const String zipExtractor = "zip-extractor";
        public const String xpsConverter = "xps-converter";
        public const String pdfConverter = "pdf-converter";
        public const String entityExtractor = "entity-extractor";
        public const String distributor = "distributor";
        public const String export = "export";
        public const String archiveExporter = "archive-exporter";
        public const String archiveUpdater = "archive-updater";
        public const String archiveDeleter = "archive-deleter";

        [DataMember]
        public String Tag { get; set; }

        [DataMember]
        public Int32 Priority { get; set; }

        [DataMember]
        public String Processor { get; set; }

        [DataMember]
        public List<Property> Properties { get; set; }

        [DataMember]
        public List<EditableProperty> EditableProperties { get; set; }

        public Task Clone() {
            // The inherited Clone<Task> creates the instance, and the fields this class adds are
            // copied onto it below.
            var instance = Clone<Task>();

            instance.Tag = this.Tag;
            instance.Priority = this.Priority;
            instance.Processor = this.Processor;

            // A null list stays null; otherwise every element is cloned into a new list, so adding
            // to or removing from the copy's lists leaves this instance's lists as they are.
            instance.Properties = Properties == null ? null : Properties.Select(p => p.Clone()).ToList();
            instance.EditableProperties = EditableProperties == null ? null : EditableProperties.Select(p => p.Clone()).ToList();

            return instance;
        }

        public override string ToString() {
            return $"Tag: {Tag}, Priority: {Priority}, Processor: {Processor}";
        }
    }
}
