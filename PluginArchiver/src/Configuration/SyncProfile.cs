#region

using Archive.Data;
using Configuration;
using PluginArchiver.Configuration.res;

#endregion

namespace PluginArchiver.Configuration
{
    public class SyncProfile : OfficeProfile
    {
        /// <summary>
        ///     The GUID of the property which defines the archived DxObject title
        /// </summary>
        public string TitlePropertyId { get; set; }

        /// <summary>
        ///     The GUID of the property which defines the archived DxObject subject
        /// </summary>
        public string SubjectPropertyId { get; set; }

        // ==================================================================

        public static string GetExtension(ArchivingOptions archivingOptions) => 
          // Qualified: here ArchivingOptions alone binds to the int property, not the enum.
          (archivingOptions & PluginArchiver.Configuration.ArchivingOptions.ExportTypes) switch
          {
            PluginArchiver.Configuration.ArchivingOptions.PDF => exportPdfCommandLineFileExtension.Value,
            PluginArchiver.Configuration.ArchivingOptions.XPS => exportXpsCommandLineFileExtension.Value,
            _                    => null
          };

        /// <summary>
        /// Copies the two property ids after the base clone, which does not know about them.
        /// </summary>
        new public T Clone<T>() where T : SyncProfile, new()
        {
            var profile = base.Clone<T>();

            profile.TitlePropertyId   = this.TitlePropertyId;
            profile.SubjectPropertyId = this.SubjectPropertyId;

            return profile;
        }

        new public SyncProfile Clone()
        {
            return this.Clone<SyncProfile>();
        }
    }
}
