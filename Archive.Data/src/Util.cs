/*
 * Extension helpers on IArchivableObject cast it to IArchivableStore and forward to its property,
 * text or annotation store. Read helpers ask for a store with true and return an empty or null
 * result when none comes back. Write helpers ask with false and use the result without a null
 * check. Around that, the class assembles combined text from content, properties, annotations and
 * serialized properties, and copies content into zip archives under unique entry names. It also
 * evaluates conditional field expressions into property values and builds property lists holding
 * the current user, the UTC time, and system and application info.
 */
namespace Archive.Data
{
    using Configuration;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.Text;
    using Tools.Utilities;
    using Tools.Utilities.BinaryStore;
    using Tools.Utilities.Util;
    using Ionic.Zip;

    public static class Util
    {
        public static readonly string annotationsUri = "/_fennozo/object.ax_";
        public static readonly string propertiesUri = "/_fennozo/object.px_";
        public static readonly string textUri = "/_fennozo/object.tx_";
        public static readonly string originalUri = "/_fennozo/original.bin";
        public static readonly string fileUri = "convertable/";
        public static readonly string originalFileUri = "original/";
        public static readonly string zipFileUriExtension = ".zi_";
        public static readonly string propertiesUriExtension = ".dx_";
        public static readonly string comma = ",";
        public static readonly string slash = "/";
        public static readonly string nullSlash = "";

        /// <summary>
        /// Written after each page of text as CRLF, form feed, CRLF; page text has its own form
        /// feeds turned into spaces, so a form feed in combined text marks a page end.
        /// </summary>
        public static readonly string pageSeparator = "\r\n\f\r\n";
        
        /// <summary>
        /// Returns a new empty list when there is no property store; the cast throws
        /// InvalidCastException for an object that does not implement IArchivableStore.
        /// </summary>
        public static List<Property> GetProperties(this IArchivableObject archivableObject)
        {
            var store = ((IArchivableStore)archivableObject).GetPropertyStore(true);
            if (store == null) return new List<Property>();
            return store.Properties;
        }

        /// <summary>
        /// Replaces the store's whole property list; unlike the read helpers, a missing store is
        /// not handled here.
        /// </summary>
        public static void SetProperties(this IArchivableObject archivableObject, List<Property> properties)
        {
            var store = ((IArchivableStore)archivableObject).GetPropertyStore(false);
            store.Properties = properties;
        }

        public static Property GetProperty(this IArchivableObject archivableObject, string id)
        {
            var store = ((IArchivableStore)archivableObject).GetPropertyStore(true);
            if (store == null) return null;
            return store.GetProperty(id);
        }

        public static bool SetProperties(this IArchivableObject archivableObject, params EditableProperty[] editableProperties)
        {
            var store = ((IArchivableStore)archivableObject).GetPropertyStore(false);
            return store.SetProperties(editableProperties);
        }

        /// <summary>
        /// Wraps each key/value pair in an EditableProperty and reuses the params overload, so the
        /// result is whatever the store reports.
        /// </summary>
        public static bool SetProperties(this IArchivableObject archivableObject, IEnumerable<KeyValuePair<string, object>> propertyValues)
        {
            return archivableObject.SetProperties(propertyValues.Select(k => new EditableProperty(k)).ToArray());
        }

        /// <summary>
        /// Writes only entries whose key starts with _atd_. A distTo value without '|' is first
        /// widened to new|kept, where kept is the part after the first '|' of the stored distTo, or
        /// the new value again when nothing is stored: new A with stored X|Y becomes A|Y, and with
        /// no stored value it becomes A|A. The rewrite goes into the caller's dictionary and stays
        /// there after the call.
        /// </summary>
        public static bool SetDistProperties(this IArchivableObject archivableObject, IDictionary<string, object> propertyValues)
        {
            if (propertyValues.TryGetValue(Properties.distTo, out var toValue))
            {
                var toString = (string)toValue;
                if (!toString.Contains('|'))
                {
                    toValue = GetPropertyValue(archivableObject, Properties.distTo);
                    propertyValues[Properties.distTo] = toString + "|" + (toValue == null ? toString : ((string)toValue).Split(new char[] { '|' }, 2)[1]);
                }
            }

            return archivableObject.SetProperties(propertyValues.Where(k => k.Key.StartsWith("_atd_")));
        }

