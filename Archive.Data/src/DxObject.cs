/*
 * Keeps an object's state in one XDocument. The root holds plain value elements, a properties
 * element and an editableProperties element. Each child is named by its XML-encoded id and carries
 * its value as text, with optional type and editType attributes. Reads parse the stored text back
 * through PropertyUtil and the type attribute. Writes compare the new string and type with what is
 * stored and touch the tree only when something differs, with null meaning removal; most public
 * setters also call RaiseChanged. Get<T> applies XPath edit instructions from the document to a
 * serialized object.
 */
using Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using Tools.Utilities.Util;
using System.Collections;
using Archive.Data.PropertyStore;

namespace Archive.Data
{
    public class DxObject : Store, IPropertyStore, IStore, IEditablePropertyStore
    {
        /// <summary>
        /// The only state of this class; every member reads and writes this tree directly, so lists
        /// returned by the getters are snapshots and editing them changes nothing here.
        /// </summary>
        private XDocument xDoc;

        /// <summary>
        /// Returns the first properties child of the root, creating an empty one on first use so
        /// callers never see null; even a read therefore adds the element to the document.
        /// </summary>
        private static XElement GetXProperties(XDocument xDoc)
        {
            var xProperties = xDoc.Root.Element("properties");

            if (xProperties != null) { return xProperties; }

            xDoc.Root.Add(xProperties = new XElement("properties"));

            return xProperties;
        }

        /// <summary>
        /// Same lookup-or-create rule as GetXProperties, applied to the editableProperties section.
        /// </summary>
        private static XElement GetXEditableProperties(XDocument xDoc)
        {
            var xEditableProperties = xDoc.Root.Element("editableProperties");

            if (xEditableProperties != null) { return xEditableProperties; }

            xDoc.Root.Add(xEditableProperties = new XElement("editableProperties"));

            return xEditableProperties;
        }

        /// <summary>
        /// Without a type attribute the raw text comes back as a string; otherwise the attribute is
        /// parsed case-insensitively as a PropertyType name and the text is converted by
        /// PropertyUtil, so an unrecognised name makes Enum.Parse throw. A null element yields
        /// null.
        /// </summary>
        private static object GetPropertyValue(XElement xProperty)
        {
            if (xProperty != null)
            {
                var type = xProperty.GetAttributeValue("type");

                return type is null ? xProperty.Value : PropertyUtil.GetValue(xProperty.Value, (PropertyType)Enum.Parse(typeof(PropertyType), type, true));
            }

            return null;
        }

        /// <summary>
        /// Decodes the element name back to the original id, reversing the EncodeLocalName applied
        /// when the element was written.
        /// </summary>
        private static Property GetProperty(XElement xProperty)
        {
            return new Property(XmlConvert.DecodeName(xProperty.Name.LocalName), GetPropertyValue(xProperty));
        }

        private static EditableProperty GetEditableProperty(XElement xEditableProperty)
        {
            return new EditableProperty(XmlConvert.DecodeName(xEditableProperty.Name.LocalName), GetPropertyValue(xEditableProperty))
            {
                EditType = xEditableProperty.GetAttributeValue("editType")
            };
        }

