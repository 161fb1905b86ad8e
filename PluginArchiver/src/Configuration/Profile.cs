/*
 * Defines the archiving profile types stored in configuration files. Profile adapts
 * Configuration_V2.Profile: an unset Enabled reads as true, DestinationPath is kept in HotFolder
 * but serialized only under its own name, and Initialize formats it with environment, user-setting
 * and caller arguments. OfficeProfile adds archive options and stores DxObject inside a CDATA
 * element. Each Clone copies the base fields first and then its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Archive.Data;
using System.Xml;
using System.Xml.Serialization;
using Tools.Utilities.Util;

namespace PluginArchiver.Configuration
{
    public abstract class Profile : Configuration_V2.Profile
    {
        // Properties

        [XmlIgnore]
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set { _IsReadOnly = value; }
        }

        /// <summary>
        /// Hides the nullable base Enabled, so a missing value reads as true.
        /// </summary>
        public new bool Enabled
        {
            get { return base.Enabled ?? true; }
            set { base.Enabled = value; }
        }

        public string DestinationPath
        {
            get { return HotFolder; }
            set { HotFolder = value; }
        }

        /// <summary>
        /// XmlSerializer's ShouldSerialize pattern keeps HotFolder out of the output, so the value
        /// is written once, as DestinationPath.
        /// </summary>
        public bool ShouldSerializeHotFolder() => false;

        public bool Default
        {
            get { return _Default; }
            set { _Default = value; }
        }

        public string AdvancedOptions
        {
            get { return _AdvancedOptions; }
            set { _AdvancedOptions = value; }
        }

        // Methods

        public override object[] Initialize(params object[] args)
        {
            // Arguments are ordered environment info, then user-setting args, then caller args, so
            // placeholder indices in DestinationPath count from the environment values; the array
            // base.Initialize returns is used for formatting.
            args = base.Initialize(SysInfoUtil.EnvInfoArgs.Concat(Configuration.UserSettings.GetArgs()).Concat(args).ToArray());

            DestinationPath = PathUtil.ResolveSpecialPath(string.Format(DestinationPath, args));

            return args;
        }

        public Dictionary<string, string> GetAdvancedOptionDict()
        {
            // Returns null rather than an empty dictionary when no options are set.
            if (string.IsNullOrWhiteSpace(AdvancedOptions)) return null;

            // Entries split on '|', and each splits on its first ':' only, so
            // "Mode:fast|Path:C:\x" gives Mode→fast and Path→C:\x. An entry without ':' maps to
            // itself, and keys repeated in any case make ToDictionary throw.
            return AdvancedOptions.Split('|').Select(x =>
            {
                var vs = x.Split(new char[] { ':' }, 2);
                return new KeyValuePair<string, string>(vs[0], vs.Last());
            }).ToDictionary(x => x.Key, x => x.Value, System.StringComparer.OrdinalIgnoreCase);
        }

        private bool _Default;
        private string _AdvancedOptions;

        /// <summary>
        /// IsReadOnly is not copied, so a clone starts with it false.
        /// </summary>
        public T Clone<T>() where T : Profile, new()
        {
            var profile = base.Clone<T>();

            // This very field
            profile.Default = Default;
            profile.AdvancedOptions = AdvancedOptions;

            return profile;
        }

        public override string ToString() => $"{base.ToString()}DestinationPath: {DestinationPath}{Environment.NewLine}Default: {Default}{Environment.NewLine}AdvancedOptions: {AdvancedOptions}{Environment.NewLine}";

        private bool _IsReadOnly;
    }

    public abstract class OfficeProfile : Profile
    {
        private bool _ArchiveOriginal;

        private int _ArchiveType;

        private string _ReArchiveType;

        private bool _SetArchived;

        private int _ArchivingOptions;

        private DxObject _DxObject;

        // Properties List

        public bool ArchiveOriginal
        {
            get { return _ArchiveOriginal; }
            set { _ArchiveOriginal = value; }
        }

        public int ArchiveType
        {
            get { return _ArchiveType; }
            set { _ArchiveType = value; }
        }

        public string ReArchiveType
        {
            get { return _ReArchiveType; }
            set { _ReArchiveType = value; }
        }

        public bool SetArchived
        {
            get { return _SetArchived; }
            set { _SetArchived = value; }
        }

        public int ArchivingOptions
        {
            get { return _ArchivingOptions; }
            set { _ArchivingOptions = value; }
        }

        [XmlIgnore]
        public DxObject DxObject
        {
            get { return _DxObject; }
            set { _DxObject = value; }
        }

        /// <summary>
        /// The XML form of DxObject, written as CDATA of its ToString text and read back through
        /// DxObject.Create; blank content gives null.
        /// </summary>
        [XmlElement("DxObject")]
        public XmlCDataSection DxObjectCDATA
        {
            get
            {
                if (DxObject == null) return null;
                var doc = new XmlDocument();
                return doc.CreateCDataSection(DxObject.ToString());
            }
            set
            {
                DxObject = string.IsNullOrWhiteSpace(value.Value) ? null : DxObject.Create(value.Value);
            }
        }

        // Methods List

        public ReArchiveType GetReArchiveType()
        {
            ReArchiveType reArchiveType;

            // Numeric strings also parse; null or unparsable text falls back to Ask.
            if (System.Enum.TryParse(ReArchiveType, out reArchiveType)) return reArchiveType;

            return PluginArchiver.Configuration.ReArchiveType.Ask;
        }

        public T Clone<T>() where T : OfficeProfile, new()
        {
            var profile = base.Clone<T>();

            // This very field
            profile.ArchiveOriginal = ArchiveOriginal;

            profile.ArchiveType = ArchiveType;
            profile.ReArchiveType = ReArchiveType;

            profile.SetArchived = SetArchived;
            profile.ArchivingOptions = ArchivingOptions;

            // The DxObject is cloned so the copy and the source do not share one instance.
            profile.DxObject = DxObject != null ? DxObject.Clone() : null;

            return profile;
        }
    }
}
