/*
 * Converts values between typed .NET objects and a flat string form tagged with a PropertyType,
 * and builds type-prefixed ids. GetStringValue picks the type from the runtime value, writes dates
 * as UTC "yyyyMMddHHmmss" and all other values through ToString with non-XML characters removed.
 * GetValue parses such strings back; a failed parse gives the type's default value instead of
 * throwing. GetTypeId builds "Type_id" keys, and GetValueKey reduces a key to upper-case letters
 * and digits.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using log4net;
using Tools.Utilities.Cache;
using Tools.Utilities.FileHandling;

namespace Tools.Utilities.Util
{
    public static class PropertyUtil
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PropertyUtil));

        /// <summary>
        /// Returns true for null or for a string with only valid XML characters; VerifyXmlChars
        /// throws XmlException at the first invalid one, which is logged and turned into false.
        /// </summary>
        private static bool HasValidXmlChars(string str)
        {
            try
            {
                if (str != null)
                {
                    XmlConvert.VerifyXmlChars(str);
                }
                return true;
            }
            catch (XmlException ex)
            {
                log.Debug(ex);
            }
            return false;
        }

        /// <summary>
        /// Valid strings come back unchanged and null becomes ""; only strings failing the check
        /// are rebuilt character by character without the invalid characters.
        /// </summary>
        private static string GetValidString(string str)
        {
            if (str != null && !PropertyUtil.HasValidXmlChars(str))
            {
                StringBuilder stringBuilder = new StringBuilder(str.Length);
                for (int i = 0; i < str.Length; i++)
                {
                    char c = str[i];
                    if (XmlConvert.IsXmlChar(c))
                    {
                        stringBuilder.Append(c);
                    }
                }
                return stringBuilder.ToString();
            }
            return str ?? "";
        }

        /// <summary>
        /// Each TryParse result is ignored, so bad input yields Guid.Empty, 0, 0.0, false or
        /// DateTime.MinValue; String and unknown types return the text itself, or "" for null.
        /// </summary>
        public static object GetValue(string value, PropertyType type)
        {
            switch (type)
            {
                case PropertyType.Null:
                    return null;
                case PropertyType.Guid:
                    Guid guid;
                    Guid.TryParse(value, out guid);
                    return guid;
                case PropertyType.Integer:
                    long integer;
                    long.TryParse(value, out integer);
                    return integer;
                case PropertyType.Float:
                    double number;
                    // Commas become dots so that a double written by ToString under a
                    // comma-decimal culture parses back: "3,14" gives 3.14, while "1,000.5"
                    // becomes "1.000.5", fails and gives 0.
                    double.TryParse(value?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                    return number;
                case PropertyType.Bool:
                    bool boolean;
                    bool.TryParse(value, out boolean);
                    return boolean;
                case PropertyType.Date:
                    DateTime date;
                    // AssumeUniversal reads the text as UTC, and ToUniversalTime brings the result
                    // back to UTC; a "yyyyMMdd" value gets midnight UTC.
                    DateTime.TryParseExact(value, PropertyUtil.dateTypes, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date);
                    return date.ToUniversalTime();
                default:
                    return value ?? "";
            }
        }

        /// <summary>
        /// Only int, uint, long and ulong count as Integer, and only float and double as Float;
        /// short, byte, decimal and other types throw NotSupportedException.
        /// </summary>
        public static string GetStringValue(object value, out PropertyType type)
        {
            if (value == null)
            {
                type = PropertyType.Null;
                return "";
            }
            if (value is Guid)
            {
                type = PropertyType.Guid;
            }
            else if (value is string)
            {
                type = PropertyType.String;
            }
            else if (value is int || value is uint || value is long || value is ulong)
            {
                type = PropertyType.Integer;
            }
            else if (value is float || value is double)
            {
                type = PropertyType.Float;
            }
            else if (value is bool)
            {
                type = PropertyType.Bool;
            }
            else
            {
                if (!(value is DateTime))
                {
                    throw new NotSupportedException(string.Format("Unsupported data type: {0}", value.GetType()));
                }
                type = PropertyType.Date;
                // Dates skip the XML filter and use the first entry of dateTypes, so GetValue can
                // read them back.
                return ((DateTime)value).ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            return PropertyUtil.GetValidString(value.ToString());
        }

        public static string GetStringValue(object value)
        {
            PropertyType propertyType;
            return PropertyUtil.GetStringValue(value, out propertyType);
        }

        /// <summary>
        /// Formats GetValue accepts for dates, tried in order.
        /// </summary>
        public static string[] dateTypes = new string[]
        {
            "yyyyMMddHHmmss",
            "yyyyMMdd"
        };

        /// <summary>
        /// For example, Integer with "age" gives "Integer_age".
        /// </summary>
        public static string GetTypeId(PropertyType type, string id)
        {
            return type.ToString() + "_" + id;
        }

        public static string GetStringId(string id)
        {
            return PropertyUtil.GetTypeId(PropertyType.String, id);
        }

        public static string GetIntegerId(string id)
        {
            return PropertyUtil.GetTypeId(PropertyType.Integer, id);
        }

        public static string GetBoolId(string id)
        {
            return PropertyUtil.GetTypeId(PropertyType.Bool, id);
        }

        public static string GetDateId(string id)
        {
            return PropertyUtil.GetTypeId(PropertyType.Date, id);
        }

        /// <summary>
        /// Uses the same type mapping as GetStringValue except that Guid is not listed and so
        /// throws NotSupportedException; null gives a null id.
        /// </summary>
        public static string GetTypeId(string id, object value, out PropertyType type)
        {
            if (value == null)
            {
                type = PropertyType.Null;
                return null;
            }
            if (value is string)
            {
                type = PropertyType.String;
            }
            else if (value is int || value is uint || value is long || value is ulong)
            {
                type = PropertyType.Integer;
            }
            else if (value is float || value is double)
            {
                type = PropertyType.Float;
            }
            else if (value is bool)
            {
                type = PropertyType.Bool;
            }
            else
            {
                if (!(value is DateTime))
                {
                    throw new NotSupportedException(string.Format("Unsupported data type: {0}", value.GetType()));
                }
                type = PropertyType.Date;
            }
            return PropertyUtil.GetTypeId(type, id);
        }

        /// <summary>
        /// Keeps only letters and digits and upper-cases them: "first-name 2" becomes "FIRSTNAME2".
        /// </summary>
        public static string GetValueKey(this string key)
        {
            return new string((from c in key
                        where char.IsLetterOrDigit(c)
                        select c).ToArray()).ToUpper();
        }
    }
}
