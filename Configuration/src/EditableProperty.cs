/*
 * A property that carries an edit type, which says how it combines with other properties of the
 * same id. Unify folds each group of same-id properties pairwise in list order, letting each later
 * property's edit type decide the result. GetEditType supplies the type used in that decision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Tools.Utilities;

namespace Configuration
{
    [DataContract]
    public class EditableProperty : Property
    {
        [DataMember, XmlAttribute("editType")]
        public string EditType { get; set; }

        public EditableProperty() : base() { }

        public EditableProperty(string id, object value) : base(id, value) { }

        /// <summary>
        /// Copies only Id and Value from the given property.
        /// </summary>
        public EditableProperty(Property property) : this(property.Id, property.Value) { }

        public EditableProperty(KeyValuePair<string, object> value) : this(value.Key, value.Value) { }

        /// <summary>
        /// Merges properties that share an Id, in list order. Ignore and TryAdd keep the earlier
        /// one, Delete and Replace take the later one. Append joins both values split on ';',
        /// dropping blanks and duplicates, sorted. Appending "b;a" to "a;c" gives "a;b;c".
        /// </summary>
        public static List<EditableProperty> Unify(IList<EditableProperty> editableProperties)
        {
            // Groups keep the order in which ids first appear. Aggregate without a seed starts
            // from the group's first property, so a property alone in its group is kept as it is,
            // whatever its edit type.
            return editableProperties
                .GroupBy(p => p.Id)
                .Select(g =>
                    g.Aggregate(new Func<EditableProperty, EditableProperty, EditableProperty>((p1, p2) =>
                    {
                        switch (p2.GetEditType())
                        {
                            case Configuration.EditType.Ignore:
                            case Configuration.EditType.TryAdd:
                                return p1;
                            case Configuration.EditType.Delete:
                            case Configuration.EditType.Replace:
                                return p2;
                            case Configuration.EditType.Append:
                                switch (p1.GetEditType())
                                {
                                    case Configuration.EditType.Delete:
                                    case Configuration.EditType.Ignore:
                                        return p2;
                                    case Configuration.EditType.TryAdd:
                                    case Configuration.EditType.Replace:
                                    case Configuration.EditType.Append:
                                        // Cloned before Value is set so the input properties are
                                        // left unchanged.
                                        p1 = p1.Clone();
                                        p1.Value = string.Join(";", p1.ValueString.Split(';').Concat(p2.ValueString.Split(';')).Where(v => !string.IsNullOrWhiteSpace(v)).Distinct().OrderBy(v => v));
                                        return p1;
                                }
                                break;
                        }
                        // Null results are dropped from the output list by the Where that follows.
                        return null;
                    }))).Where(p => p != null).ToList();
        }

        public EditType GetEditType()
        {
            // A missing or unrecognised EditType counts as Replace. Parsing is case-sensitive, so
            // "append" also gives Replace.
            if (!Enum.TryParse<EditType>(this.EditType, out var type))
            {
                return Configuration.EditType.Replace;
            }
            else
            {
                return type;
            }
        }

        /// <summary>
        /// Hides the base Clone so that callers holding an EditableProperty keep EditType in the
        /// copy.
        /// </summary>
        public new EditableProperty Clone()
        {
            var ep = this.Clone<EditableProperty>();
            ep.EditType = this.EditType;
            return ep;
        }
    }
}
