/*
 * Holds one table row in three interchangeable forms: a delimited text line, a positional value
 * list and an ordered dictionary keyed by header. Only the form set last is kept. Each getter
 * derives and caches its form from whatever is present, and each setter clears the other two
 * caches. Parsing a line splits it on the table's separator, rejoins quoted fields and converts
 * cells to the column types in the owning Table's Options. Writing escapes the values and joins
 * them back. Every record reads that shared Options object, and parsing can store the detected
 * separator there for all later records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using log4net;
using Tools.Utilities.LinqExtensions_V2;
using Tools.Utilities.ObjectExtensions_V2;
using Tools.Utilities.StringDictionary_V2;
using Tools.Utilities.Util;

namespace Tools.Utilities.DataObjects_V2.Table
{
    public class Record
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Record));

        private string line;
        private List<object> values;
        private OrderedStringDictionary<object> valueDict;
        
        /// <summary>
        /// Maps a CLR type to the PropertyType that PropertyUtil uses. Only Int16 and Int32 become
        /// Integer and only Double becomes Float, so types such as Int64 or Decimal fall through to
        /// String.
        /// </summary>
        private static PropertyType GetPropertyType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                    return PropertyType.Integer;
                case TypeCode.Double:
                    return PropertyType.Float;
                case TypeCode.Boolean:
                    return PropertyType.Bool;
                case TypeCode.DateTime:
                    return PropertyType.Date;
                case TypeCode.String:
                default:
                    return PropertyType.String;
            }
        }

        /// <summary>
        /// Any conversion exception is logged and swallowed, so a cell that cannot be parsed
        /// becomes null instead of failing the whole record.
        /// </summary>
        private static object StringToValue(string valueString, Type type, int dateType)
        {
            try
            {
                return PropertyUtil.GetValue(valueString, GetPropertyType(type));
            }
            catch (Exception ex)
            {
                log.Error(new { Message = "StringToValue error", valueString, type, dateType }, ex);
            }

            return null;
        }

        /// <summary>
        /// Returns null when PropertyUtil throws, and GetLine then writes that value as an empty
        /// field.
        /// </summary>
        private static string ValueToString(object value, int dateType = 0, char dateSeparatorChar = '\0')
        {
            try
            {
                return PropertyUtil.GetStringValue(value, out PropertyType type);
            }
            catch (Exception ex)
            {
                log.Error(new { Message = "ValueToString error", value, dateType, dateSeparatorChar }, ex);
            }

            return null;
        }

        public Table Table { get; }

        [XmlIgnore]
        public string Line
        {
            get => line = line ?? GetLine();
            // Setting the line makes it the only source; the list and dictionary are rebuilt from
            // it on their next access.
            set
            {
                line = value;
                values = null;
                valueDict = null;
            }
        }

        public List<object> Values
        {
            get => values = values ?? GetValues();
            // Setting the list makes it the only source, so the line and dictionary are rebuilt
            // from these values.
            set
            {
                values = value;
                line = null;
                valueDict = null;
            }
        }
        
        [XmlIgnore]
        public OrderedStringDictionary<object> ValueDict
        {
            get => valueDict = valueDict ?? GetValueDict();
            // Setting the dictionary makes it the only source; Values then reorders it by the
            // table headers.
            set
            {

                valueDict = value;
                line = null;
                values = null;
            }
        }

        public Record() { }

        public Record(Table table)
        {
            Table = table;
        }

        public Record(Table table, string line = null) : this(table)
        {
            this.line = line;
        }

        public Record(Table table, List<object> values = null) : this(table)
        {
            this.values = values;
        }

        public Record(Table table, IEnumerable<object> values = null) : this(table, values?.ToList())
        {
        }

        public Record(Table table, OrderedStringDictionary<object> valueDict = null) : this(table)
        {
            this.valueDict = valueDict;
        }

        public Record(Table table, IEnumerable<KeyValuePair<string, object>> keyVals = null) : this(table, keyVals?.SafeToOrderedStringDictionary(false))
        {
        }

        /// <summary>
        /// Chooses the stored form from the runtime type of arg2. A List&lt;object&gt; is kept as
        /// the same instance, while other object sequences are copied into a new list. Any other
        /// arg2, including null, leaves all three forms empty, and Values then yields an empty
        /// list.
        /// </summary>
        public Record(object arg1, object arg2)
        {
            Table = (Table) arg1;
            switch (arg2)
            {
                case string string_line:
                    line = string_line;
                    break;
                case List<object> obj_list:
                    values = obj_list;
                    break;
                case IEnumerable<object> obj_enum:
                    values = obj_enum.ToList();
                    break;
                case OrderedStringDictionary<object> od:
                    valueDict = od;
                    break;
                case IEnumerable<KeyValuePair<string, object>> ienum:
                    valueDict = ienum.SafeToOrderedStringDictionary(true);
                    break;
            }
        }

        private string ValueToString(object value) => ValueToString(value, Table.Options.DateType, Table.Options.DateSeparatorChar);
        
        private object StringToValue(string valueString, Type type) => StringToValue(valueString, type, Table.Options.DateType);

        /// <summary>
        /// Returns the first candidate in Options.SeparatorChars that occurs in the line, or '\0'
        /// when none occurs or the line is null.
        /// </summary>
        private char GetSeparatorChar(string line) => Table.Options.SeparatorChars.FirstOrDefault(c => line?.IndexOf(c) > -1);
        
        /// <summary>
        /// CR and LF become the &lt;0d&gt; and &lt;0a&gt; tokens so each record stays on one
        /// physical line, and GetValues turns them back. A value containing any of the given
        /// characters is wrapped in quotes with its inner quotes doubled: with ',' as separator,
        /// a"b,c is written as "a""b,c".
        /// </summary>
        private static string Escape(string valueString, char[] separatorChars)
        {
            valueString = valueString.Replace("\r", "<0d>").Replace("\n", "<0a>");

            return valueString.IndexOfAny(separatorChars) > -1 ? $"\"{valueString.Replace("\"", "\"\"")}\"" : valueString;
        }

        /// <summary>
        /// Builds the line from GetValues, so a record created from a dictionary is first put into
        /// header order. Quotes and every candidate separator trigger quoting, not only the active
        /// separator.
        /// </summary>
        private string GetLine()
        {
            if (line != null) return line;

            var separatorChars = new char[] { '"', '\r', '\n' }.Concat(Table.Options.SeparatorChars).ToArray();
            var recordValues = GetValues();
            
            line = string.Join(Table.Options.SeparatorChar.ToString(), recordValues.Select(v => Escape(ValueToString(v) ?? "", separatorChars)));
            return line;
        }

        /// <summary>
        /// Returns the cached list if there is one. Otherwise it derives the values from the
        /// dictionary when one is set, and from the line when not.
        /// </summary>
        private List<object> GetValues()
        {
            if (values != null) return values;

            if (valueDict != null)
            {
                // With headers, values follow header order, a header missing from the dictionary
                // gives null, and keys that are not headers are dropped. Without headers, the
                // dictionary's own order is used.
                if (Table.Options.Headers.Count > 0)
                {
                    values = Enumerable.Range(0, Table.Options.Headers.Count).Select(i => valueDict.TryGetValue(Table.Options.Headers[i], out object value) ? value : null).ToList();
                }
                else
                {
                    values = valueDict.Values.ToList();
                }

                return values;
            }

            // The separator is detected only while the shared Options has none, so the first
            // record parsed fixes it for the whole table. If the line contains no candidate, the
            // first candidate is used.
            if (Table.Options.SeparatorChar == 0) 
            {
                Table.Options.SeparatorChar = GetSeparatorChar(line);
                log.Debug(new { Table.Options.SeparatorChar, line });

                if (Table.Options.SeparatorChar == 0) 
                {
                    Table.Options.SeparatorChar = Table.Options.SeparatorChars[0];
                }
            }

            // The <0d>/<0a> tokens are restored before splitting. A quoted field that contains the
            // separator is split into several pieces, which the loop below joins again. Example
            // with ',': "x,y",z splits into "x, y" and z. The first piece opens a field holding x,
            // the second closes it as x,y, and z is added as is.
            var lineValues = line?.Replace("<0d>", "\r").Replace("<0a>", "\n").Split(Table.Options.SeparatorChar);
            if (lineValues != null && lineValues.Length > 0)
            {
                var valueBuilder = "";
                var isValueOpen = false;
                values = new List<object>();
                
                for (int i = 0; i < lineValues.Length; i++)
                {
                    var lineValue = lineValues[i];

                    if (isValueOpen)
                    {
                        // Each trailing quote toggles the state. An odd run closes the field (the
                        // closing quote plus doubled quotes), while an even run such as b"" is
                        // only an escaped quote and keeps the field open.
                        for (int j = lineValue.Length - 1; j > -1 && lineValue[j] == '"'; j--)
                        {
                            isValueOpen = !isValueOpen;
                        }
                        
                        if (isValueOpen)
                        {
                            valueBuilder += Table.Options.SeparatorChar + lineValue.Replace("\"\"", "\"");
                        }
                        else
                        {
                            // Drops the closing quote, un-doubles the inner quotes and puts back
                            // the separator that Split removed.
                            values.Add($"{valueBuilder}{Table.Options.SeparatorChar}{lineValue.Substring(0, lineValue.Length - 1).Replace("\"\"", "\"")}");
                            valueBuilder = "";
                        }
                    }
                    else if (lineValue.StartsWith("\""))
                    {
                        isValueOpen = true;
                        // The loop stops at index 1 so the opening quote is not counted. A piece
                        // that is just " stays open, while "" closes at once and yields an empty
                        // string.
                        for (int j = lineValue.Length - 1; j > 0 && lineValue[j] == '"'; j--)
                        {
                            isValueOpen = !isValueOpen;
                        }
                        
                        if (isValueOpen)
                        {
                            valueBuilder = lineValue.Substring(1).Replace("\"\"", "\"");
                        }
                        else
                        {
                            values.Add(lineValue.Substring(1, lineValue.Length - 2).Replace("\"\"", "\""));
                        }
                    }
                    else
                    {
                        values.Add(lineValue);
                    }
                }

                // Cells are typed only once Options is initialized; until then every value stays a
                // string. Blank or whitespace cells in columns that are not strings become null,
                // as do failed conversions.
                if (Table.Options.IsInitialized)
                {
                    for (int i = 0; i < values.Count; i++)
                    {
                        var type = Table.Options.GetType(i);
                        if (type != typeof(string))
                        {
                            var valueString = (string) values[i];
                            values[i] = string.IsNullOrWhiteSpace(valueString) ? null : StringToValue(valueString, type);
                        }
                    }
                }
            }
            else
            {
                values = new List<object>();
            }

            // The parsed line is dropped so the list is the only cached form. A later Line read
            // rebuilds it from the values with this table's separator and quoting.
            line = null;

            return values;
        }

        /// <summary>
        /// Pairs headers with values by position, working on a copy of Options.Headers so the
        /// shared list is not changed. Extra values get names from Options.GetHeader: with headers
        /// A and B and three values, the third key is GetHeader(2). With fewer values than headers,
        /// only the leading headers are used.
        /// </summary>
        private OrderedStringDictionary<object> GetValueDict()
        {
            if (valueDict != null) return valueDict;

            var values = GetValues();
            var headers = Table.Options.Headers.ToList();
            var count = headers.Count;
            
            if (values.Count < count)
            {
                count = values.Count;
            }
            else if (values.Count > count)
            {
                for (int i = count; i < values.Count; i++)
                {
                    headers.Add(Table.Options.GetHeader(i));
                }
                count = headers.Count;
            }

            valueDict = headers.Zip(values, (h, v) => new KeyValuePair<string, object>(h, v)).SafeToOrderedStringDictionary(true);

            return valueDict;
        }

        /// <summary>
        /// Both read through the cached Values, so reading by index parses the line first if
        /// needed.
        /// </summary>
        public string SafeGetValueString(int index) => Values.SafeGetValueString(index);

        public T SafeGetValue<T>(int index, T defaultValue = default(T)) => Values.SafeGetValue(index, defaultValue);
    }
}
