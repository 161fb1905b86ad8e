namespace OutlookArchiver.Configuration
{
    /// <summary>
    /// Stored by name in HotFolder.Type. Inbox archives new mail as it arrives, Folder an Outlook
    /// folder and Directory a disk folder of .msg files on the timer; Single has no path, and the
    /// editor allows one.
    /// </summary>
    public enum HotFolderType
    {
        Inbox,
        Folder,
        Directory,
        Single
    }
}
