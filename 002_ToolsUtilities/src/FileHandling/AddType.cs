namespace Tools.Utilities.FileHandling
{
    /// <summary>
    /// What to do when an added item already exists.
    /// </summary>
    public enum AddType
    {
        Error,
        Ignore,
        Replace,
        Suffix
    }
}
