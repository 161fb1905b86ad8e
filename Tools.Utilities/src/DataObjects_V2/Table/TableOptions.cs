/*
 * Describes the column layout of a delimited table: header names, per-column types, separator
 * characters, a row range and one date format. Names and types each have a list view and a
 * dictionary view. Setting one view drops the other, which is rebuilt lazily from it on the next
 * read. InitHeaders parses header specs of the form name:type[:dateType[:separator]] and renames
 * duplicates with a ^n suffix, and GetHeader writes the same form back, so header text can
 * round-trip.
 */
using log4net;
using Tools.Utilities.LinqExtensions_V2;
using Tools.Utilities.StringDictionary_V2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Tools.Utilities.DataObjects_V2.Table
{
    public class TableOptions
    {
        #region Private Fields

        /// <summary>
        /// A list holding one empty string is the not-yet-initialized placeholder that GetHeaders
        /// supplies, and IsInitialized tests for exactly that.
        /// </summary>
        List<string> headers = null;
        OrderedStringDictionary<int> headerDict = null;
        char[] separatorChars = null;
        List<Type> types = null;
        StringDictionary<Type> typeDict = null;

        #endregion Private Fields

        #region Public Properties

        public List<string> Headers
        {
            get => headers ?? (headers = GetHeaders());
            set
            {
                headers = value;
                headerDict = null;
            }
        }

        [XmlIgnore]
        public OrderedStringDictionary<int> HeaderDict
        {
            get => headerDict ?? (headerDict = GetHeaderDict());
            set
            {
                headerDict = value;
                headers = null;
            }
        }

        public char DateSeparatorChar { get; set; } = default;

        public char SeparatorChar { get; set; } = default;

        public char[] SeparatorChars
        {
            get => separatorChars ?? (separatorChars = new char[] { '\t', ',', ';' });
            set => separatorChars = value;
        }

        public int Start { get; set; } = default;

        public int Count { get; set; } = default;

        public List<Type> Types
        {
            get => types ?? (types = GetTypes());
            set
            {
                types = value;
                typeDict = null;
            }
        }

        [XmlIgnore]
        public StringDictionary<Type> TypeDict
        {
            get => typeDict ?? (typeDict = GetTypeDict());
            set
            {
                typeDict = value;
                types = null;
            }
        }

        public bool IsInitialized
        {
            get
            {
                // Reading Headers builds the list if needed, so this never sees null; an empty
                // list counts as initialized because the count test short-circuits.
                return Headers.Count != 1 || Headers[0] != "";
            }
        }

        /// <summary>
        /// Stays -1 until a date column spec supplies a date type.
        /// </summary>
        public int DateType { get; set; } = -1;

        /// <summary>
        /// Numeric or named codes accepted after the colon in a header spec; for example, "Price:5"
        /// types the column as double through GetType(VarType).
        /// </summary>
        enum VarType
        {
            vbInteger = 2,
            vbLong = 3,
            vbDouble = 5,
            vbDate = 7,
            vbString = 8,
            vbBoolean = 11
        }

        #endregion Public Properties

        #region Public Constructors

        public TableOptions() { }

        private static readonly ILog log = LogManager.GetLogger(typeof(TableOptions));

        public TableOptions(
            List<string> headers = null,
            List<Type> types = null)
        {
            // The caller's list is kept, not copied, so InitHeaders rewrites its entries in place.
            this.headers = headers;
            this.types = types;
            InitHeaders();
        }

        public TableOptions(
            IEnumerable<string> headers = null,
            IEnumerable<Type> types = null) : this(
                headers?.ToList(),
                types?.ToList())
        { }

        public TableOptions(
            List<string> headers = null,
            StringDictionary<Type> typeDict = null)
        {
            this.headers = headers;
            this.typeDict = typeDict;
            InitHeaders();
        }

        public TableOptions(
            IEnumerable<string> headers = null,
            IEnumerable<KeyValuePair<string, Type>> keyVals = null) : this(
                headers?.ToList(),
                keyVals?.SafeToStringDictionary(true))
        { }

        /// <summary>
        /// Narrower types are tested first, so a List is kept as is while other sequences are
        /// copied; an argument that matches none leaves its field null.
        /// </summary>
        public TableOptions(object arg1, object arg2)
        {
            if (arg1 is List<string>)
            {
                headers = (List<string>)arg1;
            }
            else if (arg1 is IEnumerable<string>)
            {
                headers = ((IEnumerable<string>)arg1).ToList();
            }

            if (arg2 is List<Type>)
            {
                types = (List<Type>)arg2;
            }
            else if (arg2 is IEnumerable<Type>)
            {
                types = ((IEnumerable<Type>)arg2).ToList();
            }
            else if (arg2 is StringDictionary<Type>)
            {
                typeDict = (StringDictionary<Type>)arg2;
            }
            else if (arg2 is IEnumerable<KeyValuePair<string, Type>>)
            {
                typeDict = ((IEnumerable<KeyValuePair<string, Type>>)arg2).SafeToStringDictionary(true);
            }

            InitHeaders();
        }

        #endregion Public Constructors

        #region Public Methods

        public void Initialize(Record record)
        {
            // The Headers setter drops any header dictionary before InitHeaders rewrites the
            // names, so HeaderDict is rebuilt from the cleaned names; non-string values make the
            // Cast throw.
            Headers = record.Values.Cast<string>().ToList();
            InitHeaders();
        }

        public void Initialize(Table table, string line)
        {
            Initialize(new Record(table, line));
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// vbInteger maps to short and vbLong to int; vbString and any undefined code fall through
        /// to string.
        /// </summary>
        static Type GetType(VarType varType)
        {
            switch (varType)
            {
                case VarType.vbInteger:
                    return typeof(short);

                case VarType.vbLong:
                    return typeof(int);

                case VarType.vbDouble:
                    return typeof(double);

                case VarType.vbDate:
                    return typeof(DateTime);

                case VarType.vbBoolean:
                    return typeof(bool);

                default:
                    return typeof(string);
            }
        }

        void InitHeaders()
        {
            // When headers was null, reading IsInitialized has already set it to the placeholder,
            // so the loop below never runs on null.
            if (!IsInitialized)
            {
                return;
            }
            
            var headerCounts = new StringDictionary<int>(true);
            for (int i = 0; i < headers.Count; i++)
            {
                log.Debug(new { i, header = headers[i] });
                // Example: "Date:7:3:/" leaves the header "Date" and sets the column type
                // DateTime, DateType 3 and DateSeparatorChar '/'.
                string[] parts = headers[i].Split(':');
                if (parts.Length > 1)
                {
                    headers[i] = parts[0];
                    // Enum.Parse takes a name in any case or a number; an unknown name throws,
                    // while an undefined number parses and GetType maps it to string.
                    VarType varType = (VarType)Enum.Parse(typeof(VarType), parts[1], true);
                    log.Debug(new { i, header = headers[i], varType });
                    // SetType with an int index pads the type list with string up to this column,
                    // so earlier untyped columns read as string.
                    SetType(i, GetType(varType));
                    if (parts.Length > 2)
                    {
                        if (varType == VarType.vbDouble) { }
                        else if (varType == VarType.vbDate)
                        {
                            // DateType and DateSeparatorChar are single fields, so the last date
                            // spec that carries them applies to every date column.
                            DateType = int.Parse(parts[2]);
                            log.Debug(new { DateType });
                            if (parts.Length > 3)
                            {
                                DateSeparatorChar = parts[3][0];
                                log.Debug(new { DateSeparatorChar });
                            }
                        }
                    }
                }
                // The first occurrence keeps its name and later ones get ^2, ^3 and so on; for
                // example, A, A, A becomes A, A^2, A^3.
                if (headerCounts.TryGetValue(headers[i], out int headerCount))
                {
                    headerCounts[headers[i]] = ++headerCount;
                    log.Debug(new { headerCount });
                    headers[i] = $"{headers[i]}^{headerCount}";
                    log.Debug(new { i, header = headers[i] });
                }
                else
                {
                    headerCounts.Add(headers[i], 1);
                }
            }
        }

        #endregion Private Methods

        #region Public Methods

        public int GetHeaderIndex(string arg)
        {
            // Tries the name first, and reads the text as a numeric index only when no header has
            // that name; that index is not range-checked, and anything else gives -1.
            if (!GetHeaderDict().TryGetValue(arg, out int i))
            {
                if (!int.TryParse(arg, out i))
                { return -1; }
            }
            return i;
        }

        public int GetHeaderIndex(object arg)
        {
            if (arg is string)
            { return GetHeaderIndex((string)arg); }
            // A non-string argument is unboxed as int, so any other boxed type, even long, throws.
            return (int)arg;
        }

        public List<int> GetHeaderIndexes(object arg)
        {
            // For a dictionary, the keys are the header names to select; unresolved names are
            // dropped rather than kept as -1.
            if (arg is IDictionary<string, string>)
            {
                return ((IDictionary<string, string>)arg).Keys
                    .Select(k => GetHeaderIndex(k))
                    .Where(i => i > -1)
                    .ToList();
            }
            // Other sequences resolve each element through the object overload, so elements must
            // be strings or ints.
            return (arg is IEnumerable<string> ? ((IEnumerable<string>)arg).Select(a => GetHeaderIndex(a)) : ((IEnumerable)arg)
                .Cast<object>()
                .Select(a => GetHeaderIndex(a)))
                .Where(i => i > -1)
                .ToList();
        }

        /// <summary>
        /// The reverse of GetType(VarType) for the mapped types; any other type code gives
        /// vbString.
        /// </summary>
        static VarType GetVarType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int16:
                    return VarType.vbInteger;

                case TypeCode.Int32:
                    return VarType.vbLong;

                case TypeCode.Double:
                    return VarType.vbDouble;

                case TypeCode.Boolean:
                    return VarType.vbBoolean;

                case TypeCode.DateTime:
                    return VarType.vbDate;

                default:
                    return VarType.vbString;
            }
        }

        public string GetHeader(int index,
            int headerType = 0,
            IDictionary<string, string> colSelectDict = null)
        {
            List<string> hs = GetHeaders();
            // An index past the header list falls back to its own digits; for example, 5 gives
            // "5".
            string header = (index < hs.Count) ? hs[index] : index.ToString();
            if (colSelectDict != null)
            {
                // With a selection dictionary, the raw, still-suffixed name must be a key, or the
                // column is left out with null; a non-blank value renames it.
                if (colSelectDict.TryGetValue(header, out string selectedHeader))
                { if (!String.IsNullOrWhiteSpace(selectedHeader)) { header = selectedHeader; } }
                else
                { return null; }
            }
            else
            {
                // Without a dictionary, text from the last ^ is cut off, which undoes the
                // duplicate suffix added by InitHeaders: "A^2" gives "A".
                int i = header.LastIndexOf('^');
                if (i > -1)
                { header = header.Substring(0, i); }
            }
            // headerType 1 appends the type code, and 2 also appends DateType and the separator
            // for dates, so such a column yields "Date:7:3:/", which InitHeaders parses back;
            // string columns get no suffix.
            if (headerType > 0)
            {
                Type type = GetType(index);
                if (type != typeof(string))
                {
                    VarType varType = GetVarType(type);
                    header = $"{header}:{((int)varType).ToString()}";
                    if (headerType == 2)
                    {
                        if (varType == VarType.vbDouble) { }
                        else if (varType == VarType.vbDate)
                        { header = $"{header}:{DateType}:{DateSeparatorChar}"; }
                    }
                }
            }
            log.Debug(new { header });
            return header;
        }

        public List<string> GetHeaders(int headerType, object arg = null)
        {
            List<string> hs = GetHeaders();
            // Without arg, the placeholder counts as one header, so an uninitialized instance
            // yields a single empty name rather than an empty list.
            if (hs.Count > 0)
            {
                if (arg != null)
                {
                    List<int> indexes = GetHeaderIndexes(arg);
                    // Null unless arg is a dictionary, in which case GetHeader applies its
                    // selection and renames.
                    var colSelectDict = arg as IDictionary<string, string>;
                    return indexes
                        .Select(i => GetHeader(i, headerType, colSelectDict))
                        .ToList();
                }
                return hs
                    .Select((h, i) => GetHeader(i, headerType))
                    .ToList();
            }
            return new List<string>();
        }

        List<string> GetHeaders()
        {
            if (headers != null)
            {
                return headers;
            }
            // From the dictionary, names are ordered by their stored position; with neither view
            // set, the placeholder is cached.
            headers = headerDict == null ?
                new List<string>() { "" } :
                headerDict
                    .OrderBy(kv => kv.Value)
                    .Select(kv => kv.Key)
                    .ToList();
            return headers;
        }

        OrderedStringDictionary<int> GetHeaderDict()
        {
            if (headerDict != null)
            {
                return headerDict;
            }
            // Maps each name to its position; with no list, an empty dictionary is cached instead.
            headerDict = headers == null ?
                new OrderedStringDictionary<int>(true) :
                headers
                    .Select((h, i) => new KeyValuePair<string, int>(h, i))
                    .SafeToOrderedStringDictionary(true);
            return headerDict;
        }

        List<Type> GetTypes()
        {
            if (types != null)
            {
                return types;
            }
            else if (typeDict != null)
            {
                List<string> hs = GetHeaders();
                if (hs.Count > 0)
                {
                    // Each header is looked up by name in the type dictionary; names absent from
                    // it, and every column while uninitialized, get string.
                    types = hs
                        .Select(h => GetType(h))
                        .ToList();
                    return types;
                }
            }
            types = new List<Type>();
            return types;
        }

        StringDictionary<Type> GetTypeDict()
        {
            if (typeDict != null)
            {
                return typeDict;
            }
            // Keys come from the header at the same position, or from the index digits past the
            // last header: 3 types with headers A and B give the keys A, B and "2".
            typeDict = GetTypes()
                .Select((t, i) => new KeyValuePair<string, Type>(GetHeaders().ElementAtOrDefault(i) ?? GetHeader(i), t))
                .SafeToStringDictionary(true);
            return typeDict;
        }

        public Type GetType(object arg)
        {
            if (!IsInitialized)
            {
                return typeof(string);
            }
            // Names go through the dictionary and indexes through the list; unknown names,
            // negative indexes and indexes past the list all give string.
            if (arg is string)
            {
                return GetTypeDict().TryGetValue((string)arg, out Type type) ?
                    type :
                    typeof(string);
            }
            int i = (int)arg;
            if (i < 0)
            {
                return typeof(string);
            }
            List<Type> ts = GetTypes();
            return (i < ts.Count) ?
                ts[i] :
                typeof(string);
        }

        /// <summary>
        /// With no positional list yet, a name is written straight into the dictionary, from which
        /// the list is rebuilt on next read. Otherwise the list is padded with string up to the
        /// index and the dictionary, if present, is kept in step.
        /// </summary>
        public void SetType(object arg, Type type)
        {
            int i;
            if (arg is string)
            {
                // With a type list present, the name resolves through GetHeaderIndex, so numeric
                // text also works as an index, and an unknown name gives -1 and changes nothing.
                if (types != null)
                { i = GetHeaderIndex((string)arg); }
                else
                { GetTypeDict()[(string)arg] = type; types = null; return; }
            }
            else
            {
                i = (int)arg;
            }
            if (i > -1)
            {
                List<Type> ts = GetTypes();
                // Pads until index i exists: with 2 entries and i = 4, j runs 1, 2, 3 and adds 3
                // strings, for a count of 5; when i is already in range, nothing is added.
                for (int j = ts.Count - 1; j < i; j++)
                {
                    ts.Add(typeof(string));
                }
                ts[i] = type;
                if (typeDict != null)
                {
                    // Uses the same key choice as GetTypeDict, so both views name the column
                    // alike.
                    typeDict[GetHeaders().ElementAtOrDefault(i) ?? GetHeader(i)] = type;
                }
            }
        }
        #endregion Public Methods
    }
}
