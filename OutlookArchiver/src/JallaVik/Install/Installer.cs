/*
 * Supplies the inherited installer with a fixed install key and this assembly's config file path.
 */
using System.Configuration.Install;
using System.Reflection;
using System.Windows.Forms;

namespace JallaVik.Install
{
    [System.ComponentModel.RunInstaller(true)]
    public class Installer : Tools.Installation.Install.Installer
    {
        protected override string InstallKey { get => "OutlookArchiver"; }

        /// <summary>
        /// The config file sits beside the assembly: Archiver.exe gives Archiver.exe.config.
        /// </summary>
        protected override string ConfigPath { get => Assembly.GetExecutingAssembly().Location + ".config"; }
    }
}
