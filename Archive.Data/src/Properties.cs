/*
 * Collects the string keys under which object, extraction, operation, distribution, email,
 * version, archiving and audit values are stored, together with the Field definitions that
 * describe many of them. GetDate, GetSortDate and GetProperties derive the basic properties of a
 * file on disk. Those dates come from a sibling file with extension .tx_ when one exists. The KC_
 * methods read Field and Prompt elements from XML documents and turn each into a Field definition
 * or a Configuration.Property under the same id rules, with a conversions map choosing value
 * types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using Configuration;
using Tools.Utilities.Util;

namespace Archive.Data
{
    public static class Properties
    {
        // PROPERTIES STORED IN OBJECT

        // Object Properties
        public static readonly string objectId = "_at_objectId";
        /// <summary>
        /// A key declared const, unlike a static readonly one, can appear where C# needs a
        /// compile-time constant, such as a case label or an attribute argument. Its value is
        /// copied into every assembly that uses it, so changing it requires rebuilding them.
        /// </summary>
        public static readonly string id = "_at_id";
        public static readonly string uri = "_at_uri";
        public static readonly string file = "_at_file";
        public static readonly string size = "_at_size";
        public const string date = "_at_date";
        public const string origUri = "_at_origUri";
        public static readonly string origDate = "_at_origDate";
        public static readonly string origSize = "_at_origSize";
        public static readonly string content = "_at_content";
        public static readonly string pages = "_at_pages";

        // Extraction properties
        public static readonly string extractionTotalScorePrefix = "_ate_totalScore_";
        public static readonly string extractionScorePrefix = "_ate_Score_";
        public static readonly string extractionStatusPrefix = "_ate_Status_";
        public static readonly string extractionHistory = "_ate_History";

        // Item processing properties
        public static readonly string actions = "_ati_actions";
        public static readonly string targets = "_ati_targets";

        // Operation properties

        public static readonly string createdBy = "_at_createdBy";
        public static readonly string createdDate = "_at_createdDate";
        public static readonly string createdSysInfo = "_at_createdSysInfo";
        public static readonly string createdAppInfo = "_at_createdAppInfo";
        public static readonly string prevValuePrefix = "_at_prevValue_";
        public static readonly string changedBy = "_at_changedBy";
        public static readonly string changedDate = "_at_changedDate";
        public static readonly string changedSysInfo = "_at_changedSysInfo";
        public static readonly string changedAppInfo = "_at_changedAppInfo";
        public static readonly string changedHistory = "_at_changedHistory";

        // Distribution properties
        public const string distStatus = "_atd_Status";
        public const string distTo = "_atd_To";
        public const string distSender = "_atd_Sender";
        public const string distSentDate = "_atd_SentDate";
        public const string distHistory = "_atd_History";

        // Email packaging properties

        public const string account = "_at_account";
        public static readonly string sender = "_at_sender";
        public static readonly string recipientsTo = "_at_recipientsTo";
        public static readonly string recipientsCc = "_at_recipientsCc";
        public static readonly string sentDate = "_at_sentDate";
        public static readonly string receivedDate = "_at_receivedDate";
        public const string subject = "_at_subject";
        public static readonly string conversationTopic = "_at_conversationTopic";
        public static readonly string receivedStore = "_at_receivedStore";
        public static readonly string envelope = "_at_envelope";

        public static readonly string top = "_at_top";
        public static readonly string parent = "_at_parent";
        public static readonly string children = "_at_children";
        public static readonly string isParent = "_at_isParent";

        // Version Properties
        public static readonly string firstVersion = "_at_firstVersion";
        public static readonly string version = "_at_version";
        public static readonly string isLastVersion = "_at_isLastVersion";

        // Archiving properties
        public const string archived = "-at-archived";
        public const string title = "-at-title";
        public const string description = "-at-description";
        public static readonly string archivingSource = "_at_archivingSource";
        public static readonly string archivingDate = "_at_archivingDate";
        public static readonly string archivingCategory = "_at_archivingCategory";
        public static readonly string ArchivedFile = "_at_archivedFile";

        // AUDIT PROPERTIES

        public static readonly string auditId = "_ata_auditId";
        /// <summary>
        /// Although it is listed with the audit keys, path is used by versionFields.
        /// </summary>
        public const string path = "_at_path";
        public const string auditAction = "_ata_action";
        public const string auditObjectId = "_ata_objectId";
        public const string auditInput = "_ata_input";
        public const string auditOutput = "_ata_output";

        // Calculate date and sortDate
        public static DateTime GetDate(FileInfo file)
        {
            var date = file.LastWriteTimeUtc;
            // Only the local parameter is rebound; the caller's FileInfo is left unchanged.
            file = new FileInfo(Path.ChangeExtension(file.FullName, ".tx_"));
            if (!file.Exists)
            {
                return date;
            }
            return file.LastWriteTimeUtc;
        }
        public static DateTime GetSortDate(FileInfo file)
        {
            // Uses the same sibling rule as GetDate, with both candidate dates taken from
            // FileUtil.GetSortDate.
            var date = FileUtil.GetSortDate(file);
            file = new FileInfo(Path.ChangeExtension(file.FullName, ".tx_"));
            if (!file.Exists)
            {
                return date;
            }
            return FileUtil.GetSortDate(file);
        }

        // Properties
        public static List<KeyValuePair<string, object>> GetProperties(string uri, FileInfo file)
        {
            // Pairs come in a fixed order: uri, file name, date and size. The date may come from
            // the .tx_ sibling, while the size is always the given file's length. Reading Length
            // throws FileNotFoundException when the file does not exist.
            return new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>(Properties.uri, uri),
                new KeyValuePair<string, object>(Properties.file, file.Name),
                new KeyValuePair<string, object>(date, GetDate(file)),
                new KeyValuePair<string, object>(size, file.Length)
            };
        }

        // Field Definitions
        public static readonly Field objectIdField = new Field { Id = objectId, Caption = "Object_id", Type = PropertyType.STRING.ToString() };

        /// <summary>
        /// Field types are stored as enum names, for instance "STRING" or "DATE". Visibility flags
        /// that are not set keep Field's defaults. The "Changed_date" entry is keyed by date, the
        /// key GetProperties fills, not by changedDate.
        /// </summary>
        public static readonly Field[] fields = new[] {
            new Field { Id = id, Caption = "Id", Type = PropertyType.STRING.ToString(), ResultVisible = false, EditVisible = false, DisplayVisible = false, SearchVisible = false },
            new Field { Id = file, Caption = "File", Type = PropertyType.STRING.ToString(), EditVisible = true, EditControl = ControlType.FILEUPLOAD.ToString() },
            new Field { Id = size, Caption = "Size", Type = PropertyType.LONG.ToString(), EditVisible = false, SearchVisible = false },
            new Field { Id = pages, Caption = "Pages", Type = PropertyType.LONG.ToString(), EditVisible = false, DisplayVisible = false },
            new Field { Id = uri, Caption = "Uri", Type = PropertyType.STRING.ToString(), ResultVisible = false, EditVisible = false, DisplayVisible = false, SearchVisible = false },
            new Field { Id = changedBy, Caption = "Changed_by", Type = PropertyType.STRING.ToString(), EditVisible = false },
            new Field { Id = date, Caption = "Changed_date", Type = PropertyType.DATE.ToString(), EditVisible = false },
        };

        public static readonly Field[] originalFields = new[]
        {
            new Field { Id = origUri, Caption = "Original_file", Type = PropertyType.STRING.ToString(), EditVisible = false },
            new Field { Id = origDate, Caption = "Original_date", Type = PropertyType.DATE.ToString(), EditVisible = false },
            new Field { Id = origSize, Caption = "Original_size", Type = PropertyType.LONG.ToString(), EditVisible = false }
        };

        /// <summary>
        /// The parent and children entries use the plain strings "parent" and "children" as
        /// DisplayControl rather than ControlType names. The children entry has no Caption.
        /// </summary>
        public static readonly Field[] emailFields = new[]
        {
            new Field { Id = subject, Caption = "Subject", Type = PropertyType.STRING.ToString(), EditVisible = false },
            new Field { Id = recipientsTo, Caption = "To", Type = PropertyType.STRING.ToString(), EditVisible = false },
            new Field { Id = sender, Caption = "Sender", Type = PropertyType.STRING.ToString(), EditVisible = false },
            new Field { Id = recipientsCc, Caption = "Cc", Type = PropertyType.STRING.ToString(), EditVisible = false },
            new Field { Id = sentDate, Caption = "Sent", Type = PropertyType.DATE.ToString(), EditVisible = false },
            new Field { Id = receivedDate, Caption = "Received", Type = PropertyType.DATE.ToString(), EditVisible = false },
            new Field { Id = parent, Caption = "Is_attachment", Type = PropertyType.STRING.ToString(), EditControl = ControlType.LINK.ToString(), DisplayControl = "parent", SearchControl = ControlType.TRUEORFALSE.ToString() },
            new Field { Id = children, Type = PropertyType.STRING.ToString(), ResultVisible = false, EditControl = ControlType.LINK.ToString(), DisplayControl = "children", SearchVisible = false},
            new Field { Id = isParent, Caption = "Has_attachments", Type = PropertyType.BOOLEAN.ToString(), EditVisible = false, DisplayVisible = false },
        };

        public static readonly Field[] distributionFields = new[]
        {
            new Field { Id = distStatus, Caption = "Share status", Type = PropertyType.STRING.ToString(), EditControl = ControlType.DISTRIBUTION.ToString(), DisplayControl = ControlType.DISTRIBUTION.ToString(), SearchControl = ControlType.DROPDOWNLIST.ToString() },
            new Field { Id = distTo, Caption = "Share to", Type = PropertyType.STRING.ToString(), EditControl = ControlType.DISTRIBUTIONRECIPIENTS.ToString(), DisplayControl = ControlType.DISTRIBUTIONRECIPIENTS.ToString() },
            new Field { Id = distSender, Caption = "Share sender", Type = PropertyType.STRING.ToString() },
            new Field { Id = distSentDate, Caption = "Share on", Type = PropertyType.DATE.ToString(), EditVisible = false },
            new Field { Id = distHistory, Caption = "Dist_History", Type = PropertyType.STRING.ToString(), ResultVisible = false, EditVisible = false, DisplayVisible = false, SearchVisible = false },
        };

        /// <summary>
        /// Carries the path key alongside the version keys. Path and firstVersion are hidden in all
        /// four visibility settings.
        /// </summary>
        public static readonly Field[] versionFields = new[] {
            new Field { Id = path, Caption = "Path", Type = PropertyType.STRING.ToString(), ResultVisible = false, EditVisible = false, DisplayVisible = false, SearchVisible = false },
            new Field { Id = firstVersion, Caption = "First_Version_Id", Type = PropertyType.STRING.ToString(), ResultVisible = false, EditVisible = false, DisplayVisible = false, SearchVisible = false },
            new Field { Id = version, Caption = "Version", Type = PropertyType.LONG.ToString(), EditVisible = false },
            new Field { Id = isLastVersion, Caption = "Is_Last_Version", Type = PropertyType.BOOLEAN.ToString(), EditVisible = false }
        };

        /// <summary>
        /// Reuses the account and date keys from the other groups rather than keys of its own.
        /// </summary>
        public static readonly Field[] auditFields = new[]
        {
            new Field { Id = auditId, Caption = "Audit_ID", Type = PropertyType.STRING.ToString(), EditVisible = false },
            new Field { Id = account, Caption = "Audit_User", Type = PropertyType.STRING.ToString(), EditVisible = false },
            new Field { Id = date, Caption = "Audit_Date", Type = PropertyType.DATE.ToString(), EditVisible = false },
            new Field { Id = auditAction, Caption = "Audit_Action", Type = PropertyType.STRING.ToString(), EditVisible = false },
            new Field { Id = auditObjectId, Caption = "Audit_Object_ID", Type = PropertyType.STRING.ToString(), EditVisible = false },
            new Field { Id = auditInput, Caption = "Audit_Input", Type = PropertyType.STRING.ToString(), ResultVisible = false, EditVisible = false },
            new Field { Id = auditOutput, Caption = "Audit_Output", Type = PropertyType.STRING.ToString(), ResultVisible = false, EditVisible = false },
        };

        // KNOWLEDGECONCERTED
        private static HashSet<string> KC_ids = new HashSet<string>();

        /// <summary>
        /// These are the formats TryParseExact tries in KC_GetProperties: day-month-year with
        /// hyphens, year-month-day, and month/day/year with slashes. The single d and M patterns
        /// also accept one-digit days and months.
        /// </summary>
        private static readonly string[] KC_dateFormats = new[] { "d-M-yyyy", "yyyy-MM-dd", "M/d/yyyy" };

        /// <summary>
        /// Runs lazily: no document is read until the result is enumerated, and each enumeration
        /// walks all documents again. Ids are not deduplicated, so an id that appears in several
        /// elements or documents yields one Field per occurrence.
        /// </summary>
        public static IEnumerable<Field> KC_GetFields(IEnumerable<XDocument> xDocs, Regex kcDateRegex)
        {

            foreach (var xDoc in xDocs)
            {

                // Within each document, all Field elements at any depth come before its Prompt
                // elements.
                foreach (var el in xDoc.Descendants("Field").Concat(xDoc.Descendants("Prompt")))
                {

                    // The Displaytext attribute is preferred; Name is used only when that lookup
                    // yields null.
                    var id = el.GetAttributeValue("Displaytext") ?? el.GetAttributeValue("Name");
                    // The skip checks run on the raw id, before spaces are replaced, so KC_ids
                    // entries must use the spaced spelling. "r_" is matched case-insensitively, so
                    // "R_x" is skipped too.
                    if (string.IsNullOrWhiteSpace(id) || id.StartsWith("r_", StringComparison.OrdinalIgnoreCase) || KC_ids.Contains(id))
                    {
                        continue;
                    }
                    // Spaces become underscores, so "Due Date" is emitted as "Due_Date". The date
                    // regex below sees the underscored form.
                    id = id.Replace(' ', '_');
                    // With no regex, every id becomes a STRING field. Ids the regex matches become
                    // non-editable DATE fields indexed NOT_ANALYZED_STORED; the rest are indexed
                    // SORTABLE_ANALYZED_STORED.
                    if (kcDateRegex != null && kcDateRegex.IsMatch(id))
                    {
                        yield return new Field { Id = id, Caption = id, Type = PropertyType.DATE.ToString(), EditVisible = false, Indexing = Indexing.NOT_ANALYZED_STORED };
                    }
                    else
                    {
                        yield return new Field { Id = id, Caption = id, Type = PropertyType.STRING.ToString(), EditVisible = false, Indexing = Indexing.SORTABLE_ANALYZED_STORED };
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same id rules as KC_GetFields, to a single document, and is lazy as well.
        /// The conversions map is keyed by the underscored id and must not be null once enumeration
        /// starts.
        /// </summary>
        public static IEnumerable<Configuration.Property> KC_GetProperties(XDocument xDoc, IDictionary<string, PropertyType> conversions)
        {

            foreach (var el in xDoc.Descendants("Field").Concat(xDoc.Descendants("Prompt")))
            {
                var id = el.GetAttributeValue("Displaytext") ?? el.GetAttributeValue("Name");
                if (string.IsNullOrWhiteSpace(id) || id.StartsWith("r_", StringComparison.OrdinalIgnoreCase) || KC_ids.Contains(id))
                {
                    continue;
                }
                id = id.Replace(' ', '_');
                // XElement.Value joins the text of the element and all its descendants.
                var value = el.Value;

                // An id without an entry in conversions becomes a property holding the raw string,
                // with no type given.
                if (conversions.TryGetValue(id, out PropertyType type))
                {
                    switch (type)
                    {
                        case PropertyType.DATE:
                            // A DATE value that one of KC_dateFormats parses with the invariant
                            // culture is stored as a DateTime. When none matches, the raw string
                            // is stored under the same id instead. No type argument is passed in
                            // either case.
                            yield return new Configuration.Property(id, DateTime.TryParseExact(value, KC_dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime date) ? date : value);
                            break;
                        default:
                            // Any other type keeps the raw string and passes the type to the
                            // Property constructor.
                            yield return new Configuration.Property(id, value, type);
                            break;
                    }
                }
                else
                {
                    yield return new Configuration.Property(id, value);
                }
            }
        }
    }
}
