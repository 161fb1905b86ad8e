/*
 * Wraps a host document of type T as an IPluginObject whose metadata lives in Office document
 * properties, with Util doing the COM reads and writes. Subclasses provide the custom and built-in
 * property collections, the document location, the saved state, Save and Export. Values are read
 * from the custom collection, writes are filtered by the readOnly flag, and Dispose releases the
 * COM objects held in the properties and builtinProperties fields.
 */
using Microsoft.Office.Core;
using PluginArchiver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace OfficeArchiver
{
    public abstract class OpenXObject<T> : PluginArchiver.IPluginObject, IDisposable
    {
        #region Fields

        protected T doc;
        /// <summary>
        /// When true, SetPropertyValue ignores every write except those to the four -at- ids it
        /// lists.
        /// </summary>
        protected bool readOnly;
        protected DocumentProperties properties;
        protected DocumentProperties builtinProperties;

        #endregion Fields

        #region Properties

        protected abstract DocumentProperties Properties { get; }
        protected abstract DocumentProperties BuiltinProperties { get; }
        public abstract string Uri { get; }
        public abstract bool Saved { get; }

        #endregion Properties

        #region Constructors

        protected OpenXObject(T doc, bool readOnly = true)
        {
            this.doc = doc;
            this.readOnly = readOnly;
        }

        #endregion Constructors

        #region Methods

        public List<Configuration.Property> GetProperties()
        {
            // Custom properties come first, then built-in ones. Spaces in names become
            // underscores, so Last Author becomes Last_Author.
            return Util.GetProperties(Properties)
                .Concat(Util.GetProperties(BuiltinProperties))
                .Select(p => new Configuration.Property(p.Id.Replace(' ', '_'), p.Value)).ToList();
        }

        public object GetPropertyValue(string propertyId)
        {
            // Only the custom collection is searched; a missing property or an unreadable value
            // gives null.
            return Util.GetPropertyValue(Properties, propertyId);
        }

        public void SetPropertyValue(string propertyId, object propertyValue)
        {
            // These four ids are written even on a read-only object, so archiving can record them
            // without opening the document writable.
            if (propertyId == "-at-archived"
                 || propertyId == "-at-subject"
                 || propertyId == "-at-title"
                 || propertyId == "-at-description")
            {
                Util.SetPropertyValue(Properties, propertyId, propertyValue);
            }
            else
            {
                if (!readOnly)
                {
                    Util.SetPropertyValue(Properties, propertyId, propertyValue);
                }
            }
        }

        public abstract void Export(object path, string extension = null);

        public abstract bool Save();

        public void Dispose()
        {
            if (properties != null)
            {
                if (Marshal.IsComObject(properties)) Marshal.ReleaseComObject(properties);
            }
            if (builtinProperties != null)
            {
                if (Marshal.IsComObject(builtinProperties)) Marshal.ReleaseComObject(builtinProperties);
            }
        }

        #endregion Methods
    }
}
