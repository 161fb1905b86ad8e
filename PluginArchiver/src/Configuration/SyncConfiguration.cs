/*
 * Holds the XML-serialized sync profiles and sync folders and answers lookups on them. Profile
 * queries run through GetProfiles, which applies a composed filter and hands out clones instead of
 * the stored instances. The enabled and editable variants each wrap the previous query with one
 * more condition placed before the caller's filter. GetSyncFolder maps a path to the most specific
 * matching folder. Create supplies the defaults that GetCurrent passes to the generic loader, and
 * Initialize forwards the loader's arguments to every profile once the base succeeds.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Archive.Data;
using Tools.Utilities.Util;

#endregion

namespace PluginArchiver.Configuration
{
    [XmlRoot("configuration")]
    public class SyncConfiguration : OfficeConfiguration<SyncConfiguration>
    {
        /// <summary>
        /// Both lists are read with LINQ, which throws ArgumentNullException on a null source, so
        /// Profiles and SyncFolders must be set before any query, as Create does.
        /// </summary>
        public List<SyncProfile> Profiles { get; set; }
        public List<SyncFolder> SyncFolders { get; set; }

        /// <summary>
        /// Compares Id with ordinal, case-sensitive string equality and takes the first hit, so
        /// with duplicate Ids the earlier entry wins. No match yields null through the ?. before
        /// Clone.
        /// </summary>
        public SyncProfile GetProfile(string id)
        {
            return Profiles.FirstOrDefault(d => d.Id == id)?.Clone();
        }

        /// <summary>
        /// A null filter accepts every profile. The query is lazy: Clone runs while the result is
        /// enumerated, so each enumeration produces new SyncProfile objects.
        /// </summary>
        public IEnumerable<SyncProfile> GetProfiles(Func<SyncProfile, bool> filter = null)
        {
            return Profiles.Where(d => filter?.Invoke(d) ?? true).Select(d => d.Clone());
        }

        /// <summary>
        /// Disabled profiles are rejected before the caller's filter runs, so that filter only ever
        /// sees enabled profiles.
        /// </summary>
        public IEnumerable<SyncProfile> GetEnabledProfiles(Func<SyncProfile, bool> filter = null)
        {
            return GetProfiles(d =>
            {
                if (!d.Enabled)
                    return false;

                return filter?.Invoke(d) ?? true;
            });
        }

        /// <summary>
        /// The nested lambdas test in this order: Enabled first, then IsReadOnly, then the caller's
        /// filter.
        /// </summary>
        public IEnumerable<SyncProfile> GetEnabledEditableProfiles(Func<SyncProfile, bool> filter = null)
        {
            return GetEnabledProfiles(d =>
            {
                if (d.IsReadOnly)
                    return false;

                return filter?.Invoke(d) ?? true;
            });
        }

        /// <summary>
        /// Returns the stored SyncFolder instances, not clones. The query is lazy, so it reflects
        /// SyncFolders as it stands when enumerated.
        /// </summary>
        public IEnumerable<SyncFolder> GetEnabledSyncFolders()
        {
            return SyncFolders.Where(d => d.Enabled);
        }

        /// <summary>
        /// Folders with blank paths are skipped, and the rest are tried from longest path to
        /// shortest so that a nested folder wins. For example, with C:\Sync1 (8 chars) and
        /// C:\Sync1\Sub (12 chars), the latter is tested first. Enabled is not checked here, and
        /// null is returned when nothing matches.
        /// </summary>
        public SyncFolder GetSyncFolder(string path)
        {
            return SyncFolders.Where(d => !string.IsNullOrWhiteSpace(d.Path))
                              .OrderByDescending(d => d.Path.Length)
                              .FirstOrDefault(d =>
                              {
                                  // A recursive folder matches whenever PathUtil.IsChildPath(path,
                                  // d.Path) holds.
                                  if (d.Recursive)
                                  {
                                      return PathUtil.IsChildPath(path, d.Path);
                                  }

                                  return PathUtil.GetRelativePath(path, d.Path) == syncFolderFileEnding;
                              });
        }

        /// <summary>
        /// Profiles are initialized, each with the same args, only after the base returns true.
        /// When the base fails, no profile is touched and false is returned.
        /// </summary>
        public override bool Initialize(params object[] args)
        {
            if (base.Initialize(args))
            {
                Profiles.ForEach(profile => profile.Initialize(args));
                return true;
            }

            return false;
        }

        // Defaults of Create and the relative path of a file's folder in a non-recursive sync
        // folder (callers pass the folder of the document, so it is the folder itself).
        private const string syncFolderFileEnding = "";
        private const string defaultOfficeProfileId = "Default";
        private const string hiddenOfficeProfileId = "Hidden";
        private const string hiddenOfficeProfileSubfolder = @"\Hidden";
        private const string hiddenOfficeProfileArchivingCategory = "Hidden";
        private const string fsArchivingSource = "File system";
        private const string autoArchivingDate = "Auto";
        private const string hotFolderProfile1Id = "HotFolder1";
        private const string hotFolderProfile2Id = "HotFolder2";
        private const string hotFolderProfile3Id = "HotFolder3";
        /// <summary>
        /// Each path is both a folder's Path and the input to IdUtil.GetId for its Id, so changing
        /// a constant changes both.
        /// </summary>
        private const string sync1Folder = @"C:\Sync1";
        private const string sync2Folder = @"C:\Sync2";
        private const string sync3Folder = @"C:\Sync3";
        private const string logLevel = "DEBUG";

        /// <summary>
        /// Builds five profiles and three sync folders: two office profiles and three hot-folder
        /// profiles. Default is the only profile marked as default. Hidden archives into a
        /// subfolder appended to the shared destination path and carries an extra category
        /// property.
        /// </summary>
        protected static SyncConfiguration Create()
        {
            var config = new SyncConfiguration();

            // ArchivingOptions is an int property: the enum values below are cast to int.
            config.Profiles = new List<SyncProfile>
            {
                new SyncProfile
                {
                    // Both office profiles keep the original, ask before re-archiving, mark the
                    // item archived and produce MSG. They differ only in destination, the Default
                    // flag and Hidden's extra property.
                    Id               = defaultOfficeProfileId,
                    DestinationPath  = Configuration.destinationPath,
                    ArchiveOriginal  = true,
                    ReArchiveType    = ReArchiveType.Ask.ToString(),
                    SetArchived      = true,
                    ArchivingOptions = (int)ArchivingOptions.MSG,
                    Default          = true,
                    Enabled          = true,

                    Properties = new List<global::Configuration.Property>
                    {
                        // Each Property pairs a property id with a string value. archivingDate
                        // gets the constant Auto rather than a concrete date.
                        new global::Configuration.Property(Properties.archivingSource, fsArchivingSource),
                        new global::Configuration.Property(Properties.archivingDate, autoArchivingDate)
                    },

                    TitlePropertyId   = Properties.title,
                    SubjectPropertyId = Properties.subject
                },
                new SyncProfile
                {
                    Id               = hiddenOfficeProfileId,
                    DestinationPath  = Configuration.destinationPath + hiddenOfficeProfileSubfolder,
                    ArchiveOriginal  = true,
                    ReArchiveType    = ReArchiveType.Ask.ToString(),
                    SetArchived      = true,
                    ArchivingOptions = (int)ArchivingOptions.MSG,
                    Default          = false,
                    Enabled          = true,

                    Properties = new List<global::Configuration.Property>
                    {
                        // Hidden has the same source and date values as Default, plus an
                        // archivingCategory property set to the Hidden constant.
                        new global::Configuration.Property(Properties.archivingSource,   fsArchivingSource),
                        new global::Configuration.Property(Properties.archivingCategory, hiddenOfficeProfileArchivingCategory),
                        new global::Configuration.Property(Properties.archivingDate,     autoArchivingDate)
                    },

                    TitlePropertyId   = Properties.title,
                    SubjectPropertyId = Properties.subject
                },
                new SyncProfile
                {
                    Id              = hotFolderProfile1Id,
                    DestinationPath = Configuration.destinationPath,
                    ArchiveOriginal = false,
                    ReArchiveType   = ReArchiveType.Archive.ToString(),
                    SetArchived     = true,

                    ArchivingOptions = (int)ArchivingOptions.MSG,
                    Default          = false,
                    Enabled          = true,

                    DxObject = new DxObject(new XDocument(
                                                          new XElement("rules",
                                                                       new XElement("searchfilter",
                                                                                    new XElement("c", new XAttribute("ref", Properties.title)),
                                                                                    new XElement("a", new XAttribute("ref", Properties.ArchivedFile), bool.TrueString)
                                                                                   )
                                                                      )
                                                         )
                                              ),

                    TitlePropertyId   = Properties.title,
                    SubjectPropertyId = Properties.subject
                },
                new SyncProfile
                {
                    Id              = hotFolderProfile2Id,
                    DestinationPath = Configuration.destinationPath,
                    ArchiveOriginal = true,
                    ReArchiveType   = ReArchiveType.Archive.ToString(),
                    SetArchived     = true,

                    ArchivingOptions = (int)ArchivingOptions.PDF,
                    Default          = false,
                    Enabled          = true,

                    DxObject = new DxObject(new XDocument(
                                                          new XElement("rules",
                                                                       new XElement("searchfilter",
                                                                                    new XElement("c", new XAttribute("ref", Properties.title)),
                                                                                    new XElement("a", new XAttribute("ref", Properties.ArchivedFile), bool.TrueString)
                                                                                   )
                                                                      )
                                                         )
                                              ),

                    TitlePropertyId   = Properties.title,
                    SubjectPropertyId = Properties.subject
                },
                new SyncProfile
                {
                    Id              = hotFolderProfile3Id,
                    DestinationPath = Configuration.destinationPath,
                    ArchiveOriginal = false,
                    ReArchiveType   = ReArchiveType.Archive.ToString(),
                    SetArchived     = true,

                    ArchivingOptions = (int)ArchivingOptions.PDF,
                    Default          = false,
                    Enabled          = true,

                    DxObject = new DxObject(new XDocument(
                                                          new XElement("rules",
                                                                       new XElement("searchfilter",
                                                                                    new XElement("c", new XAttribute("ref", Properties.title)),
                                                                                    new XElement("a", new XAttribute("ref", Properties.ArchivedFile), bool.TrueString)
                                                                                   )
                                                                      )
                                                         )
                                              ),

                    TitlePropertyId   = Properties.title,
                    SubjectPropertyId = Properties.subject
                }
            };

            // Each folder links by ProfileId to one hot-folder profile. Those three profiles
            // re-archive without asking, mark items archived, and share the same DxObject rules
            // document: a searchfilter with a c element referencing the title property and an a
            // element referencing ArchivedFile with the text True. HotFolder1 produces MSG without
            // the original, HotFolder2 produces PDF with it, and HotFolder3 produces PDF without
            // it. All three folders are recursive but disabled.
            config.SyncFolders = new List<SyncFolder>
            {
                new SyncFolder
                {
                    Id        = IdUtil.GetId(sync1Folder),
                    ProfileId = hotFolderProfile1Id,
                    Path      = sync1Folder,
                    Recursive = true,
                    Enabled   = false,
                },
                new SyncFolder
                {
                    Id        = IdUtil.GetId(sync2Folder),
                    ProfileId = hotFolderProfile2Id,
                    Path      = sync2Folder,
                    Recursive = true,
                    Enabled   = false,
                },
                new SyncFolder
                {
                    Id        = IdUtil.GetId(sync3Folder),
                    ProfileId = hotFolderProfile3Id,
                    Path      = sync3Folder,
                    Recursive = true,
                    Enabled   = false,
                }
            };

            config.ConfigEditor = Configuration.defaultConfigEditor;
            config.LogLevel     = logLevel;

            return config;
        }

        // ==================================================================

        public new static SyncConfiguration Current => Configuration<SyncConfiguration>.current ?? GetCurrent(true, true);

        /// <summary>
        /// Hides the base GetCurrent so that calls on this type return a SyncConfiguration, passing
        /// Create and both flags to Configuration&lt;SyncConfiguration&gt;.GetCurrent. The Current
        /// property returns the cached instance when one exists and otherwise calls this method
        /// with refresh and initialize both true.
        /// </summary>
        public new static SyncConfiguration GetCurrent(bool refresh = true, bool initialize = true)
        {
            return Configuration<SyncConfiguration>.GetCurrent(refresh, initialize, Create);
        }
    }
}
