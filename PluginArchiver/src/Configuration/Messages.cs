/*
 * Constant message formats for configuration loading, parsing, reading, writing and creation, each
 * a composite format for string.Format with one argument.
 */
namespace PluginArchiver.Configuration
{
    /// <summary>
    /// Log message formats of the configuration; {0} is the file path (or path list) concerned.
    /// </summary>
    public static class Messages
    {
        public const string UplinkConfigParsingException = "Uplink configuration '{0}' could not be parsed.";
        /// <summary>
        /// The list follows a CR LF line break, so it starts on its own line below the heading
        /// text.
        /// </summary>
        public const string FileListUnreadableException = "Configuration files could not be read:\r\n{0}";
        public const string UploadProfilesConfigParsingException = "Upload profiles '{0}' could not be read.";
        public const string UserSettingsConfigParsingException = "User settings '{0}' could not be read.";
        public const string UserSettingsConfigUnwritableRaiseException = "User settings '{0}' could not be written.";
        public const string TryToLoadConfiguration = "Trying to load configuration '{0}'.";
        public const string CreateConfiguration = "Configuration '{0}' could not be created.";
    }
}
