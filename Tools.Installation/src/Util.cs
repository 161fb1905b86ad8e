/*
 * Fills placeholders across a whole object graph by reflection. Every writable public string
 * property is passed through ParseUtil.ReplaceKeyValues. Collections and other reference-type
 * properties are walked recursively.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tools.Utilities.Util;

namespace Tools.Installation
{
  public static class Util
  {
    #region Methods

    public static void ReplaceKeyValues(object obj, IEnumerable<KeyValuePair<string, object>> keyVals)
    {
      if (obj != null)
        foreach (PropertyInfo propertyInfo in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead))
        {
          // Strings are checked first because string is itself IEnumerable and would otherwise be
          // walked character by character.
          if (propertyInfo.PropertyType == typeof(string))
          {
            // Read-only string properties are left as they are.
            if (propertyInfo.CanWrite)
              propertyInfo.SetValue(obj, ParseUtil.ReplaceKeyValues((string)propertyInfo.GetValue(obj, null), keyVals), null);
          }
          else if (typeof(System.Collections.IEnumerable).IsAssignableFrom(propertyInfo.PropertyType))
          {
            var values = propertyInfo.GetValue(obj, null);
            // Each item is processed in place, so strings in a List of KeyValuePair have their Key
            // and Value replaced.
            if (values != null)
              foreach (object item in (System.Collections.IEnumerable)values)
                Util.ReplaceKeyValues(item, keyVals);
          }
          else if (!propertyInfo.PropertyType.IsValueType)
            Util.ReplaceKeyValues(propertyInfo.GetValue(obj, null), keyVals);
        }
    }

    #endregion
  }
}
