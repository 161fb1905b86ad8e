using System;

namespace OutlookArchiver.Configuration
{
    /// <summary>
    /// Archive goes straight through; Ask asks and Profile shows the profile dialog for an item
    /// without tracking id (the default on send, 12, is both).
    /// </summary>
    [Flags]
    public enum ArchiveType
    {
        None = 0,
        Archive = 1,
        Ask = 4,
        Profile = 8
    }
}
