namespace Tools.Utilities.FileHandling
{
    /// <summary>
    /// What to do when an added item already exists. The other parts' spellings are members of
    /// the same value; Copy (File) replaces the destination and leaves the source in place.
    /// </summary>
    public enum AddType
    {
        Error,
        Ignore,
        Replace,
        Suffix,
        Copy,
        None = Error,
        DEFAULT = Suffix,
        Overwrite = Replace,
        AddUniqueStamp = Suffix,
        MoveUniqueStamp = Suffix,
        File = Copy
    }
}