        public static object GetPropertyValue(this IArchivableObject archivableObject, string id)
        {
            var store = ((IArchivableStore)archivableObject).GetPropertyStore(true);
            if (store == null) return null;
            return store.GetPropertyValue(id);
        }

        public static bool SetPropertyValue(this IArchivableObject archivableObject, string id, object value)
        {
            var store = ((IArchivableStore)archivableObject).GetPropertyStore(false);
            return store.SetPropertyValue(id, value);
        }

        /// <summary>
        /// The dictionary keeps the first value for each Id, while the out list still holds every
        /// property, duplicates included.
        /// </summary>
        public static Dictionary<string, object> GetPropertyValues(this IArchivableObject archivableObject, out List<Property> properties)
        {
            properties = archivableObject.GetProperties();
            return properties.GroupBy(p => p.Id, (_, g) => g.First()).ToDictionary(p => p.Id, p => p.Value);
        }

        public static Dictionary<string, object> GetPropertyValues(this IArchivableObject archivableObject)
        {
            return archivableObject.GetPropertyValues(out _);
        }

        /// <summary>
        /// Merges into an existing dictionary: a property's value is taken when its Id is missing
        /// or its value string is longer than the one already there. Existing "ab" is replaced by
        /// "abc", but an equal length keeps the existing entry, so among duplicate Ids the longest
        /// and then the earliest wins.
        /// </summary>
        public static void GetPropertyValues(this IArchivableObject archivableObject, IDictionary<string, object> propertyValues)
        {
            archivableObject.GetProperties().ForEach(p =>
            {
                if (!propertyValues.ContainsKey(p.Id) || p.GetValueString().Length > PropertyUtil.GetStringValue(propertyValues[p.Id]).Length)
                {
                    propertyValues[p.Id] = p.Value;
                }
            });
        }

