namespace Configuration {
    /// <summary>
    /// The other parts' spellings are members of the same value: None, Unknown and ReadOnly
    /// leave a property as it is, Value replaces it, MultiValue appends, Remove deletes.
    /// </summary>
    public enum EditType {
        Ignore,
        TryAdd,
        Replace,
        Append,
        Delete,
        None = Ignore,
        Unknown = Ignore,
        ReadOnly = Ignore,
        Value = Replace,
        MultiValue = Append,
        Remove = Delete
    }
}
