namespace PluginArchiver.Configuration.res
{
    /// <summary>
    /// Fixed keys and formats of the configuration: language ids (three-letter ISO names, as the
    /// add-ins match them against CultureInfo.ThreeLetterISOLanguageName), user setting names,
    /// the uplink INI section and key. An entry read through .Value is a class with a Value
    /// constant.
    /// </summary>
    public static class Properties
    {
        public const string eng_US_Id = "eng";
        public const string fre_FR_Id = "fra";
        public const string ger_DE_Id = "deu";
        public const string ita_IT_Id = "ita";

        public const string language = "language";
        public const string archiverOptionsEditorEnabled = "archiverOptionsEditorEnabled";

        public const string baseDirSectionKey = "Uplink";
        public const string baseDirKey = "BaseDirectory";

        public static class syncFolderToStringFormat
        {
            public const string Value = "SyncFolder {{ Id = {0}, ProfileId = {1}, Path = {2}, Recursive = {3}, Enabled = {4} }}";
        }
    }

    public static class exportPdfCommandLineFileExtension
    {
        public const string Value = ".pdf";
    }

    public static class exportXpsCommandLineFileExtension
    {
        public const string Value = ".xps";
    }
}
