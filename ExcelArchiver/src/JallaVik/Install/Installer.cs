/*
 * Registers the installer under the ExcelArchiver key, with its configuration file beside the
 * executing assembly as its location plus ".config".
 */
using System.ComponentModel;
using System.Reflection;

namespace JallaVik.Install
{
	[RunInstaller(true)]
	public class Installer : Tools.Installation.Install.Installer
	{
		protected override string InstallKey
		{
			get
			{
				return "ExcelArchiver";
			}
		}

		protected override string ConfigPath => Assembly.GetExecutingAssembly().Location + ".config";
	}
}
