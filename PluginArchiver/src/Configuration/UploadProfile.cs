/*
 * Upload profile whose Enabled defaults to true when the base nullable value is unset. Initialize
 * puts environment arguments first, then user-setting arguments, then the caller's, and formats
 * HotFolder with the resulting args before resolving special paths.
 */
#nullable enable

using System.Linq;
using Configuration;
using Tools.Utilities.Util;

namespace PluginArchiver.Configuration
{
    public class UploadProfile : PluginArchiver.Configuration_V2.Profile
    {
        public new bool Enabled { get => base.Enabled ?? true; set => base.Enabled = value; }

        public override object[] Initialize(params object[] args)
        {
            args = base.Initialize(SysInfoUtil.EnvInfoArgs.Concat(Configuration.UserSettings.GetArgs()).Concat(args).ToArray());

            HotFolder = PathUtil.ResolveSpecialPath(string.Format(HotFolder, args));

            return args;
        }
    }
}
