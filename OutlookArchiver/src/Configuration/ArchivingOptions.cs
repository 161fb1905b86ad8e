using System;

namespace OutlookArchiver.Configuration
{
    /// <summary>
    /// What of an Outlook item is archived; the two flags combine.
    /// </summary>
    [Flags]
    public enum ArchivingOptions
    {
        BODY = 1,
        ATTACHMENTS = 2,
        BODY_AND_ATTACHMENTS = BODY | ATTACHMENTS
    }
}
