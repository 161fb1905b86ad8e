using System;

namespace Tools.Utilities.Util
{
    /// <summary>
    /// Kinds of values a property can hold. Null means no value. The other parts' spellings are
    /// members of the same value, so that a stored name means the same type in every part.
    /// </summary>
    public enum PropertyType
    {
        Null,
        Guid,
        String,
        Integer,
        Float,
        Bool,
        Date,
        none = Null,
        Unknown = Null,
        Value = String,
        STRING = String,
        LONG = Integer,
        INTEGER = Integer,
        DOUBLE = Float,
        BOOLEAN = Bool,
        DATE = Date
    }
}
