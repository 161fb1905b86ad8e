/*
 * Holds a list of Records backed by a file, a DataTable or supplied rows, with one TableOptions
 * that every record consults for separator, headers, column types, date format and the Start/Count
 * window. Records and the DataTable are each built on first access from whatever source is
 * present, and setting one clears the other. When Options is not yet initialized, reading a file
 * hands the first line of the window to Options.Initialize and may detect the date order from the
 * text; later records are parsed lazily against those options. SelectTable projects columns into a
 * new Table, and GetText and Save write the records back as delimited lines with an optional
 * header line.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Tools.Utilities.FileHandling;
using Tools.Utilities.LinqExtensions_V2;
using Tools.Utilities.RegexExtensions_V2;
using Tools.Utilities.StringDictionary_V2;
using Tools.Utilities.Util;

namespace Tools.Utilities.DataObjects_V2.Table
{
    public class Table
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Table));

        /// <summary>
        /// Matches a date of the form nn-nn-yyyy or nn/nn/yyyy with a year of 19xx or 20xx. The
        /// date must sit between whitespace, |, ;, a comma or a quote, and one of its first two
        /// numbers must be 13 to 39, so it cannot be a month. Group 1 captures when that number
        /// comes first, as in 25/03/2020, and group 2 when it comes second, as in 03/25/2020.
        /// </summary>
        public static readonly Regex dateTypeRegex = new Regex(@"[\s\|;,""](?:((?:1[3-9]|[23]\d)[-/])\d{2}|\d{2}([-/](?:1[3-9]|[23]\d)))[-/](?:19|20)\d{2}[\s\|;,""]", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static readonly string deleteDestinationPathPattern = "{1}/{2}_{0:yyyyMMddHHmmss}{3}";

        public FileHandler FileObject { get; set; }

        private TableOptions options;

        public TableOptions Options
        {
            get => options = options ?? new TableOptions();
            set => options = value;
        }

        private List<Record> records;

        public List<Record> Records
        {
            get => records = records ?? GetRecords();
            // Setting records drops the cached DataTable so it is rebuilt from the new records.
            set
            {
                records = value;
                dataTable = null;
            }
        }

        private DataTable dataTable;

        [XmlIgnore]
        public DataTable DataTable
        {
            get => dataTable = dataTable ?? GetDataTable();
            // Setting a DataTable drops the cached records and rewrites Options.Headers and
            // Options.Types from its columns. ToList runs the selector in column order, so
            // Types[i] matches Headers[i].
            set
            {
                dataTable = value;
                records = null;
                Options.Types = new List<Type>();
                Options.Headers = dataTable.Columns.Cast<DataColumn>().Select(c =>
                {
                    Options.Types.Add(c.DataType);
                    return c.ColumnName;
                }).ToList();
            }
        }

        public Table() { }

        public Table(TableOptions options = null)
        {
            this.options = options;
        }

        public Table(FileHandler fileObject, TableOptions options = null) : this(options)
        {
            FileObject = fileObject;
        }

        /// <summary>
        /// Stores the DataTable directly, so unlike the object constructor it leaves the Options
        /// headers and types untouched.
        /// </summary>
        public Table(DataTable dataTable, TableOptions options = null) : this(options)
        {
            this.dataTable = dataTable;
        }

        /// <summary>
        /// Dispatches on the runtime type of arg1. A DataTable goes through the DataTable setter
        /// and returns early, taking arg2 only when it is a TableOptions. For any other input, arg2
        /// and arg3 become the options, either directly as a TableOptions or through the
        /// TableOptions constructor. Sequences are checked from most to least specific, so the
        /// final untyped IEnumerable case only catches items that no typed case matched. Each such
        /// item then goes through the Record(object, object) dispatch.
        /// </summary>
        public Table(object arg1, object arg2 = null, object arg3 = null)
        {
            switch (arg1)
            {
                case DataTable dtTable:
                    if (arg2 is TableOptions tOptions) options = tOptions;
                    DataTable = dtTable;
                    return;
                case FileHandler fhObject:
                    FileObject = fhObject;
                    break;
                case IEnumerable _:
                    switch (arg1)
                    {
                        case IEnumerable<Record> irecs:
                            // Rewraps each record so it belongs to this table; the new record
                            // shares the source record's values list instance.
                            records = irecs.Select(r => new Record(this, r.Values)).ToList();
                            break;
                        case IEnumerable<string> istrs:
                            records = istrs.Select(l => new Record(this, l)).ToList();
                            break;
                        case IEnumerable<List<object>> ilobjs:
                            records = ilobjs.Select(v => new Record(this, v)).ToList();
                            break;
                        case IEnumerable<IEnumerable<object>> iiobjs:
                            records = iiobjs.Select(v => new Record(this, v)).ToList();
                            break;
                        case IEnumerable<OrderedStringDictionary<object>> iddicts:
                            records = iddicts.Select(d => new Record(this, d)).ToList();
                            break;
                        case IEnumerable<IEnumerable<KeyValuePair<string, object>>> iiKeyVals:
                            records = iiKeyVals.Select(kv => new Record(this, kv)).ToList();
                            break;
                        case IEnumerable items:
                            records = items.Cast<object>().Select(o => new Record(this, o)).ToList();
                            break;
                    }
                    break;
            }

            options = arg2 as TableOptions ?? new TableOptions(arg2, arg3);

            // When Options is initialized, the header list is widened with generated names to the
            // width of the first record; otherwise the first record initializes Options.
            if (records?.Count > 0)
            {
                if (Options.IsInitialized)
                {
                    if (options.Headers.Count > 0)
                    {
                        var values = records[0].Values;
                        if (values.Count > Options.Headers.Count)
                        {
                            for (int i = Options.Headers.Count; i < values.Count; i++)
                            {
                                Options.Headers.Add(Options.GetHeader(i));
                            }
                        }
                    }

                }
                else
                {
                    Options.Initialize(records[0]);
                }
            }

            log.Debug(new { Records = records?.Count });
        }

        /// <summary>
        /// Sources are tried in order: cached records, then the DataTable, then the file. Rows and
        /// lines are windowed by Options.Start and Options.Count, and a Count of zero or less takes
        /// everything after Start. For example, Start 2 and Count 3 take the third to fifth rows.
        /// </summary>
        private List<Record> GetRecords()
        {
            if (records != null) return records;

            if (dataTable != null)
            {
                log.Debug(new { Options });
                IEnumerable<DataRow> range_rows = dataTable.Rows.Cast<DataRow>().Skip(Options.Start);
                if (Options.Count > 0)
                {
                    range_rows = range_rows.Take(Options.Count);
                }
                records = range_rows.Select(r => new Record(this, r.ItemArray)).ToList();
                log.Debug(new { Records = records.Count });
                return records;
            }

            // The empty list is cached before reading, so a missing file leaves the table with no
            // records.
            records = new List<Record>();

            if (FileObject?.Exists == true)
            {
                log.Debug(new { Options });

                IEnumerable<string> range_lines = FileUtil.TryReadLines(FileObject.File).Skip(Options.Start);
                if (Options.Count > 0)
                {
                    range_lines = range_lines.Take(Options.Count);
                }

                // Materialized because the lines are enumerated twice, by the loop and by the date
                // scan.
                range_lines = range_lines.ToList();

                bool IsInitialized = Options.IsInitialized;
                log.Debug(new { IsInitialized });

                foreach (var line in range_lines)
                {
                    // When Options was not initialized, the first line of the window is given to
                    // Options.Initialize and does not become a record.
                    if (IsInitialized)
                    {
                        records.Add(new Record(this, line));
                    }
                    else
                    {
                        IsInitialized = true;
                        Options.Initialize(this, line);

                        // The date order is sniffed only when no DateType is set. The first line
                        // in the window with a matching date decides: 1 when the number above 12
                        // comes first, 2 otherwise.
                        if (Options.DateType < 1)
                        {
                            var dateMatch = range_lines.Select(l => dateTypeRegex.GetDictionary(l, true)).FirstOrDefault(d => d != null);
                            if (dateMatch != null) Options.DateType = dateMatch.ContainsKey("1") ? 1 : 2;
                        }
                    }
                }
            }
            
            log.Debug(new { Records = records.Count });
            return records;
        }

        /// <summary>
        /// Columns cover the headers, widened to the first record's width, each typed by
        /// Options.GetType. Rows come from each record's Values, which are already converted when
        /// Options was initialized.
        /// </summary>
        private DataTable GetDataTable()
        {
            if (dataTable != null) return dataTable;
            
            var lRecords = GetRecords();

            dataTable = new DataTable();

            var headers = Options.Headers.ToList();
            if (lRecords.Count > 0)
            {
                var values = lRecords[0].Values;
                if (values.Count > headers.Count)
                {
                    for (int i = headers.Count; i < values.Count; i++)
                    {
                        headers.Add(Options.GetHeader(i));
                    }
                }
            }

            headers.ForEach(h =>
            {
                dataTable.Columns.Add(new DataColumn(h, Options.GetType(h)));
            });

            lRecords.ForEach(r =>
            {
                dataTable.Rows.Add(r.Values.ToArray());
            });

            return dataTable;
        }

        /// <summary>
        /// Projects the columns chosen by arg1 into a new Table whose options are built from
        /// GetHeaders(2, arg1). An index past a record's width gives null.
        /// </summary>
        public Table SelectTable(object arg1, object arg2 = null)
        {
            var lRecords = GetRecords();
            log.Debug(new { Records = lRecords.Count });

            var indexes = Options.GetHeaderIndexes(arg1);

            var headers = Options.GetHeaders(2, arg1);

            // Each projected row is a List<object>, so the new Table takes its
            // IEnumerable<List<object>> case.
            return new Table(lRecords.Select(r =>
            {
                var values = r.Values;
                return indexes.Select(i => i >= values.Count ? null : values[i]).ToList();
            }), headers);
        }

        /// <summary>
        /// Joins any supplied lines and then one line per record with CRLF, adding a trailing CRLF
        /// when there is any text. A header line goes in front of everything when headerType is not
        /// negative, Options is initialized and GetHeaders returns names. When arg is given, each
        /// record is first projected to the selected columns and re-escaped through a temporary
        /// Record.
        /// </summary>
        public string GetText(IEnumerable<string> lines = null, int headerType = 1, object arg = null)
        {
            var lRecords = GetRecords();
            log.Debug(new { Records = lRecords.Count });

            var indexes = arg != null ? Options.GetHeaderIndexes(arg) : null;

            var text = string.Join("\r\n", lines.SafeConcat(
                    indexes != null ?
                    lRecords.Select(r =>
                    {
                        var values = r.Values;
                        return new Record(this, indexes.Select(i => i >= values.Count ? null : values[i])).Line;
                    })
                    : lRecords.Select(r =>
                    {
                        var values = r.Values;
                        return r.Line;
                    })));

            if (text != "") text += "\r\n";

            if (headerType > -1 && Options.IsInitialized)
            {
                var headers = Options.GetHeaders(headerType, arg);
                if (headers.Count > 0) text = new Record(this, headers).Line + "\r\n" + text;
            }

            return text;
        }

        /// <summary>
        /// Writes the GetText output to arg1 when it is a FileHandler and to FileObject otherwise,
        /// using UTF-8 unless another encoding is given.
        /// </summary>
        public void Save(object arg1 = null, IEnumerable<string> lines = null, int headerType = 1, object arg2 = null, Encoding encoding = null)
        {
            FileHandler fileObject = null;
            if (arg1 is FileHandler fo) fileObject = fo;

            FileUtil.TryWriteAllText((fileObject ?? FileObject).File, GetText(lines, headerType, arg2), encoding ?? Encoding.UTF8);
        }
    }
}
