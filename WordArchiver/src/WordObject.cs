/*
 * Wraps a Word document as a plugin object for the archiver. It gives the shared base class the
 * document's location, saved state and property collections, and passes export and save to the
 * add-in.
 */
using log4net;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using OfficeArchiver;
using PluginArchiver;

namespace WordArchiver
{
    class WordObject : OpenXObject<Document>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WordObject));

        /// <summary>
        /// Private, so instances come only through Create, which returns them as IPluginObject.
        /// </summary>
        private WordObject(Document doc, bool readOnly = true) : base(doc, readOnly) { }

        public static IPluginObject Create(Document doc, bool readOnly = true)
        {
            return new WordObject(doc, readOnly);
        }

        override public string Uri { get { return doc.FullName; } }

        /// <summary>
        /// A document that has never been written has a blank Path, so it counts as unsaved even
        /// when Word reports no pending changes.
        /// </summary>
        override public bool Saved { get { return doc.Saved && !string.IsNullOrWhiteSpace(doc.Path); } }

        override protected DocumentProperties Properties
        {
            get
            {
                // Fetched from Word on first use and cached in the base field, so later reads
                // return the same collection.
                return this.properties = properties ?? doc.CustomDocumentProperties;
            }
        }

        override protected DocumentProperties BuiltinProperties
        {
            get
            {
                // Cached the same way as Properties.
                return this.builtinProperties = builtinProperties ?? doc.BuiltInDocumentProperties;
            }
        }

        override public void Export(object path, string extension = null)
        {
            log.DebugFormat("path: {0}, extension: {1}", path, extension);
            Globals.ThisAddIn.AddIn.Export(doc, path, extension);
        }

        override public bool Save()
        {
            log.DebugFormat("Uri: {0}", Uri);
            return Globals.ThisAddIn.AddIn.Save(doc);
        }
    }
}
