using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Word (003) and Excel (005) add-ins, each run in the Office host stand-in on a document
    /// made for the run (a plain file, its properties in the hidden ".&lt;file&gt;.properties").
    /// </summary>
    public class OfficeAddInsTests
    {
        public static TheoryData<string> Hosts => new TheoryData<string> { "Word", "Excel" };

        static string AddIn(string host) => $"{host}Archiver/bin/Debug/{host}Archiver.dll";

        static string ConfigPath(OfficeHostRun run, string host) => run.Path($".config/FennoZo/{host}Archiver/{host}Archiver.config");

        /// <summary>The add-in's configuration: one profile (Default unless isDefault is false), and a sync folder when given.</summary>
        static void Configure(OfficeHostRun run, string host, string reArchive = "Ask", int options = 1, bool original = true, bool isDefault = true, string syncFolder = null, bool autoSync = false, string editor = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath(run, host)));
            File.WriteAllText(ConfigPath(run, host), $@"<configuration><ConfigEditor>{editor}</ConfigEditor><Profiles><SyncProfile><Id>Default</Id>
<DestinationPath>%Personal\Ann-Archive</DestinationPath><Default>{isDefault.ToString().ToLower()}</Default><ArchiveOriginal>{original.ToString().ToLower()}</ArchiveOriginal>
<ReArchiveType>{reArchive}</ReArchiveType><SetArchived>true</SetArchived><ArchivingOptions>{options}</ArchivingOptions></SyncProfile></Profiles><SyncFolders>
{(syncFolder == null ? "" : $"<SyncFolder><Id>F1</Id><ProfileId>Default</ProfileId><Path>{syncFolder}</Path><Recursive>true</Recursive><Enabled>true</Enabled><AutoSync>{autoSync.ToString().ToLower()}</AutoSync></SyncFolder>")}
</SyncFolders></configuration>");
        }

        static string Document(OfficeHostRun run, string name, string properties = null)
        {
            var path = run.Path(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, $"The text of {Path.GetFileName(name)}\n");
            if (properties != null)
                File.WriteAllText(Properties(path), properties);
            return path;
        }

        static string Properties(string document) => Path.Combine(Path.GetDirectoryName(document), "." + Path.GetFileName(document) + ".properties");

        static string[] Archived(OfficeHostRun run) => Directory.Exists(run.Path("Ann-Archive"))
            ? Directory.GetFiles(run.Path("Ann-Archive"), "*", SearchOption.AllDirectories).Select(f => f.Substring(run.Path("Ann-Archive").Length + 1)).OrderBy(f => f).ToArray()
            : new string[0];

        static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        // The ribbon's labels come from the app settings and strings; the send group shows
        // with the default profile of the configuration made at the start, and hides when the
        // watcher sees that profile lose its Default mark.
        [Theory, MemberData(nameof(Hosts))]
        public void StartsWithRibbonAndWatchesTheConfiguration(string host)
        {
            var run = new OfficeHostRun();
            var runTask = Task.Run(() => run.Run(AddIn(host), "--document", Document(run, host == "Word" ? "doc.docx" : "book.xlsx"), "--wait", "4"));
            var log = run.Path($".config/FennoZo/{host}Archiver/{host}Archiver.log");
            for (var i = 0; i < 300 && !(File.Exists(log) && ReadShared(log).Contains("Finished Ribbon1_Load")); i++)
                Thread.Sleep(100);
            File.WriteAllText(ConfigPath(run, host), File.ReadAllText(ConfigPath(run, host)).Replace("<Default>true</Default>", "<Default>false</Default>"));
            var output = runTask.Result;

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("callback GetLabel(rgFennoZo) = FennoZo", output);
            Assert.Contains("callback GetLabel(rbArchive) = Send to Ann-Archive", output);
            Assert.Contains("callback GetLabel(rbOptions) = Archiving Options", output);
            Assert.Contains("callback GetVisible(rgFennoZo) = True", output);
            Assert.Contains("ribbon control rgFennoZo invalidated", output);
        }

        // A configuration that cannot be had (its path is a folder) disables the
        // add-in, hides its buttons and leaves an opened document alone; one without an enabled
        // default profile hides the send group.
        [Theory]
        [InlineData(false, "callback GetVisible(rbArchive) = False", "callback GetVisible(rbOptions) = False")]
        [InlineData(true, "callback GetVisible(rgFennoZo) = False", "callback GetVisible(rbOptions) = True")]
        public void HidesButtonsByConfiguration(bool configured, string hidden, string options)
        {
            var run = new OfficeHostRun();
            if (configured)
                Configure(run, "Word", isDefault: false);
            else
                Directory.CreateDirectory(ConfigPath(run, "Word"));
            var output = run.Run(AddIn("Word"), "--document", Document(run, "doc.docx"));

            Assert.Equal(0, run.ExitCode);
            Assert.Contains(hidden, output);
            Assert.Contains(options, output);
        }

        // "Send to" archives the active document with the default profile (the original
        // and its .dx_ metadata), stamps it archived and names it in the confirmation.
        [Theory, MemberData(nameof(Hosts))]
        public void SendsTheActiveDocumentToTheArchive(string host)
        {
            var run = new OfficeHostRun();
            var document = Document(run, host == "Word" ? "doc.docx" : "book.xlsx");
            var output = run.Run(AddIn(host), "--document", document, "--action", "ribbon:rbArchive", "--answer", "OK");

            Assert.Equal(0, run.ExitCode);
            var name = Path.GetFileName(document);
            Assert.Contains($"'{name}' has been archived.", output);
            Assert.Equal(new[] { name, name + ".dx_" }, Archived(run));
            Assert.Equal(File.ReadAllText(document), File.ReadAllText(run.Path("Ann-Archive/" + name)));
            Assert.Contains($"<_at_uri type=\"Value\">{document}</_at_uri>", File.ReadAllText(run.Path("Ann-Archive/" + name + ".dx_")));
            Assert.Contains("Custom: -at-archived|msoPropertyTypeDate|", File.ReadAllText(Properties(document)));
        }

        // The re-archive rule for a document archived before: Ignore skips it, Ask asks
        // (ReArchiveDialog), Archive archives again.
        [Theory]
        [InlineData("Ignore", "", false)]
        [InlineData("Ask", "No", false)]
        [InlineData("Ask", "Yes", true)]
        [InlineData("Archive", "", true)]
        public void AppliesTheReArchiveRule(string reArchive, string answer, bool archived)
        {
            var run = new OfficeHostRun();
            Configure(run, "Word", reArchive);
            var document = Document(run, "doc.docx", "Custom: -at-archived|msoPropertyTypeDate|2020-01-01T00:00:00.0000000Z\n");
            var output = run.Run(AddIn("Word"), "--document", document, "--action", "ribbon:rbArchive", "--answer", answer + ",OK");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(reArchive == "Ask", output.Contains("dialog \"Re-archive?\""));
            Assert.Equal(archived ? 2 : 0, Archived(run).Length);
        }

        // Export per profile: PDF with the original zipped together, XPS alone; a new
        // document (no file yet) is saved first.
        [Theory]
        [InlineData("Word", 2, true, false, "convertable/doc.pdf,original/doc.docx", "%PDF stand-in for doc.docx")]
        [InlineData("Excel", 4, false, true, "book.xps", "XPS stand-in for book.xlsx")]
        public void ExportsAsTheProfileSays(string host, int options, bool original, bool newDocument, string entries, string header)
        {
            var run = new OfficeHostRun();
            Configure(run, host, options: options, original: original);
            var document = host == "Word" ? run.Path("doc.docx") : run.Path("book.xlsx");
            if (!newDocument)
                Document(run, Path.GetFileName(document));
            run.Run(AddIn(host), "--document", document, "--action", "ribbon:rbArchive", "--answer", "OK");

            Assert.Equal(0, run.ExitCode);
            Assert.True(File.Exists(document));
            var archived = Archived(run);
            Assert.Equal(2, archived.Length);
            if (archived[0].EndsWith(".zi_"))
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(run.Path("Ann-Archive/" + archived[0])))
                {
                    Assert.Equal(entries.Split(','), zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).Where(n => !n.StartsWith("_")).OrderBy(n => n));
                    using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry(entries.Split(',')[0]))))
                        Assert.StartsWith(header, reader.ReadToEnd());
                }
            else
            {
                Assert.Equal(entries, archived[0]);
                Assert.StartsWith(header, File.ReadAllText(run.Path("Ann-Archive/" + archived[0])));
            }
        }

        // Saving a document inside a sync folder shows SyncDialog, writes id, version,
        // first version and title into the document and archives it under the folder's profile,
        // in the document's subfolder; the send button is disabled there.
        [Theory, MemberData(nameof(Hosts))]
        public void SyncsADocumentSavedInASyncFolder(string host)
        {
            var run = new OfficeHostRun();
            Configure(run, host, syncFolder: run.Path("sync"));
            var document = Document(run, host == "Word" ? "sync/sub/doc.docx" : "sync/sub/book.xlsx");
            var output = run.Run(AddIn(host), "--document", document, "--action", "save", "--answer", "Yes");

            Assert.Equal(0, run.ExitCode);
            var name = Path.GetFileName(document);
            Assert.Contains($"dialog \"Archive document\": Do you want to archive this document? | Version | 1 | Title | {name}", output);
            Assert.Contains("ribbon control rbArchive invalidated", output);
            var properties = File.ReadAllText(Properties(document));
            var id = properties.Split('\n').Single(l => l.StartsWith("Custom: _at_id|")).Split('|')[2];
            Assert.Contains($"Custom: _at_firstVersion|msoPropertyTypeString|{id}", properties);
            Assert.Contains($"Custom: _at_path|msoPropertyTypeString|F1|SUB\\\\{name.ToUpper()}", properties);
            Assert.Contains("Custom: _at_version|msoPropertyTypeNumber|1", properties);
            Assert.Contains($"Custom: -at-title|msoPropertyTypeString|{name}", properties);
            Assert.Equal(new[] { "sub/" + name, "sub/" + name + ".dx_" }, Archived(run));
            Assert.Contains($"<_at_id type=\"Value\">{id}</_at_id>", File.ReadAllText(run.Path("Ann-Archive/sub/" + name + ".dx_")));
        }

        // Outside any sync folder the save goes on without archiving; AutoSync
        // archives without asking; No in SyncDialog neither archives nor writes anything.
        [Theory]
        [InlineData("Word", false, false, "", false)]
        [InlineData("Excel", true, true, "", true)]
        [InlineData("Excel", true, false, "No", false)]
        public void SyncsOnlyWhatTheSyncFolderAsks(string host, bool inSyncFolder, bool autoSync, string answer, bool archived)
        {
            var run = new OfficeHostRun();
            Configure(run, host, syncFolder: run.Path("sync"), autoSync: autoSync);
            var document = Document(run, inSyncFolder ? "sync/book.xlsx" : "doc.docx");
            var output = run.Run(AddIn(host), "--document", document, "--action", "save", "--answer", answer);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(inSyncFolder && !autoSync, output.Contains("dialog \"Archive document\""));
            Assert.Contains("BuiltIn: Last save time|", File.ReadAllText(Properties(document)));
            Assert.Equal(archived, File.ReadAllText(Properties(document)).Contains("_at_id"));
            Assert.Equal(archived ? 2 : 0, Archived(run).Length);
        }

        // Options starts the configured editor with the configuration file; User Settings
        // saves the dialog's settings to the user settings file.
        [Theory, MemberData(nameof(Hosts))]
        public void OpensOptionsAndSavesUserSettings(string host)
        {
            var run = new OfficeHostRun();
            var editor = run.Path("editor.sh");
            File.WriteAllText(editor, "#!/bin/sh\nprintf '%s' \"$*\" > \"$HOME/editor-arguments\"\n");
            Process("chmod", $"+x \"{editor}\"");
            Configure(run, host, editor: editor);
            run.Run(AddIn(host), "--action", "ribbon:rbOptions", "--wait", "1");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(ConfigPath(run, host), File.ReadAllText(run.Path("editor-arguments")).Replace('\\', '/'));

            var output = run.Run(AddIn(host), "--action", "ribbon:rbUserSettings", "--answer", "OK");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("dialog \"User Settings\"", output);
            Assert.Contains("<Setting id=\"language\">eng</Setting>", File.ReadAllText(run.Path($".config/FennoZo/{host}Archiver/UserSettings.config")));
        }

        // With no editor set, a configuration file that no program opens is reported, and
        // the add-in carries on.
        [Fact]
        public void OptionsReportAConfigurationFileThatCannotBeOpened()
        {
            var run = new OfficeHostRun();
            Configure(run, "Word");
            var output = run.Run(AddIn("Word"), "--action", "ribbon:rbOptions", "--answer", "OK");

            Assert.Contains("dialog \"Archiver Error\"", output);
            Assert.Contains("0 error(s) in the add-in's callbacks", output);
        }

        static void Process(string file, string arguments)
        {
            using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, arguments) { UseShellExecute = false }))
                process.WaitForExit();
        }
    }
}
