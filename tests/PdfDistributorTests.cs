using System.IO;
using System.Linq;
using Archive.Data;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The PDF distributor (011), a Word add-in, run in the Office host stand-in on a document made
    /// for the run.
    /// </summary>
    public class PdfDistributorTests
    {
        const string addIn = "PdfDistributor/bin/Debug/PdfDistributor.dll";

        static string ConfigPath(OfficeHostRun run) => run.Path(".config/FennoZo/PdfDistributor/PdfDistributor.config");

        static string Document(OfficeHostRun run)
        {
            File.WriteAllText(run.Path("doc.docx"), "The text of doc.docx\n");
            return run.Path("doc.docx");
        }

        static string[] Pdfs(OfficeHostRun run, string folder = "Ann-Archive") =>
            Directory.Exists(run.Path(folder)) ? Directory.GetFiles(run.Path(folder), "*.pdf") : new string[0];

        static bool PlacementSaved(OfficeHostRun run) => Directory.GetFiles(run.Home, "user.config", SearchOption.AllDirectories).Any();

        // The ribbon's group and buttons get their labels and image at load, and are
        // shown; a configuration that cannot be had (its path is a folder) hides the buttons.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartsWithTheRibbon(bool available)
        {
            var run = new OfficeHostRun();
            if (!available)
                Directory.CreateDirectory(ConfigPath(run));
            var output = run.Run(addIn);

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("callback GetLabel(rgFennoZo) = FennoZo", output);
            Assert.Contains("callback GetLabel(rbDistribute) = Split and Distribute", output);
            Assert.Contains("callback GetImage(rbDistribute) = System.Drawing.Bitmap", output);
            Assert.Contains("callback GetLabel(rbOptions) = Distributor Options...", output);
            Assert.Contains($"callback GetVisible(rbDistribute) = {available}", output);
            Assert.Contains($"callback GetVisible(rbOptions) = {available}", output);
        }

        // The dialog offers the enabled profiles only, each with the distributions in its
        // ResourcePath ("distribute_<id>.config"); OK writes "<id>.pdf" and its metadata (the id,
        // the profile's properties, the distribution's settings) to the profile's destination.
        [Fact]
        public void DistributesTheActiveDocument()
        {
            var run = new OfficeHostRun();
            Directory.CreateDirectory(run.Path("res"));
            File.WriteAllText(run.Path("res/distribute_monthly.config"), "<configuration><Settings><Setting id=\"subject\">Monthly report</Setting></Settings></configuration>");
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath(run)));
            File.WriteAllText(ConfigPath(run), $@"<configuration><Profiles>
<DistributorProfile><Id>Off</Id><Enabled>false</Enabled><DestinationPath>%Personal\off</DestinationPath></DistributorProfile>
<DistributorProfile><Id>Reports</Id><Properties><Property id=""department"" type=""String"">Sales</Property></Properties>
<DestinationPath>%Personal\out\reports</DestinationPath><ResourcePath>{run.Path("res")}</ResourcePath></DistributorProfile></Profiles></configuration>");
            var output = run.Run(addIn, "--document", Document(run), "--action", "ribbon:rbDistribute", "--answer", "OK,OK");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("dialog \"Distribute 'doc.docx'\": Profile -> OK", output);
            Assert.Contains("'doc.docx' has been sent successfully.", output);
            Assert.False(Directory.Exists(run.Path("off")));
            var pdf = Pdfs(run, "out/reports").Single();
            Assert.StartsWith("%PDF stand-in for doc.docx\nThe text of doc.docx", File.ReadAllText(pdf));
            var dx = new DxObject(pdf + ".dx_");
            Assert.Equal(Path.GetFileNameWithoutExtension(pdf), dx.GetPropertyValue(Properties.id));
            Assert.Equal("Sales", dx.GetPropertyValue("department"));
            Assert.Equal("monthly", dx.GetStringValue("id"));
            Assert.Equal("Monthly report", dx.GetStringValue("subject"));
            Assert.True(PlacementSaved(run));
        }

        // A second send of the same document in the session asks first (OK sends
        // again, Cancel nothing); Cancel in the dialog writes nothing, not even its placement.
        [Theory]
        [InlineData(2, "OK,OK,OK,OK,OK", 2, true)]
        [InlineData(2, "OK,OK,Cancel", 1, true)]
        [InlineData(1, "Cancel", 0, false)]
        public void AsksBeforeDistributingAgain(int times, string answers, int sent, bool asked)
        {
            var run = new OfficeHostRun();
            var output = run.Run(addIn, "--document", Document(run), "--action", "ribbon:rbDistribute", "--times", times.ToString(), "--answer", answers);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(asked, output.Contains("'doc.docx' has already been distributed. Do you want to distribute it again?"));
            Assert.Equal(sent, Pdfs(run).Length);
            Assert.Equal(sent, Pdfs(run).Count(p => File.Exists(p + ".dx_")));
            Assert.Equal(sent > 0, PlacementSaved(run));
        }

        // Options starts the configured editor with the configuration file.
        [Fact]
        public void OpensOptions()
        {
            var run = new OfficeHostRun();
            var editor = run.Path("editor.sh");
            File.WriteAllText(editor, "#!/bin/sh\nprintf '%s' \"$*\" > \"$HOME/editor-arguments\"\n");
            using (var chmod = System.Diagnostics.Process.Start("chmod", $"+x \"{editor}\""))
                chmod.WaitForExit();
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath(run)));
            File.WriteAllText(ConfigPath(run), $"<configuration><ConfigEditor>{editor}</ConfigEditor><Profiles /></configuration>");
            run.Run(addIn, "--action", "ribbon:rbOptions", "--wait", "1");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(ConfigPath(run), File.ReadAllText(run.Path("editor-arguments")).Replace('\\', '/'));
        }

        // An editor that cannot be started is reported, and the add-in carries on.
        [Fact]
        public void OptionsReportAnEditorThatCannotBeStarted()
        {
            var run = new OfficeHostRun();
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath(run)));
            File.WriteAllText(ConfigPath(run), $"<configuration><ConfigEditor>{run.Path("missing-editor")}</ConfigEditor><Profiles /></configuration>");
            var output = run.Run(addIn, "--action", "ribbon:rbOptions", "--answer", "OK");

            Assert.Contains("dialog \"Archiver Error\"", output);
            Assert.Contains("0 error(s) in the add-in's callbacks", output);
        }
    }
}