        /// <summary>
        /// Writes one property without raising a change notification and leaves that to the caller.
        /// Null removes an existing element. An existing element is rewritten only when its text or
        /// its type attribute differs, so storing the same value again returns false, while the
        /// same text under a different PropertyType still counts as a change.
        /// </summary>
        private static bool SetProperty(XDocument xDoc, string propertyId, object propertyValue)
        {
            var changed = false;

            var xProperty = GetXProperties(xDoc).Element(propertyId = XmlConvert.EncodeLocalName(propertyId));

            if (xProperty != null)
            {
                if (propertyValue != null)
                {
                    var xPropertyType = PropertyType.Unknown;

                    var xPropertyValue = PropertyUtil.GetStringValue(propertyValue, out xPropertyType);

                    if (xProperty.Value != xPropertyValue || xProperty.GetAttributeValue("type") != xPropertyType.ToString())
                    {
                        xProperty.Value = xPropertyValue;

                        xProperty.SetAttributeValue("type", xPropertyType);

                        changed = true;
                    }
                }
                else
                {
                    xProperty.Remove();

                    changed = true;
                }
            }
            else if (propertyValue != null)
            {
                var propertyType = PropertyType.Unknown;

                GetXProperties(xDoc).Add(xProperty = new XElement(propertyId, PropertyUtil.GetStringValue(propertyValue, out propertyType)));

                xProperty.SetAttributeValue("type", propertyType);

                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Editable counterpart of SetProperty that also compares and writes the editType
        /// attribute, so changing only the edit type counts as a change.
        /// </summary>
        private static bool SetEditableProperty(XDocument xDoc, string propertyId, object propertyValue, EditType editType)
        {
            var changed = false;

            var xEditableProperty = GetXEditableProperties(xDoc).Element(propertyId = XmlConvert.EncodeLocalName(propertyId));

            if (xEditableProperty != null)
            {
                if (propertyValue != null)
                {
                    var xEditablePropertyType = PropertyType.Unknown;

                    var xEditablePropertyValue = PropertyUtil.GetStringValue(propertyValue, out xEditablePropertyType);

                    if (xEditableProperty.Value != xEditablePropertyValue
                        || xEditableProperty.GetAttributeValue("type") != xEditablePropertyType.ToString()
                        || xEditableProperty.GetAttributeValue("editType") != editType.ToString())
                    {
                        xEditableProperty.Value = xEditablePropertyValue;

                        xEditableProperty.SetAttributeValue("type", xEditablePropertyType);

                        xEditableProperty.SetAttributeValue("editType", editType.ToString());

                        changed = true;
                    }
                }
                else
                {
                    xEditableProperty.Remove();

                    changed = true;
                }
            }
            else if (propertyValue != null)
            {
                var editablePropertyType = PropertyType.Unknown;

                GetXEditableProperties(xDoc).Add(xEditableProperty = new XElement(propertyId, PropertyUtil.GetStringValue(propertyValue, out editablePropertyType)));

                xEditableProperty.SetAttributeValue("type", editablePropertyType);

                xEditableProperty.SetAttributeValue("editType", editType.ToString());

                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Appends the given values as direct root children, skipping null entries and storing each
        /// with ToString. It then adds a properties section and an editableProperties section when
        /// those lists are given. A blank Type or EditType omits that attribute, so such values
        /// later read back as plain strings.
        /// </summary>
        public DxObject(XDocument xDoc, IDictionary<string, object> values = null,
            IList<Property> properties = null, IList<EditableProperty> editableProperties = null)
            : base(null)
        {
            this.xDoc = xDoc;

            if (values != null)
            {
                xDoc.Root.Add(from k in values
                              where k.Value != null
                              select new XElement(XmlConvert.EncodeLocalName(k.Key), k.Value.ToString()));
            }

            if (properties != null)
            {
                xDoc.Root.Add(
                    new XElement("properties",
                        from p in properties
                        select new XElement(XmlConvert.EncodeLocalName(p.Id),
                            string.IsNullOrWhiteSpace(p.Type) ? null : new XAttribute("type", p.Type),
                            p.ValueString
                        )
                    )
                );
            }

            if (editableProperties != null)
            {
                xDoc.Root.Add(
                    new XElement("editableProperties",
                        from p in editableProperties
                        select new XElement(XmlConvert.EncodeLocalName(p.Id),
                            string.IsNullOrWhiteSpace(p.EditType) ? null : new XAttribute("editType", p.EditType),
                            string.IsNullOrWhiteSpace(p.Type) ? null : new XAttribute("type", p.Type),
                            p.ValueString
                        )
                    )
                );
            }
        }

        /// <summary>
        /// Starts from an empty root element named FennoZo, the name that Create looks for.
        /// </summary>
        public DxObject(IDictionary<string, object> values = null, IList<Property> properties = null, IList<EditableProperty> editableProperties = null)
            : this(XDocument.Parse("<FennoZo />"), values, properties, editableProperties)
        {
        }

        public DxObject(string path)
            : this(path.TryLoadXDoc())
        {
        }

        /// <summary>
        /// Text without the root name "&lt;FennoZo" yields an empty object instead of failing to
        /// parse.
        /// </summary>
        public static new DxObject Create(string text)
        {
            // Text that contains the marker is still parsed in full, so malformed XML makes
            // XDocument.Parse throw.
            if (!string.IsNullOrWhiteSpace(text) && text.Contains("<FennoZo"))
            {
                return new DxObject(XDocument.Parse(text));
            }

            return new DxObject();
        }

        /// <summary>
        /// The getter decodes every child of the properties section into a fresh list. The setter
        /// replaces the whole section and always raises a change notification, even when the new
        /// list matches the old one.
        /// </summary>
        public List<Property> Properties
        {
            get
            {
                return (from e in GetXProperties(xDoc).Elements() select GetProperty(e)).ToList();
            }
            set
            {
                GetXProperties(xDoc).RemoveNodes();
                GetXProperties(xDoc).Add((from p in value select new XElement(XmlConvert.EncodeLocalName(p.Id), new XAttribute("type", p.Type), p.GetValueString())).ToArray());

                RaiseChanged();
            }
        }

        /// <summary>
        /// Looks up the property by its encoded id and returns null when it is absent; with
        /// duplicate element names only the first is seen.
        /// </summary>
        public Property GetProperty(string propertyId)
        {
            var xProperty = GetXProperties(xDoc).Element(XmlConvert.EncodeLocalName(propertyId));

            return (xProperty == null) ? null : GetProperty(xProperty);
        }

        /// <summary>
        /// Applies each editable property whose edit type is not Unknown, merging it with the
        /// stored property through PropertyStore.SetProperty and writing the result. Entries with
        /// an Unknown edit type are ignored. RaiseChanged runs once at the end, if any write
        /// happened.
        /// </summary>
        public bool SetProperties(params EditableProperty[] editableProperties)
        {
            var changed = false;

            foreach (var p in editableProperties)
            {
                if (p.GetEditType() != EditType.Unknown)
                {
                    Property property = GetProperty(p.Id);

                    if (property != null)
                    {
                        // A null merge result writes null, which removes the stored element.
                        property = PropertyStore.PropertyStore.SetProperty(property, p);

                        if (SetProperty(xDoc, p.Id, property?.Value)) { changed = true; }
                    }
                    else
                    {
                        // Nothing is stored when the merge for an absent property returns null.
                        property = PropertyStore.PropertyStore.SetProperty(null, p);

                        if (property != null) { SetProperty(xDoc, p.Id, property.Value); changed = true; }
                    }
                }
            }

            if (changed) { RaiseChanged(); return true; }

            return false;
        }

        public object GetPropertyValue(string propertyId)
        {
            return GetProperty(propertyId)?.Value;
        }

        /// <summary>
        /// Follows the same compare-then-write rule as the private SetProperty, then raises one
        /// change notification if the document changed. Example: setting a value to null removes
        /// its element and returns true; setting null again finds nothing and returns false.
        /// </summary>
        public bool SetPropertyValue(string propertyId, object propertyValue)
        {
            var changed = false;

            var xProperty = GetXProperties(xDoc).Element(propertyId = XmlConvert.EncodeLocalName(propertyId));

            if (xProperty != null)
            {
                if (propertyValue != null)
                {
                    var propertyType = PropertyType.Unknown;

                    var xPropertyValue = PropertyUtil.GetStringValue(propertyValue, out propertyType);

                    if (xProperty.Value != xPropertyValue || xProperty.GetAttributeValue("type") != propertyType.ToString())
                    {
                        xProperty.Value = xPropertyValue;

                        xProperty.SetAttributeValue("type", propertyType);

                        changed = true;
                    }
                }
                else
                {
                    xProperty.Remove();

                    changed = true;
                }
            }
            else if (propertyValue != null)
            {
                var propertyType = PropertyType.Unknown;

                GetXProperties(xDoc).Add(xProperty = new XElement(propertyId, PropertyUtil.GetStringValue(propertyValue, out propertyType)));

                xProperty.SetAttributeValue("type", propertyType);

                changed = true;
            }

            if (changed) { RaiseChanged(); return true; }

            return false;
        }

        /// <summary>
        /// Keeps the first property for each id, so duplicate elements do not make ToDictionary
        /// throw.
        /// </summary>
        public Dictionary<string, Property> GetPropertyDictionary()
        {
            return Properties.GroupBy(p => p.Id, (_, g) => g.First()).ToDictionary(p => p.Id);
        }

        /// <summary>
        /// Same snapshot and replace-all behaviour as Properties, with the editType attribute also
        /// written for each entry.
        /// </summary>
        public List<EditableProperty> EditableProperties
        {
            get
            {
                return (from e in GetXEditableProperties(xDoc).Elements() select GetEditableProperty(e)).ToList();
            }
            set
            {
                GetXEditableProperties(xDoc).RemoveNodes();
                GetXEditableProperties(xDoc).Add((from p in value select new XElement(XmlConvert.EncodeLocalName(p.Id), new XAttribute("type", p.Type), new XAttribute("editType", p.EditType), p.GetValueString())).ToArray());

                RaiseChanged();
            }
        }

        /// <summary>
        /// The element search is lazy and runs only on enumeration; it yields every element with
        /// that name, which may be several.
        /// </summary>
        public IEnumerable<EditableProperty> GetEditableProperties(string propertyId)
        {
            return from p in GetXEditableProperties(xDoc).Elements(XmlConvert.EncodeLocalName(propertyId)) select GetEditableProperty(p);
        }

        /// <summary>
        /// Returns whether any entry changed the document; no RaiseChanged call is made here.
        /// </summary>
        public bool SetEditableProperties(params EditableProperty[] editableProperties)
        {
            var changed = false;

            foreach (var p in editableProperties)
            {
                if (SetEditableProperty(xDoc, p.Id, p.Value, p.GetEditType())) { changed = true; }
            }

            return changed;
        }

        /// <summary>
        /// Searches every descendant, not only the root's children, and returns the first match in
        /// document order, so an element with the same encoded name inside the properties section
        /// can be found. An absent element gives defaultValue; an empty element gives an empty
        /// string.
        /// </summary>
        public string GetStringValue(string id, string defaultValue = null)
        {
            return xDoc.Descendants(XmlConvert.EncodeLocalName(id)).FirstOrDefault()?.Value ?? defaultValue;
        }

        public bool GetBoolValue(string id, bool defaultValue = false)
        {
            var value = this.GetStringValue(id);

            // Missing or blank text gives defaultValue. Other text goes through bool.Parse, which
            // accepts only true or false, ignoring case, and throws otherwise.
            return string.IsNullOrWhiteSpace(value) ? defaultValue : bool.Parse(value);
        }

        /// <summary>
        /// Updates the first descendant with the encoded name, wherever it sits, comparing by
        /// ToString so an equal string is not a change; null removes the element. A value not yet
        /// present is added as a direct root child.
        /// </summary>
        public bool SetValue(string id, object value)
        {
            var changed = false;

            var xValue = xDoc.Descendants(id = XmlConvert.EncodeLocalName(id)).FirstOrDefault();

            if (xValue != null)
            {
                if (value != null)
                {
                    if (xValue.Value != value.ToString())
                    {
                        xValue.Value = value.ToString();

                        changed = true;
                    }
                }
                else
                {
                    xValue.Remove();

                    changed = true;
                }
            }
            else if (value != null)
            {
                xDoc.Root.Add(new XElement(id, value.ToString()));

                changed = true;
            }

            if (changed) { RaiseChanged(); return true; }

            return false;
        }

        /// <summary>
        /// Looks for a root child named after the type, for example &lt;Settings&gt; for a T named
        /// Settings, holding SetXPath and SetValue instructions. obj is serialized into a separate
        /// document and each instruction edits that copy. If at least one SetValue hit a node, a
        /// newly deserialized T is returned; otherwise obj itself comes back unchanged.
        /// </summary>
        public T Get<T>(T obj)
        {
            var xRoot = this.xDoc.Root.Element(typeof(T).Name);

            if (xRoot != null)
            {
                // This local document shadows the field, so the XPath edits never touch the stored
                // tree.
                var xDoc = new XDocument();

                using (var writer = xDoc.CreateWriter())
                {
                    var serializer = new XmlSerializer(typeof(T));

                    serializer.Serialize(writer, obj);
                }

                string baseXPath = null;

                // The Select is lazy and runs only through Count, in element order. That order
                // matters because SetXPath mutates the captured baseXPath for following SetValue
                // entries.
                var applied = xRoot.Elements().Select(e =>
                {
                    switch (e.Name.LocalName)
                    {
                        // Element text takes priority over the xpath attribute. The base stays in
                        // force for every later SetValue until the next SetXPath.
                        case "SetXPath":

                            if (!string.IsNullOrWhiteSpace(e.Value))
                            {
                                baseXPath = e.Value;
                            }
                            else
                            {
                                baseXPath = e.GetAttributeValue("xpath");
                            }

                            break;

                        case "SetValue":

                            // Relative paths are joined to the base with a slash; for example,
                            // base /Settings and xpath Port give /Settings/Port.
                            var xPath = (string.IsNullOrWhiteSpace(baseXPath) ? e.GetAttributeValue("xpath") : (baseXPath + "/" + e.GetAttributeValue("xpath")));

                            // Count is used rather than Any, so every matched element or attribute
                            // gets set, not just the first; nodes of other kinds are skipped.
                            return ((IEnumerable<object>)xDoc.XPathEvaluate(xPath)).Select(o =>
                            {
                                if (o is XElement)
                                {
                                    ((XElement)o).SetValue(e.Value); return true;
                                }
                                else if (o is XAttribute)
                                {
                                    ((XAttribute)o).SetValue(e.Value); return true;
                                }

                                return false;
                            }).Where(b => b).Count() > 0;
                    }

                    return false;
                }).Where(b => b).Count();

                if (applied > 0)
                {
                    using (var reader = xDoc.CreateReader())
                    {
                        var serializer = new XmlSerializer(typeof(T));

                        return (T)serializer.Deserialize(reader);
                    }
                }
            }

            return obj;
        }

        public void Save(string path)
        {
            FileUtil.TrySave(xDoc, path);
        }

        /// <summary>
        /// The XDocument copy constructor deep-copies the tree, so edits to the clone leave this
        /// object untouched.
        /// </summary>
        public DxObject Clone()
        {
            return new DxObject(new XDocument(this.xDoc));
        }

        /// <summary>
        /// Lets callers choose the formatting, for example SaveOptions.DisableFormatting for
        /// single-line output.
        /// </summary>
        public string ToString(SaveOptions options)
        {
            return this.xDoc.ToString(options);
        }

        public override string ToString()
        {
            return this.xDoc.ToString();
        }
    }
}
