/*
 * Reads an INI file and takes the base directory from a named section and key. A missing section
 * or key, or a blank value, leaves BaseDirectory unchanged, so an earlier value survives.
 */
using System.IO;
using IniParser;
using PluginArchiver.Configuration.res;

namespace PluginArchiver.Configuration
{
    public class UplinkSettings
    {
        public DirectoryInfo BaseDirectory { get; private set; }

        public void Update(string path)
        {
            var data = new FileIniDataParser().ReadFile(path);

            var folder = data[Properties.baseDirSectionKey]?.GetKeyData(Properties.baseDirKey)?.Value;

            if (!string.IsNullOrWhiteSpace(folder))
            {
                BaseDirectory = new DirectoryInfo(folder);
            }
        }
    }
}
