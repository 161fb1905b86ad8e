/*
 * Tests the installer in two ways. One helper copies an add-in's build output into a fresh folder,
 * writes installation.config (and optionally a machine-named one) beside it, runs InstallerHost
 * under Mono and returns the resulting appSettings. Another deserializes an InstallConfiguration
 * fragment with XmlSerializer and installs it into a single config file. The add-in tests check
 * resolved placeholders and which installation file wins. The fragment tests check the IIS pools
 * and sites written to the file named by IIS_STANDIN_CONFIG, and the SMTP settings written into
 * the config.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Tools.Installation;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// This is a string.Format template: {0} becomes the supplier KeyValue, and doubled braces
        /// come out single. With "Supplier", the add element therefore reads value="{$supplier}",
        /// and the test expects it resolved to Supplier through KeyVals. {$destination} and
        /// {$INSTALLDIR} are expected to take the /destination parameter and the add-in folder.
        /// </summary>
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
            // Only the top level of bin/Debug is copied, and the installer works on the copy, so
            // the build output itself is left unchanged.
            foreach (var file in Directory.GetFiles(Path.Combine(OfficeHostRun.Root, addInFolder, "bin/Debug")))
                File.Copy(file, Path.Combine(addIn, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(dir, "installation.config"), string.Format(installation, "Supplier"));
            // The machine-named file carries a different supplier, so the test can tell which file
            // the installer used.
            if (machineSupplier != null)
                File.WriteAllText(Path.Combine(dir, $"installation - {Environment.MachineName}.config"), string.Format(installation, machineSupplier));

            // Each argument is wrapped in double quotes so that paths with spaces stay whole. Any
            // <dir> in a parameter becomes the temporary folder, so /Setup=<dir>/setup.exe names
            // setup.exe there.
            var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(OfficeHostRun.Root, "stubs/InstallerHost/bin/Debug/InstallerHost.exe"), Path.Combine(addIn, assembly) }
                .Concat(parameters.Select(p => p.Replace("<dir>", dir))).Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            // MONO_IOMAP=all makes Mono match paths case-insensitively and accept backslashes as
            // separators.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            // Single throws unless the written config holds exactly one appSettings element.
            return XDocument.Load(Path.Combine(addIn, assembly + ".config")).Descendants("appSettings").Single();
        }

        /// <summary>
        /// Returns null when no add element has the key or that element has no value attribute; a
        /// key present twice throws.
        /// </summary>
        static string Setting(XElement appSettings, string key) => (string)appSettings.Elements("add").SingleOrDefault(e => (string)e.Attribute("key") == key)?.Attribute("value");

        // Installing an add-in applies installation.config to its .dll.config.
        [Theory]
        [InlineData("OutlookArchiver", "OutlookArchiver.dll")]
        [InlineData("ExcelArchiver", "ExcelArchiver.dll")]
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
            Assert.Equal("Machine", Setting(Install("OutlookArchiver", "OutlookArchiver.dll", "Machine", "/Install=True", "/Setup=<dir>/setup.exe"), "applicationSupplier"));
            // With /Install=False nothing is expected to be applied, so the add-in's config has no
            // installedFrom entry.
            Assert.Null(Setting(Install("OutlookArchiver", "OutlookArchiver.dll", "Machine", "/Install=False", "/Setup=<dir>/setup.exe"), "installedFrom"));
        }

        /// <summary>Applies an InstallConfiguration, read as from an installation file, to a config file.</summary>
        static XElement Apply(string installConfiguration, string config)
        {
            var configPath = Path.Combine(TestUtil.NewDirectory().Replace('\\', '/'), "app.config");
            File.WriteAllText(configPath, config);
            ((InstallConfiguration)new XmlSerializer(typeof(InstallConfiguration)).Deserialize(new StringReader("<InstallConfiguration>" + installConfiguration + "</InstallConfiguration>"))).Install(configPath);
            return XElement.Load(configPath);
        }

        // IIS: new pools, and a new site with its applications, go in together.
        [Fact]
        public void NewPoolsAndASiteWithApplicationsAreCreated()
        {
            var iis = Path.Combine(TestUtil.NewDirectory().Replace('\\', '/'), "iis.xml");
            // The variable is set for this whole test process and names the file that the IIS
            // description is read back from below.
            Environment.SetEnvironmentVariable("IIS_STANDIN_CONFIG", iis);
            Apply(@"<IISConfiguration>
  <AppPoolConfigurations><AppPoolConfiguration><Name>Pool1</Name></AppPoolConfiguration><AppPoolConfiguration><Name>Pool2</Name></AppPoolConfiguration></AppPoolConfigurations>
  <SiteConfigurations><SiteConfiguration><Name>Site1</Name><PhysicalPath>site</PhysicalPath><Port>8081</Port><ApplicationConfigurations>
    <ApplicationConfiguration><Path>/app1</Path><PhysicalPath>app1</PhysicalPath><ApplicationPoolName>Pool1</ApplicationPoolName></ApplicationConfiguration>
    <ApplicationConfiguration><Path>/app2</Path><PhysicalPath>app2</PhysicalPath><ApplicationPoolName>Pool2</ApplicationPoolName></ApplicationConfiguration>
  </ApplicationConfigurations></SiteConfiguration></SiteConfigurations></IISConfiguration>", "<configuration />");

            var root = XElement.Load(iis);
            Assert.Equal(new[] { "Pool1", "Pool2" }, root.Element("applicationPools").Elements().Select(e => (string)e.Attribute("name")));
            // The site is expected to get a root application "/" ahead of its two configured
            // applications, which keep their given order.
            Assert.Equal(new[] { "/", "/app1", "/app2" }, root.Element("sites").Element("site").Elements("application").Select(e => (string)e.Attribute("path")));
        }

        // Mail settings: network delivery without credentials, and pickup from IIS without a directory.
        [Theory]
        [InlineData("Network", "<network host=\"mail.example.org\" />", "<network host=\"mail.example.org\" />")]
        [InlineData("PickupDirectoryFromIis", "", "")]
        public void SmtpSettingsLeaveOutWhatIsNotGiven(string deliveryMethod, string given, string written)
        {
            var config = Apply($"<configuration><system.net><mailSettings><smtp deliveryMethod=\"{deliveryMethod}\" from=\"me@example.org\">{given}</smtp></mailSettings></system.net></configuration>",
                "<configuration><system.net><mailSettings><smtp /></mailSettings></system.net></configuration>");

            var smtp = config.Descendants("smtp").Single();
            Assert.Equal(deliveryMethod, (string)smtp.Attribute("deliveryMethod"));
            // string.Concat of the child elements gives their XML text, or an empty string when
            // there are none. The Network case must therefore keep its host element exactly, and
            // the pickup case must write no children.
            Assert.Equal(written, string.Concat(smtp.Elements()));
        }
    }
}
