using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        const string installation = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <KeyVals><KeyValue key=""supplier"" value=""{0}"" /></KeyVals>
  <InstallConfigurations>
    <InstallConfiguration>
      <Key>ExcelArchiver|OutlookArchiver</Key>
      <configuration>
        <appSettings>
          <add key=""applicationSupplier"" value=""{{$supplier}}"" />
          <add key=""destinationPath"" value=""{{$destination}}"" />
          <add key=""installedFrom"" value=""{{$INSTALLDIR}}"" />
        </appSettings>
      </configuration>
    </InstallConfiguration>
  </InstallConfigurations>
</configuration>";

        /// <summary>Copies the add-in's build output and runs its installer as the installer host does.</summary>
        static XElement Install(string addInFolder, string assembly, string machineSupplier, params string[] parameters)
        {
            var dir = TestUtil.NewDirectory().Replace('\\', '/');
            var addIn = Path.Combine(dir, "addin");
            Directory.CreateDirectory(addIn);
            foreach (var file in Directory.GetFiles(Path.Combine(OfficeHostRun.Root, addInFolder, "bin/Debug")))
                File.Copy(file, Path.Combine(addIn, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(dir, "installation.config"), string.Format(installation, "Supplier"));
            if (machineSupplier != null)
                File.WriteAllText(Path.Combine(dir, $"installation - {Environment.MachineName}.config"), string.Format(installation, machineSupplier));

            var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(OfficeHostRun.Root, "stubs/InstallerHost/bin/Debug/InstallerHost.exe"), Path.Combine(addIn, assembly) }
                .Concat(parameters.Select(p => p.Replace("<dir>", dir))).Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            return XDocument.Load(Path.Combine(addIn, assembly + ".config")).Descendants("appSettings").Single();
        }

        static string Setting(XElement appSettings, string key) => (string)appSettings.Elements("add").SingleOrDefault(e => (string)e.Attribute("key") == key)?.Attribute("value");

        // Job 20: installing an add-in applies installation.config to its .dll.config.
        [Theory]
        [InlineData("013_OutlookArchiver", "OutlookArchiver.dll")]
        [InlineData("005_ExcelArchiver", "ExcelArchiver.dll")]
        public void InstallAppliesTheInstallationToTheAddInsConfig(string addInFolder, string assembly)
        {
            var appSettings = Install(addInFolder, assembly, null, "/Install=True", "/Setup=<dir>/setup.exe", "/destination=<dir>/archive");

            Assert.Equal("Supplier", Setting(appSettings, "applicationSupplier"));
            Assert.EndsWith("/archive", Setting(appSettings, "destinationPath"));
            Assert.EndsWith("/addin", Setting(appSettings, "installedFrom"));
        }

        [Fact]
        public void AMachineNamedFileWinsAndNothingChangesWithoutInstall()
        {
            Assert.Equal("Machine", Setting(Install("013_OutlookArchiver", "OutlookArchiver.dll", "Machine", "/Install=True", "/Setup=<dir>/setup.exe"), "applicationSupplier"));
            Assert.Null(Setting(Install("013_OutlookArchiver", "OutlookArchiver.dll", "Machine", "/Install=False", "/Setup=<dir>/setup.exe"), "installedFrom"));
        }
    }
}
