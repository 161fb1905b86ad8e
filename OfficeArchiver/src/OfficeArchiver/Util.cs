/*
 * Reads and writes Office document properties through the DocumentProperties and DocumentProperty
 * COM interfaces. Each DocumentProperty fetched here is released with Marshal.ReleaseComObject
 * before the method returns, so callers get plain values rather than COM objects. Lookups treat a
 * missing name as null. SetPropertyValue adds, updates or deletes a property depending on whether
 * it exists and whether the value is null.
 */
using Archive.Data;
using PluginArchiver.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Tools.Utilities.Util;

namespace OfficeArchiver
{

    public static class Util
    {
        #region Fields

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Util));

        #endregion Fields

        #region Properties
        public static List<Configuration.Property> GetProperties(Microsoft.Office.Core.DocumentProperties properties)
        {
            // Name and Value are read before the finally block releases p. Properties whose value
            // is null or whose Value getter throws are left out, and the thrown case is logged at
            // debug level.
            return properties.Cast<Microsoft.Office.Core.DocumentProperty>().Select(p =>
            {
                try
                {
                    if (p.Value != null)
                    {
                        return new Configuration.Property(p.Name, p.Value);
                    }
                }
                catch (Exception ex)
                {
                    log.Debug(ex.ToString());
                }
                finally
                {
                    if (Marshal.IsComObject(p)) Marshal.ReleaseComObject(p);
                }
                return null;
            }).Where(p => p != null).ToList();
        }

        /// <summary>
        /// A missing name comes out of the indexer as ArgumentException and becomes null; other
        /// exceptions reach the caller.
        /// </summary>
        private static Microsoft.Office.Core.DocumentProperty GetProperty(Microsoft.Office.Core.DocumentProperties properties, string id)
        {
            try
            {
                return properties[id];
            }
            catch (ArgumentException ) { }
            return null;
        }

        /// <summary>
        /// Returns null both when the property is missing and when reading its value throws.
        /// </summary>
        public static object GetPropertyValue(Microsoft.Office.Core.DocumentProperties properties, string id)
        {
            var p = GetProperty(properties, id);
            if (p != null)
            {
                try
                {
                    return p.Value;
                }
                catch (Exception ex)
                {
                    log.Debug(ex.ToString());
                }
                finally
                {
                    if (Marshal.IsComObject(p)) Marshal.ReleaseComObject(p);
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a value to an Office property type for Add: 5 or 5L gives Number, 2.5 gives Float,
        /// true gives Boolean and a DateTime gives Date. Anything else, such as a decimal or a
        /// short, falls back to String.
        /// </summary>
        private static Microsoft.Office.Core.MsoDocProperties GetPropertyType(object value)
        {
            if (value is string)
                return Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString;
            else if (value is int || value is uint || value is long || value is ulong)
                return Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeNumber;
            else if (value is float || value is double)
                return Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeFloat;
            else if (value is bool)
                return Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeBoolean;
            else if (value is DateTime)
                return Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeDate;
            return Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString;
        }

        /// <summary>
        /// A null value deletes an existing property and does nothing if it is absent. A non-null
        /// value overwrites an existing property or adds a new unlinked one, typed by
        /// GetPropertyType.
        /// </summary>
        public static void SetPropertyValue(Microsoft.Office.Core.DocumentProperties properties, string id, object value)
        {
            var p = GetProperty(properties, id);
            try
            {
                if (value != null)
                {
                    if (p != null)
                    {
                        p.Value = value;
                    }
                    else
                    {
                        // Assigning the added property to p lets the finally block release it as
                        // well.
                        p = properties.Add(id, false, GetPropertyType(value), value);
                    }
                }
                else
                {
                    if (p != null)
                    {
                        p.Delete();
                    }
                }
            }
            finally
            {
                if (p != null)
                    if (Marshal.IsComObject(p)) Marshal.ReleaseComObject(p);
            }
        }
        #endregion Properties
    }
}
