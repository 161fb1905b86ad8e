/*
 * Archive settings plus a list of fields and hot folders, with queries that pick fields by their
 * flags, settings, processing or indexing parts. GetEntityFields and GetListFields build lookup
 * tables keyed by entity id and by list id. The field queries read Fields directly, so it must be
 * set before they are called. Clone copies the inherited settings first, then replaces fields and
 * hot folders with cloned lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration
{
    [DataContract]
    [XmlRoot("configuration")]
    public class ArchiveConfiguration : Configurable
    {
        [DataMember]
        public List<Field> Fields { get; set; }

        [DataMember]
        public List<HotFolder> HotFolders { get; set; }

        // EntityId    List<Field>
        public Dictionary<string, List<Field>> GetEntityFields()
        {
            Dictionary<string, List<Field>> entityFields = new Dictionary<string, List<Field>>();
            // Only fields with Processing are grouped. A field naming several entity ids is added
            // under each of them, and the order within each list follows Fields.
            foreach (var field in Fields.Where(f => f.Processing != null))
            {
                field.Processing.EntityIds.ForEach(i =>
                {
                    if (entityFields.TryGetValue(i, out var fl))
                    {
                        fl.Add(field);
                    }
                    else
                    {
                        entityFields.Add(i, new List<Field>() { field });
                    }
                });
            }
            return entityFields;
        }

        // Setting    ListId    List<KeyValuePair<Field, Type>>
        public Dictionary<string, List<KeyValuePair<Field, int>>> GetListFields()
        {
            Dictionary<string, List<KeyValuePair<Field, int>>> listFields = new Dictionary<string, List<KeyValuePair<Field, int>>>();
            foreach (var f in this.Fields)
            {
                // The setting value is a '|'-separated list of list id and type pairs. For "a|2|B"
                // the field is added under "A" with type 2 and under "B" with type 1, because a
                // trailing id without a type defaults to 1.
                var valueFile = f.GetSettingValue(Field.valueFile);
                if (string.IsNullOrWhiteSpace(valueFile))
                {
                    continue;
                }
                string[] values = valueFile.Split('|');
                for (int i = 0; i < values.Length; i += 2)
                {
                    // Ids are upper-cased so keys match regardless of case; a type that is not an
                    // integer makes int.Parse throw.
                    string id = values[i].ToUpper();
                    int type = i < values.Length - 1 ? int.Parse(values[i + 1]) : 1;
                    if (listFields.TryGetValue(id, out var fl))
                    {
                        fl.Add(new KeyValuePair<Field, int>(f, type));
                    }
                    else
                    {
                        listFields.Add(id, new List<KeyValuePair<Field, int>>() { new KeyValuePair<Field, int>(f, type) });
                    }
                }
            }
            return listFields;
        }

        public List<Field> GetSyncFields()
        {
            // Fields whose isSync setting is missing or blank count as not synced.
            return Fields
                .Where(f => f.GetSettingValueOrDefault(Field.isSync, false))
                .ToList();
        }

        public List<Field> GetEditableFields()
        {
            return Fields
                .Where(f => f.EditVisible)
                .ToList();
        }

        public List<Field> GetSearchableFields()
        {
            return Fields
                .Where(f => f.SearchVisible)
                .ToList();
        }

        public List<Field> GetFields(ICollection<string> filter)
        {
            if (filter == null)
            {
                // A null filter returns the Fields list itself, not a copy, so changes to the
                // result change the configuration.
                return Fields;
            }
            return Fields
                .Where(f => filter.Contains(f.Id))
                .ToList();
        }

        public List<Field> GetResultFields()
        {
            return Fields
                .Where(f => f.ResultVisible)
                .ToList();
        }

        public List<Field> GetIndexingFields()
        {
            return Fields.Where(f => f.Indexing != null).ToList();
        }

        public List<Field> GetOnExportFields()
        {
            // Only the presence of the onExport setting matters here; its value, even an empty
            // one, is not checked.
            return Fields
                .Where(f => f.GetSetting(Field.onExport) != null)
                .ToList();
        }

        public List<Field> GetOnSaveFields()
        {
            return Fields
                .Where(f => f.GetSetting(Field.onSave) != null)
                .ToList();
        }

        public ArchiveConfiguration Clone()
        {
            // Clone<T> copies Settings only, so the members of this class are copied afterward.
            var ac = this.Clone<ArchiveConfiguration>();
            ac.Fields = Fields != null ? Fields.Select(l => l.Clone()).ToList() : null;
            ac.HotFolders = HotFolders != null ? HotFolders.Select(l => l.Clone()).ToList() : null;
            return ac;
        }

        public static readonly string editStart = "editStart";
        public static readonly string editFinished = "editFinished";
        public static readonly string registrationConfiguration = "registrationConfiguration";
        public static readonly string syncList = "syncList";
        public static readonly string syncListResultsPath = "syncListResultsPath";
        public static readonly string auditOptions = "auditOptions";
        public static uint diffSeconds = 999;
    }
}
