// Stand-in for what Word's documents and Excel's workbooks share (Word.cs, Excel.cs). A document is
// a plain file, read as its bytes and saved back as they are. Its custom and built-in document
// properties (015's Microsoft.Office.Core.DocumentProperties) are kept beside it in the hidden
// file ".<file name>.properties" (not "<file name>.*", which the archiver would take for a
// companion file of the document), so that they survive a save: lines "Custom: name|type|value" or
// "BuiltIn: name|type|value" (type an MsoDocProperties name, a value's "\", CR and LF written as
// \\, \r and \n). A file that does not exist yet opens as a new document (no path, not saved),
// which its first save writes. ExportAsFixedFormat writes a plain text stand-in of the PDF or XPS
// file: a header line, the document's text and, when asked for, its properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop
{
    /// <summary>What the host stand-in does with Word or Excel on a user's behalf.</summary>
    public interface IDocumentHost
    {
        /// <summary>Opens the file as the active document; its activation events follow.</summary>
        void Open(string file);
        /// <summary>Saves the active document as the user does, with its save events.</summary>
        void Save();
    }

    public abstract class PlainDocument
    {
        private static readonly string[] builtInNames = { "Title", "Subject", "Author", "Keywords", "Comments", "Creation date", "Last save time" };
        private readonly string newName;
        private string file;
        private bool isNew;
        private readonly byte[] content;
        internal readonly PlainDocumentProperties custom, builtIn;

        protected PlainDocument(string file, string newName)
        {
            this.file = System.IO.Path.GetFullPath(file);
            this.newName = newName;
            isNew = !File.Exists(this.file);
            content = isNew ? new byte[0] : File.ReadAllBytes(this.file);
            custom = new PlainDocumentProperties(this);
            builtIn = new PlainDocumentProperties(this);
            foreach(var name in builtInNames)
                builtIn.list.Add(new PlainDocumentProperty(builtIn, name, name.EndsWith("date") || name.EndsWith("time") ? MsoDocProperties.msoPropertyTypeDate : MsoDocProperties.msoPropertyTypeString, null));
            if(isNew)
                builtIn["Author"].Value = Environment.UserName;
            else if(File.Exists(PropertiesFile))
                foreach(var line in File.ReadAllLines(PropertiesFile).Where(l => l.Contains(": ")))
                {
                    var kind = line.Substring(0, line.IndexOf(": "));
                    var fields = line.Substring(kind.Length + 2).Split(new[] { '|' }, 3);
                    var type = (MsoDocProperties)Enum.Parse(typeof(MsoDocProperties), fields[1]);
                    var value = Parse(type, fields[2]);
                    if(kind == "BuiltIn")
                        builtIn[fields[0]].Value = value;
                    else
                        custom.list.Add(new PlainDocumentProperty(custom, fields[0], type, value));
                }
            else
            {
                builtIn["Creation date"].Value = File.GetCreationTime(this.file);
                builtIn["Last save time"].Value = File.GetLastWriteTime(this.file);
            }
            Saved = !isNew;
        }

        public string FullName => isNew ? newName : file;
        public string Name => isNew ? newName : System.IO.Path.GetFileName(file);
        /// <summary>The document's folder; "" for a new document.</summary>
        public string Path => isNew ? "" : System.IO.Path.GetDirectoryName(file);
        public bool Saved { get; set; }
        private string PropertiesFile => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), "." + System.IO.Path.GetFileName(file) + ".properties");

        /// <summary>Writes the document and its properties to path (null: its own file), which becomes its file.</summary>
        internal void Write(string path)
        {
            file = System.IO.Path.GetFullPath(path ?? file);
            isNew = false;
            if(builtIn["Creation date"].Value == null)
                builtIn["Creation date"].Value = DateTime.Now;
            builtIn["Last save time"].Value = DateTime.Now;
            File.WriteAllBytes(file, content);
            File.WriteAllLines(PropertiesFile, PropertyLines());
            Saved = true;
        }

        /// <summary>The plain stand-in of an export to PDF or XPS.</summary>
        protected void Export(string path, bool xps, bool includeProperties)
        {
            File.WriteAllText(path, $"{(xps ? "XPS" : "%PDF")} stand-in for {Name}\n{Encoding.UTF8.GetString(content)}\n{(includeProperties ? string.Join("\n", PropertyLines()) + "\n" : "")}");
        }

        private IEnumerable<string> PropertyLines() => builtIn.list.Select(p => ("BuiltIn", p)).Concat(custom.list.Select(p => ("Custom", p))).Where(k => k.p.Value != null)
            .Select(k => $"{k.Item1}: {k.p.Name}|{k.p.Type}|{Format(k.p.Value).Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n")}");

        private static string Format(object value) => value is DateTime date ? date.ToString("o") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private static object Parse(MsoDocProperties type, string text)
        {
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\\(.)", m => m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);
            switch(type)
            {
                case MsoDocProperties.msoPropertyTypeNumber: return int.Parse(text, CultureInfo.InvariantCulture);
                case MsoDocProperties.msoPropertyTypeFloat: return double.Parse(text, CultureInfo.InvariantCulture);
                case MsoDocProperties.msoPropertyTypeBoolean: return bool.Parse(text);
                case MsoDocProperties.msoPropertyTypeDate: return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                default: return text;
            }
        }
    }

    /// <summary>A document's custom or built-in properties; a change marks the document unsaved.</summary>
    public class PlainDocumentProperties : DocumentProperties
    {
        internal readonly PlainDocument document;
        internal readonly List<PlainDocumentProperty> list = new List<PlainDocumentProperty>();

        internal PlainDocumentProperties(PlainDocument document) => this.document = document;

        /// <summary>By name (any case) or by position from 1; an unknown name throws ArgumentException.</summary>
        public DocumentProperty this[object Index] => Index is string name
            ? list.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException($"No document property \"{name}\".", nameof(Index))
            : list[Convert.ToInt32(Index) - 1];

        public DocumentProperty Add(string Name, bool LinkToContent, object Type, object Value, object LinkSource)
        {
            var property = new PlainDocumentProperty(this, Name, (MsoDocProperties)Type, Value);
            list.Add(property);
            document.Saved = false;
            return property;
        }

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class PlainDocumentProperty : DocumentProperty
    {
        private readonly PlainDocumentProperties parent;
        private object value;

        internal PlainDocumentProperty(PlainDocumentProperties parent, string name, MsoDocProperties type, object value)
        {
            this.parent = parent;
            Name = name;
            Type = type;
            this.value = value;
        }

        public string Name { get; set; }
        public MsoDocProperties Type { get; }

        public object Value
        {
            get => value;
            set
            {
                this.value = value;
                parent.document.Saved = false;
            }
        }

        public void Delete()
        {
            parent.list.Remove(this);
            parent.document.Saved = false;
        }
    }
}
