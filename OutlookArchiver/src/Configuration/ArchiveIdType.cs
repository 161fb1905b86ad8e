namespace OutlookArchiver.Configuration
{
    /// <summary>
    /// What identifies a sent mail between ItemSend and its copy in Sent Items.
    /// </summary>
    public enum ArchiveIdType
    {
        ConversationIndex,
        Subject
    }
}
