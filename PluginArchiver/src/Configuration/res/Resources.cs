namespace PluginArchiver.Configuration.res
{
    /// <summary>
    /// English names of the languages offered in the user settings.
    /// </summary>
    public static class Resources
    {
        public const string eng_US_EnglishName = "English";
        public const string fre_FR_EnglishName = "French";
        public const string ger_DE_EnglishName = "German";
        public const string ita_IT_EnglishName = "Italian";
    }
}
