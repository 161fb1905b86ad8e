/*
 * Loads an archiver configuration from a file written into a fresh folder, then drives the
 * archiving code with it. The first test sends one document through SyncArchiver under two
 * profiles. It checks the copied file, its .dx_ metadata and the zip that the PDF option produces.
 * Two tests give ExportController and ZipStoreCreator a destination that is a plain file rather
 * than a folder, and check the error callback, the queue and the cleanup of the working folder.
 * Each test calls InitializeConfiguration first, so the static paths read from
 * PluginArchiver.Configuration.Configuration point into that test's own folder. The last test maps
 * stored re-archive strings to ReArchiveType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using PluginArchiver;
using PluginArchiver.Configuration;
using Tools.Utilities.Util;
using Xunit;

namespace Tests
{
    public class PluginArchiverTests
    {
        /// <summary>A document on disk, as the add-ins hand one to SyncArchiver.</summary>
        class FileObject : IPluginObject
        {
            /// <summary>
            /// Backing store for every property accessor below; the test sets "custom" here before
            /// archiving and later reads back the archived date that the archiver set.
            /// </summary>
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public FileObject(string path) { Uri = path; }
            /// <summary>
            /// Builds one Property per dictionary entry, so the object reports exactly the entries
            /// in Values.
            /// </summary>
            public List<global::Configuration.Property> GetProperties() => Values.Select(k => new global::Configuration.Property(k.Key, k.Value)).ToList();
            /// <summary>
            /// An unknown id gives null instead of throwing, like a document without that property.
            /// </summary>
            public object GetPropertyValue(string propertyId) => Values.TryGetValue(propertyId, out var v) ? v : null;
            public void SetPropertyValue(string propertyId, object propertyValue) => Values[propertyId] = propertyValue;
            public string Uri { get; }
            public bool Saved => true;
            /// <summary>
            /// Counts Save calls; the store test expects 2 after its two ProcessObject calls.
            /// </summary>
            public int SaveCount;
            /// <summary>
            /// Writes the source text to the target, prefixed by the extension when one is given.
            /// For example, extension ".pdf" and content "content" give ".pdfcontent". Backslashes
            /// are turned into slashes because the archiver hands out Windows-style paths.
            /// </summary>
            public void Export(object path, string extension = null) => File.WriteAllText(((string)path).Replace('\\', '/'), (extension ?? "") + File.ReadAllText(Uri.Replace('\\', '/')));
            public bool Save() { SaveCount++; return true; }
            public void Dispose() { }
        }

        /// <summary>Writes an add-in's .dll.config into a new folder and reads it as the add-ins do.</summary>
        public static string InitializeConfiguration(string ms = "2")
        {
            // NewDirectory and Child build backslash paths, so each direct file call below swaps
            // them for forward slashes first.
            var dir = TestUtil.NewDirectory();
            var config = TestUtil.Child(dir, "Archiver.dll.config");
            // The doubled braces in {{0}} leave a literal {0} in rootPath for the reading code to
            // fill in; every other path points into dir.
            File.WriteAllText(config.Replace('\\', '/'), $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""rootPath"" value=""{dir}\root\{{0}}"" />
    <add key=""uplinkConfigPath"" value=""{dir}\uplink.ini"" />
    <add key=""uploadProfilesPath"" value=""{dir}\uploadProfiles.xml"" />
    <add key=""destinationPath"" value=""{dir}\destination"" />
    <add key=""configurationPath"" value=""{dir}\SyncConfiguration.xml"" />
    <add key=""userSettingsPath"" value=""{dir}\UserSettings.xml"" />
    <add key=""language"" value=""eng"" />
    <add key=""ms"" value=""{ms}"" />
  </appSettings>
</configuration>");
            // Loads the file just written, so SyncConfiguration.GetCurrent and the static
            // Configuration paths used by the tests reflect it.
            OfficeConfiguration<SyncConfiguration>.Initialize(config, "user");
            return dir;
        }

        // The store job: a configuration read as OfficeConfiguration reads it, an object archived
        // through SyncArchiver and the export queue.
        [Fact]
        public void OneFileAndSeveralFilesAreExportedToTheDestination()
        {
            var dir = InitializeConfiguration();
            var configuration = SyncConfiguration.GetCurrent();
            // GetCurrent is expected to leave a configuration file at configurationPath.
            Assert.True(File.Exists(PluginArchiver.Configuration.Configuration.configurationPath.Replace('\\', '/')));
            var source = TestUtil.Child(dir, "report.docx");
            File.WriteAllText(source.Replace('\\', '/'), "content");

            // The asserts below expect profile to keep the plain destination while pdfProfile's
            // options and destination are changed.
            var profile = configuration.GetProfile("Default");
            var pdfProfile = configuration.GetProfile("Default");
            // With the PDF option the result is a zip holding the converted PDF and the original,
            // written to pdfProfile's destination rather than to destinationPath.
            pdfProfile.ArchivingOptions = (int)ArchivingOptions.PDF;
            pdfProfile.DestinationPath = TestUtil.Child(dir, "pdf");
            var document = new FileObject(source);
            document.Values["custom"] = "value";
            string single, several;
            // The error callback answers true. The asserts read the exported files right after
            // this block, so they rely on Stop and Dispose finishing the queued exports.
            using (var archiver = new SyncArchiver(ex => true))
            {
                // ProcessObject returns the id that is later found in the matching .dx_ metadata.
                single = archiver.ProcessObject(document, profile, "");
                several = archiver.ProcessObject(document, pdfProfile, "");
                archiver.Stop();
            }

            var destination = PluginArchiver.Configuration.Configuration.destinationPath.Replace('\\', '/');
            Assert.Equal("content", File.ReadAllText(Path.Combine(destination, "report.docx")));
            // Metadata sits next to the copy under the name plus ".dx_"; the path goes back to
            // backslashes for DxObject.
            var metadata = new Archive.Data.DxObject(TestUtil.Child(destination.Replace('/', '\\'), "report.docx.dx_"));
            Assert.Equal(single, metadata.GetPropertyValue(Archive.Data.Properties.id));
            Assert.Equal("value", metadata.GetPropertyValue("custom"));
            Assert.NotNull(metadata.GetPropertyValue(Archive.Data.Properties.archivingSource));
            // Archiving also marks the source object itself with the archived date.
            Assert.IsType<DateTime>(document.GetPropertyValue(Archive.Data.Properties.archived));
            Assert.Equal(2, document.SaveCount);

            // The zip is named with ".pdf.zi_", and its metadata file adds ".dx_" after that.
            var zipPath = Assert.Single(Directory.GetFiles(TestUtil.Child(dir, "pdf").Replace('\\', '/'), "*.pdf.zi_"));
            Assert.Equal(several, new Archive.Data.DxObject((zipPath + ".dx_").Replace('/', '\\')).GetPropertyValue(Archive.Data.Properties.id));
            using (var zip = new ZipFile(zipPath))
            {
                var names = zip.Cast<ZipEntry>().Select(e => e.Name).ToList();
                Assert.Contains("convertable/report.pdf", names);
                Assert.Contains("original/report.docx", names);
            }
            // Only .xml files may remain under rootPath, so the working folders of both exports
            // are gone.
            Assert.DoesNotContain(Directory.GetFileSystemEntries(PluginArchiver.Configuration.Configuration.rootPath.Replace('\\', '/')), p => !p.EndsWith(".xml"));
        }

        [Fact]
        public void AnExportErrorAnsweredTrueStopsTheQueue()
        {
            var dir = InitializeConfiguration();
            var errors = new List<Exception>();
            using (var controller = new ExportController(1, ex => { lock (errors) errors.Add(ex); return true; }, CancellationToken.None))
            {
                // Arguments are id, extension, destination and working root. The destination is
                // written as a file on the next line, so creating the folder there fails.
                var store = ZipStoreCreator.Create(IdUtil.GetId(), ".txt", TestUtil.Child(dir, "blocked"), PluginArchiver.Configuration.Configuration.rootPath);
                File.WriteAllText(TestUtil.Child(dir, "blocked").Replace('\\', '/'), "a file where the folder should be");
                store.AddFile(Archive.Data.Util.fileUri + "a.txt", path => File.WriteAllText(path.Replace('\\', '/'), "a"));
                Assert.True(controller.Enqueue(store));
                // Polls every 50 ms for up to 100 rounds (5 seconds) until the worker reports the
                // error.
                for (int i = 0; i < 100 && errors.Count == 0; i++) Thread.Sleep(50);
                Assert.Single(errors);
                // Once the callback has answered true, the controller accepts no more work.
                Assert.False(controller.Enqueue(store));
            }
        }

        [Fact]
        public void AFailedExportLeavesNoWorkingDirectory()
        {
            var dir = InitializeConfiguration();
            var work = TestUtil.Child(dir, "work");
            var store = ZipStoreCreator.Create(IdUtil.GetId(), ".txt", TestUtil.Child(dir, "blocked"), work);
            File.WriteAllText(TestUtil.Child(dir, "blocked").Replace('\\', '/'), "a file where the folder should be");
            store.AddFile(Archive.Data.Util.fileUri + "a.txt", path => File.WriteAllText(path.Replace('\\', '/'), "a"));
            // The static Export throws for the blocked destination, and the working folder it used
            // must still be emptied.
            Assert.ThrowsAny<Exception>(() => ExportController.Export(store));
            Assert.Empty(Directory.GetFileSystemEntries(work.Replace('\\', '/')));
        }

        /// <summary>
        /// Upper-case, mixed-case and unknown stored strings all map to one of three values;
        /// anything unrecognised falls back to Ask.
        /// </summary>
        [Theory]
        [InlineData("NO", ReArchiveType.Ignore)]
        [InlineData("Create", ReArchiveType.Ignore)]
        [InlineData("YES", ReArchiveType.Archive)]
        [InlineData("EachTime", ReArchiveType.Archive)]
        [InlineData("Replace", ReArchiveType.Archive)]
        [InlineData("ASK", ReArchiveType.Ask)]
        [InlineData("Option", ReArchiveType.Ask)]
        [InlineData("unknown", ReArchiveType.Ask)]
        public void StoredReArchiveTypesMeanTheSameInEveryAddIn(string stored, ReArchiveType expected)
        {
            Assert.Equal(expected, new SyncProfile { ReArchiveType = stored }.GetReArchiveType());
        }
    }
}
