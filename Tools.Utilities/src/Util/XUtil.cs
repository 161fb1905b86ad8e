/*
 * Returns an element's attribute value, or null if the element or attribute is missing.
 */
using System.Xml.Linq;

namespace Tools.Utilities.Util
{
    public static class XUtil
    {
        public static string GetAttributeValue(this XElement elt, string key)
        {
            return elt?.Attribute(key)?.Value;
        }
    }
}
