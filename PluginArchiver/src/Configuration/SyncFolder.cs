/*
 * Describes one watched folder and the Id of the SyncProfile it uses. GetProfile looks that Id up
 * in SyncConfiguration.Current on every call, giving a fresh clone or null when no profile
 * matches. Clone copies all seven properties into a new instance.
 */
using Tools.Utilities.Util;

#nullable enable

namespace PluginArchiver.Configuration
{
    public class SyncFolder
    {
        public string        Id             { get; set; }
        public string        ProfileId      { get; set; }
        public string?       Path           { get; set; }
        public string?       BackupPath     { get; set; }
        public bool          Recursive      { get; set; }
        public bool          Enabled        { get; set; }
        public bool          AutoSync       { get; set; }
        public SyncProfile?  GetProfile()   => SyncConfiguration.Current.GetProfile(ProfileId);

        public SyncFolder Clone()
        {
            return new SyncFolder { Id = Id, ProfileId = ProfileId, Path = Path, BackupPath = BackupPath, Recursive = Recursive, Enabled = Enabled, AutoSync = AutoSync };
        }

        /// <summary>
        /// Fills a resource format string with five of the seven values, in this order, leaving out
        /// BackupPath and AutoSync.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                                 res.Properties.syncFolderToStringFormat.Value,
                                 Id,
                                 ProfileId,
                                 Path,
                                 Recursive,
                                 Enabled
                                );
        }
    }
}
