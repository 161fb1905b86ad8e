/*
 * Holds one hot-folder entry from the configuration. The type is stored as a string and only
 * parsed when GetHotFolderType is called, and the profile is looked up through the global
 * configuration on each call, so changing ProfileId or Type takes effect immediately.
 */
using System;

namespace OutlookArchiver.Configuration
{
    public class HotFolder
    {
        public string Type { get; set; }
        public string ProfileId { get; set; }
        public string Path { get; set; }
        public string BackupPath { get; set; }
        public bool Recursive { get; set; }
        public bool Enabled { get; set; }

        public HotFolderType GetHotFolderType()
        {
            HotFolderType hotFolderType;
            // Null, empty or unknown names fall back to Folder. This overload of TryParse is
            // case-sensitive, so "inbox" also becomes Folder.
            if (!Enum.TryParse<HotFolderType>(Type, out hotFolderType))
                return HotFolderType.Folder;
            return hotFolderType;
        }

        public OutlookProfile GetProfile()
        {
            // A blank ProfileId gives the default profile. An unmatched id gives null.
            return OutlookConfiguration.Current.GetProfile(ProfileId);
        }

        public HotFolder Clone()
        {
            // Every property is a string or bool, so the copy shares nothing that can change.
            return new HotFolder()
            {
                Type = this.Type,
                ProfileId = this.ProfileId,
                Path = this.Path,
                BackupPath = this.BackupPath,
                Recursive = this.Recursive,
                Enabled = this.Enabled
            };
        }

        public override string ToString()
        {
            return $"Type: {Type}"
                + $", ProfileId: {ProfileId}"
                + $", Path: {Path}"
                + $", BackupPath: {BackupPath}"
                + $", Recursive: {Recursive}"
                + $", Enabled: {Enabled}";
        }
    }
}
