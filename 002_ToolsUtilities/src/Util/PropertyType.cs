using System;
using Tools.Utilities.Converters;

namespace Tools.Utilities.Util
{
    /// <summary>
    /// Kinds of values a property can hold. Null means no value.
    /// </summary>
    public enum PropertyType
    {
        Null,
        Guid,
        String,
        Integer,
        Float,
        Bool,
        Date
    }
}
