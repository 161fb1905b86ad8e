/*
 * Tests that ExtractorStore finds and writes the entries of zip and 7-Zip archives, skips an entry
 * left without a destination, turns down paths it has no extractor for, and recognises a
 * lower-case zip extension under Turkish culture. The shared helper wires the store's Found and
 * Extracted events before Traverse runs: Found records each entry and chooses where it goes, and
 * Extracted reads back what was written.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Extraction.Data;
using Extraction.Zip;
using Ionic.Zip;
using Xunit;

namespace Tests
{
    public class ExtractionTests
    {
        /// <summary>
        /// Returns the trimmed text of each extracted file in event order and fills found with
        /// every entry's Uri; Traverse must report success.
        /// </summary>
        private static List<string> ExtractThroughTheStore(string archive, string output, List<string> found)
        {
            var extracted = new List<string>();
            using (var store = ExtractorStore.Create(ZipExtractor.extractionTypes))
            {
                // Setting DestinationPath here is what leads to extraction; the skip test shows
                // that a null destination extracts nothing.
                store.Found += (_, e) => { found.Add(e.Uri); e.DestinationPath = output; };
                store.Extracted += (_, e) => extracted.Add(File.ReadAllText(e.DestinationPath).Trim());
                Assert.True(store.Traverse(archive, CancellationToken.None));
            }
            return extracted;
        }

        // A zip and a 7-Zip archive extracted through ExtractorStore.
        [Fact]
        public void ZipAndSevenZipAreExtracted()
        {
            var dir = TestUtil.NewDirectory();
            var zipPath = TestUtil.Child(dir, "sample.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("a.txt", "alpha");
                zip.AddEntry("sub/b.pdf", "beta");
                zip.Save(zipPath.Replace('\\', '/'));
            }
            var sevenZipPath = TestUtil.Child(dir, "sample.7z");
            // The 7-Zip sample is copied from a data folder beside the test binaries instead of
            // being built like the zip.
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", "sample.7z"), sevenZipPath);

            foreach (var archive in new[] { zipPath, sevenZipPath })
            {
                var found = new List<string>();
                var output = Directory.CreateDirectory(TestUtil.Child(dir, Path.GetFileName(archive.Replace('\\', '/')) + ".out")).FullName;
                var extracted = ExtractThroughTheStore(archive, output, found);

                Assert.Equal(2, found.Count);
                Assert.Equal(new[] { "alpha", "beta" }, extracted.OrderBy(t => t));
                // The entry stored as sub/b.pdf is expected directly in the output folder, under
                // its file name only.
                Assert.True(File.Exists(Path.Combine(output, "b.pdf")));
            }
        }

        [Fact]
        public void AnEntryLeftWithoutDestinationIsSkippedAndAnUnknownTypeIsNotRegistered()
        {
            var dir = TestUtil.NewDirectory();
            var zipPath = TestUtil.Child(dir, "skip.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("a.txt", "alpha");
                zip.Save(zipPath.Replace('\\', '/'));
            }
            using (var store = ExtractorStore.Create(ZipExtractor.extractionTypes))
            {
                var extracted = 0;
                // Clearing the destination in Found should mean no Extracted event fires for the
                // entry.
                store.Found += (_, e) => e.DestinationPath = null;
                store.Extracted += (_, e) => extracted++;
                store.Traverse(zipPath, CancellationToken.None);
                Assert.Equal(0, extracted);
                Assert.False(store.IsRegistered(".DOCX"));
                // Neither file exists; the store is expected to decline both a .txt path and a
                // path with no extension.
                Assert.False(store.Traverse(TestUtil.Child(dir, "notes.txt"), CancellationToken.None));
                Assert.False(store.Traverse(TestUtil.Child(dir, "notes"), CancellationToken.None));
            }
            Assert.True(Extraction.Zip.Util.IsZip(".7z"));
        }

        // A lower-case extension with an i is a zip in any culture, Turkish too.
        [Fact]
        public void ALowerCaseZipIsRecognisedUnderTurkishCulture()
        {
            var dir = TestUtil.NewDirectory();
            var zipPath = TestUtil.Child(dir, "turkish.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("a.txt", "alpha");
                zip.Save(zipPath.Replace('\\', '/'));
            }
            var culture = CultureInfo.CurrentCulture;
            // Under tr-TR, upper-casing i gives a dotted capital İ, so a culture-sensitive case
            // comparison would miss "ZIP". Both the extension check and a full extraction must
            // still succeed.
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                Assert.True(Extraction.Zip.Util.IsZip(".zip"));
                Assert.Equal(new[] { "alpha" }, ExtractThroughTheStore(zipPath, Directory.CreateDirectory(TestUtil.Child(dir, "out")).FullName, new List<string>()));
            }
            finally
            {
                // The culture is restored even when an assertion throws, so later tests on this
                // thread keep their culture.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