        /// <summary>
        /// Builds one string from the sections chosen in type, in the fixed order content,
        /// properties, annotations and serialized property section, each later section starting
        /// after a blank line. pages stays -1 unless Content is requested; then it comes from the
        /// text store, or from counting pages when there is none.
        /// </summary>
        public static string GetText(this IArchivableObject archivableObject, int start, int count, TextType type, out int pages)
        {
            pages = -1;
            var sb = new StringBuilder();

            if (type.HasFlag(TextType.Content))
            {
                var store = ((IArchivableStore)archivableObject).GetTextStore(true);
                if (store != null)
                {
                    // When start lies past the last page the store returns null, and AppendLine
                    // then adds just a line break.
                    sb.AppendLine(store.GetText(start, count, out pages));
                }
                else
                {
                    pages = 0;
                    // Without a text store each page is formatted much as TextStore writes it:
                    // form feeds become spaces and the separator is appended, though a separator
                    // already at the end is not removed first.
                    foreach (var p in archivableObject.GetPages(start, count))
                    {
                        sb.AppendLine(p.GetText().Replace('\f', ' ') + pageSeparator);
                        ++pages;
                    }
                }
            }

            if (type.HasFlag(TextType.Properties))
            {
                // Property values are listed one per line, with null as an empty line; properties
                // whose Id starts with _at and ends with history in any case are left out.
                sb.AppendLine("\r\n" + string.Join("\r\n", archivableObject.GetProperties().Where(p => !p.Id.StartsWith("_at") || !p.Id.EndsWith("history", StringComparison.OrdinalIgnoreCase)).Select(p => p.ValueString??"")));
            }

            if (type.HasFlag(TextType.Annotations))
            {
                sb.AppendLine("\r\n" + string.Join("\r\n", archivableObject.GetAnnotations(start, count).Select(a => a.Header + "\r\n" + a.Body)));
            }

            if (type.HasFlag(TextType.PropertySection))
            {
                // The serialized section includes every property, also those filtered out of the
                // plain list above.
                sb.AppendLine("\r\n" + SerializerUtil.SerializeXObject(new PropertyStore.PropertySection { Properties = archivableObject.GetProperties() }));
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Without a text store each page's GetText result is returned unchanged, with no form-feed
        /// replacement or separator, unlike the flagged overload.
        /// </summary>
        public static List<string> GetText(this IArchivableObject archivableObject, int start = -1, int count = -1)
        {
            var store = ((IArchivableStore)archivableObject).GetTextStore(true);
            if (store != null) return store.GetText(start, count);

            return archivableObject.GetPages(start, count).Select(p => p.GetText()).ToList();
        }

        /// <summary>
        /// There is no page fallback here: with no text store the result is null and pages is 0.
        /// </summary>
        public static string GetText(this IArchivableObject archivableObject, int start, int count, out int pages)
        {
            pages = 0;
            var store = ((IArchivableStore)archivableObject).GetTextStore(true);
            return store?.GetText(start, count, out pages);
        }


        /// <summary>
        /// The text store is requested with false and used directly, so writing requires one to
        /// exist.
        /// </summary>
        public static void SetText(this IArchivableObject archivableObject, IList<string> text, int start = -1, int count = -1)
        {
            var store = ((IArchivableStore)archivableObject).GetTextStore(false);
            store.SetText(text, start, count);
        }
        public static Annotation GetAnnotation(this IArchivableObject archivableObject, string annotationId)
        {
            var store = ((IArchivableStore)archivableObject).GetAnnotationStore(true);
            if (store == null) return null;
            return store.GetAnnotation(annotationId);
        }
        public static IEnumerable<Annotation> GetAnnotations(this IArchivableObject archivableObject, int start, int count)
        {
            var store = ((IArchivableStore)archivableObject).GetAnnotationStore(true);
            if (store == null) return Enumerable.Empty<Annotation>();
            return store.GetAnnotations(start, count);
        }

        public static bool SetAnnotation(this IArchivableObject archivableObject, Annotation annotation, params string[] annotationIds)
        {
            var store = ((IArchivableStore)archivableObject).GetAnnotationStore(false);
            return store.SetAnnotation(annotation, annotationIds);
        }

        public static bool SetAnnotations(this IArchivableObject archivableObject, params Annotation[] annotations)
        {
            var store = ((IArchivableStore)archivableObject).GetAnnotationStore(false);
            return store.SetAnnotations(annotations);
        }

        /// <summary>
        /// Reads the whole content stream into a byte array, or returns null when neither the
        /// requested type nor Source yields a stream.
        /// </summary>
        public static byte[] GetContent(this IArchivableObject archivableObject, ref ContentType type)
        {
            // If the requested content type is unavailable, Source is tried, and type is updated
            // through ref so the caller knows what it received.
            using (var str = archivableObject.GetContent(-1, -1, type) ?? archivableObject.GetContent(-1, -1, type = ContentType.Source))
            {
                if (str != null)
                {
                    using (var res = new MemoryStream())
                    {
                        str.CopyTo(res);
                        return res.ToArray();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adjusts a file name's extension to the content type: PDF types get .pdf, TxStore gets
        /// .tx_, Zip gets .zip, and types not listed keep the path unchanged. For Original the last
        /// extension is dropped only when PathUtil.ContainsType matches the shortened path against
        /// the PDF conversion types (for a PDF path) or else the XPS ones; a.docx.pdf is thus
        /// checked as a.docx.
        /// </summary>
        public static string SetExtension(string path, ContentType type)
        {
            switch (type)
            {
                case ContentType.Original:
                    var withoutExtension = Path.ChangeExtension(path, null);
                    if (PathUtil.ContainsType(withoutExtension, PathUtil.IsPdf(path) ? Configuration.Filter.pdfConversionTypes : Configuration.Filter.xpsConversionTypes, null)) path = withoutExtension;
                    break;
                case ContentType.TextPdf:
                case ContentType.Pdf:
                    path = Path.ChangeExtension(path, ".pdf");
                    break;
                case ContentType.TxStore:
                    path = Path.ChangeExtension(path, ".tx_");
                    break;
                case ContentType.Zip:
                    path = Path.ChangeExtension(path, ".zip");
                    break;
            }
            return path;
        }

        /// <summary>
        /// Adds bytes as a zip entry named after the uri's file part with the type's extension, and
        /// returns the entry path actually used; on a clash a counter suffix is tried from 1 upward
        /// until no entry has that path.
        /// </summary>
        public static string AddToZip(byte[] bytes, ZipFile zipFile, ContentType type, string uri)
        {
            var file = SetExtension(PathUtil.GetFile(uri, "\t"), type);
            var path = PathUtil.GetParentPath(uri, new string[] { file });
            if (zipFile.ContainsEntry(path))
            {
                string fileBase, fileExt;
                // Splitting at the first dot keeps compound extensions whole, so a.tar.gz becomes
                // a_1.tar.gz, then a_2.tar.gz.
                var index = file.IndexOf('.');
                if (index > -1)
                {
                    fileBase = file.Substring(0, index);
                    fileExt = file.Substring(index);
                }
                else
                {
                    fileBase = file;
                    fileExt = "";
                }

                var i = 1;
                do
                {
                    file = fileBase + "_" + (i++).ToString() + fileExt;
                    path = PathUtil.GetParentPath(uri, new string[] { file });
                } while (zipFile.ContainsEntry(path));
            }
            zipFile.AddEntry(path, bytes);
            return path;
        }
        /// <summary>
        /// Buffers the rest of the stream in memory; the stream itself is not disposed here.
        /// </summary>
        public static string AddToZip(Stream str, ZipFile zipFile, ContentType type, string uri)
        {
            byte[] bytes;
            using (var mem = new MemoryStream())
            {
                str.CopyTo(mem);
                bytes = mem.ToArray();
            }
            return AddToZip(bytes, zipFile, type, uri);
        }

        /// <summary>
        /// Returns null when neither the requested type nor Source has content.
        /// </summary>
        public static string AddToZip(this IArchivableObject archivableObject, ZipFile zipFile, ContentType type, string uri)
        {
            // As with GetContent, a fallback to Source changes the extension chosen by
            // SetExtension.
            using (var str = archivableObject.GetContent(-1, -1, type) ?? archivableObject.GetContent(-1, -1, type = ContentType.Source))
            {
                if (str != null)
                {
                    return AddToZip(str, zipFile, type, uri);
                }
            }
            return null;
        }

        public static string AddToZip(FileInfo file, ZipFile zipFile, ContentType type, string uri)
        {
            // A missing file yields null and adds nothing to the zip.
            if (!file.Exists) return null;
            var bytes = FileUtil.TryReadAllBytes(file);
            return AddToZip(bytes, zipFile, type, uri);
        }
        public static string AddToZip(string path, ZipFile zipFile, ContentType type, string uri)
        {
            return AddToZip(new FileInfo(path), zipFile, type, uri);
        }
        
        /// <summary>
        /// One parsed condition from a ?-expression: Type selects the check (account, or empty for
        /// a plain value comparison, either one optionally prefixed with ?), Value is what is
        /// compared, and Inverted flips the outcome.
        /// </summary>
        private class Filter
        {
            public string Type { get; set; }
            public string Value { get; set; }
            public bool Inverted { get; set; }
        }
        
        /// <summary>
        /// Decides whether a conditional expression applies to value. A ? prefix on the type adds
        /// the precondition that value is blank, and then the rest of the type is checked. The
        /// account type matches the current account name. Any other type compares value's string
        /// form to Value exactly and case-sensitively, and a null value matches only when the
        /// filter is inverted.
        /// </summary>
        private static bool FilterValue(object value, Filter filter, Func<string, object> getContextValue = null, IList<string> onSaveExcludedAccounts = null)
        {
            var filterType = filter.Type ?? "";
            if (filterType.StartsWith("?"))
            {
                filterType = filterType.Substring(1);
                if (!string.IsNullOrWhiteSpace(PropertyUtil.GetStringValue(value)))
                {
                    return false;
                }
            }
            if (filterType == "account")
            {
                // The account comes from getContextValue when given, else from the current Windows
                // identity; the part before the last backslash is dropped and the rest is
                // upper-cased.
                var account = getContextValue != null ? (string)getContextValue(SysInfoUtil.WindowsIdentity_Name) : System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                account = account.Split('\\').Last().ToUpper();
                // An excluded account fails the filter even when it is inverted.
                if (onSaveExcludedAccounts != null && onSaveExcludedAccounts.Contains(account, StringComparer.OrdinalIgnoreCase))
                {
                    return false;
                }
                // Value is a semicolon-separated list, compared case-insensitively by upper-casing
                // both sides: for DOMAIN\USER2 and Value user1;user2, ;USER1;USER2; contains
                // ;USER2;, so the filter passes, or fails if inverted.
                return filter.Inverted
                    ^ (";" + filter.Value.ToUpper() + ";").Contains(";" + account + ";");
            }
            if (value == null)
            {
                return filter.Inverted;
            }
            return filter.Inverted ^ filter.Value.Equals(PropertyUtil.GetStringValue(value));
        }
        /// <summary>
        /// Turns a result string into a value. A leading colon names a computed value: current-date
        /// gives the UTC DateTime and current-year the UTC year as an int. short-id reads the id
        /// from getContextValue, and orig-file reads the file part of the original URI from it. Any
        /// other name is looked up there as is; without getContextValue all of these except date
        /// and year give null.
        /// </summary>
        private static object GetValue(string value, PropertyType type, Func<string, object> getContextValue = null)
        {
            if (value.StartsWith(":"))
            {
                switch (value.Substring(1))
                {
                    case "current-date":
                        return DateTime.UtcNow;
                    case "current-year":
                        return DateTime.UtcNow.Year;
                    case "short-id":
                        return (string)getContextValue?.Invoke(Properties.id);
                    case "orig-file":
                        var origUri = (string)getContextValue?.Invoke(Properties.origUri);
                        return origUri == null ? null : PathUtil.GetFile(origUri, "\t");
                    default:
                        return getContextValue?.Invoke(value.Substring(1));
                }
            }
            // A leading \: escapes the colon, so \:abc is converted as the literal :abc.
            if (value.StartsWith("\\:"))
            {
                value = value.Substring(1);
            }
            // Plain values are converted to the field's PropertyType by PropertyUtil.GetValue.
            return PropertyUtil.GetValue(value, type);
        }
        /// <summary>
        /// Evaluates a field expression against the current value. ?filter=result yields result
        /// only when the filter passes, and ?result yields it only when value is blank; other
        /// expressions are converted unconditionally, with \? escaping a literal leading ?. A null
        /// return means no value applies. For example, ?!done=:current-date gives the current UTC
        /// date unless value is done.
        /// </summary>
        public static object GetConditionalValue(object value, string expression, PropertyType type = PropertyType.String, Func<string, object> getContextValue = null, IList<string> onSaveExcludedAccounts = null)
        {
            if (expression.StartsWith("?"))
            {
                // Escaped backslashes are masked as // so the backslash before a following = or :
                // is not taken as an escape; the mask keeps the length, so indexes found in it
                // apply to expression too.
                var maskedExpression = expression.Replace(@"\\", "//");

                var filterExpression = "";
                var index = -1;
                // Finds the first occurrence of c not preceded by a backslash in the masked text
                // and also leaves it in index, which the code below reads.
                Func<char, int> getIndex = c =>
                {
                    index = maskedExpression.IndexOf(c);
                    while (index > 0)
                    {
                        if (maskedExpression[index - 1] != '\\')
                        {
                            break;
                        }
                        index = maskedExpression.IndexOf(c, index + 1);
                    }
                    return index;
                };

                if (getIndex('=') > -1)
                {
                    filterExpression = expression.Substring(0, index);
                    var result = expression.Substring(index + 1);
                    // Later searches are limited to the filter part, so a colon inside the result
                    // is ignored.
                    maskedExpression = maskedExpression.Substring(0, index);
                    var filter = new Filter();

                    // With a colon, the text between ? and the colon is the filter type, e.g.
                    // ?account:USER1;USER2=yes checks the current account.
                    if (getIndex(':') > -1)
                    {
                        filter.Type = filterExpression.Substring(1, index - 1);
                        filter.Value = filterExpression.Substring(index + 1).Replace(@"\=", @"=").Replace(@"\\", @"\");
                    }
                    else
                    {
                        filter.Value = filterExpression.Substring(1).Replace(@"\=", @"=").Replace(@"\:", @":").Replace(@"\\", @"\");
                    }
                    filter.Inverted = false;

                    // A leading ! inverts the filter, while \! keeps a literal ! as the first
                    // character of the value.
                    if (filter.Value.StartsWith("!"))
                    {
                        filter.Inverted = true;
                        filter.Value = filter.Value.Substring(1);
                    }
                    else if (filter.Value.StartsWith("\\!"))
                    {
                        filter.Value = filter.Value.Substring(1);
                    }

                    if (FilterValue(value, filter, getContextValue, onSaveExcludedAccounts))
                    {
                        return GetValue(result, type, getContextValue);
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (string.IsNullOrWhiteSpace(PropertyUtil.GetStringValue(value)))
                {
                    return GetValue(expression.Substring(1).Replace(@"\=", @"=").Replace(@"\\", @"\"), type, getContextValue);
                }

                return null;
            }

            if (expression.StartsWith(@"\?"))
            {
                expression = expression.Substring(1);
            }
            return GetValue(expression, type, getContextValue);
        }
        /// <summary>
        /// For each field, evaluates the field's setting for id as an expression against the
        /// field's current value (null when absent) and appends an EditableProperty for each
        /// non-null result; fields that yield null are skipped and propertyValues is only read.
        /// </summary>
        public static void AddProperties(IDictionary<string, object> propertyValues, IList<EditableProperty> editableProperties, IList<Field> fields, string id, Func<string, object> getContextValue = null, IList<string> onSaveExcludedAccounts = null)
        {
            foreach (var field in fields)
            {
                propertyValues.TryGetValue(field.Id, out object value);
                value = GetConditionalValue(value, field.GetSettingValue(id), field.GetPropertyType(), getContextValue, onSaveExcludedAccounts);
                if (value != null)
                {
                    editableProperties.Add(new EditableProperty { Id = field.Id, Value = value });
                }
            }
        }
        /// <summary>
        /// Builds the created-by, created-date and created system and app info properties: the user
        /// comes from SysInfoUtil, the date is UTC, and each info property has one line per entry,
        /// made of the key part after the last underscore, a tab and the value, so key a_b_c gives
        /// c.
        /// </summary>
        public static List<Property> GetCreatedProperties()
        {
            return new List<Property>
            {
                new Property(Properties.createdBy, SysInfoUtil.GetSysInfoValue(SysInfoUtil.WindowsIdentity_Name, null)),
                new Property(Properties.createdDate, DateTime.UtcNow),
                new Property(
                    Properties.createdSysInfo,
                    string.Join(
                        "\r\n",
                        SysInfoUtil.SysInfoProperties.Select(
                            k => k.Key.Split('_').Last() + "\t" + k.Value))),
                new Property(
                    Properties.createdAppInfo,
                    string.Join(
                        "\r\n",
                        SysInfoUtil.AppInfoProperties.Select(
                            k => k.Key.Split('_').Last() + "\t" + k.Value))),
            };
        }
        /// <summary>
        /// Same shape as GetCreatedProperties, filled under the changed property ids with the
        /// values current at the time of the call.
        /// </summary>
        public static List<Property> GetChangedProperties()
        {
            return new List<Property>
            {
                new Property(Properties.changedBy, SysInfoUtil.GetSysInfoValue(SysInfoUtil.WindowsIdentity_Name, null)),
                new Property(Properties.changedDate, DateTime.UtcNow),
                new Property(
                    Properties.changedSysInfo,
                    string.Join(
                        "\r\n",
                        SysInfoUtil.SysInfoProperties.Select(
                            k => k.Key.Split('_').Last() + "\t" + k.Value))),
                new Property(
                    Properties.changedAppInfo,
                    string.Join(
                        "\r\n",
                        SysInfoUtil.AppInfoProperties.Select(
                            k => k.Key.Split('_').Last() + "\t" + k.Value))),
            };
        }
    }
}
