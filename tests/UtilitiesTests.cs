/*
 * Tests for Tools.Utilities parts that work on files and data. They cover TryAdd over an existing
 * file and suffix naming, property text and typed values, file serialization, path string
 * extensions, HashLog persistence across instances, DirectoryCache flushing, Table, Record and
 * TableOptions with duplicate headers, and the LINQ helpers. Each test that touches the disk works
 * in its own NewDirectory folder. Where a result depends on disposal (HashLog compaction,
 * DirectoryCache.Stop), the test reopens the file or reads the export folder only after that step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Tools.Utilities.DataObjects_V2.Table;
using Tools.Utilities.FileHandling;
using Tools.Utilities.LinqExtensions_V2;
using Tools.Utilities.ObjectDictionary;
using Tools.Utilities.Util;
using Xunit;

namespace Tests
{
    public class UtilitiesTests
    {
        // Files added over an existing destination under each AddType.
        [Theory]
        [InlineData(AddType.Replace, "new", "b.txt", false)]
        [InlineData(AddType.Suffix, "old", "b_1.txt", false)]
        [InlineData(AddType.Copy, "new", "b.txt", true)]
        [InlineData(AddType.Ignore, "old", null, true)]
        public void TryAddOverAnExistingFile(AddType type, string keptInB, string added, bool sourceStays)
        {
            var dir = TestUtil.NewDirectory();
            var source = TestUtil.Child(dir, "a.txt");
            var destination = TestUtil.Child(dir, "b.txt");
            File.WriteAllText(source, "new");
            File.WriteAllText(destination, "old");

            var result = FileHandler.TryAdd(source, destination, type);

            // A null result maps to a null name, which is the Ignore case.
            Assert.Equal(added, result == null ? null : Path.GetFileName(result.Replace('\\', '/')));
            Assert.Equal(keptInB, File.ReadAllText(destination));
            // Reads the returned path, or the source when nothing was added, to show that the
            // "new" content still exists in one of them.
            Assert.Equal("new", File.ReadAllText(result ?? source));
            Assert.Equal(sourceStays, File.Exists(source));
        }

        [Fact]
        public void TryAddWithErrorKeepsBothFiles()
        {
            var dir = TestUtil.NewDirectory();
            var source = TestUtil.Child(dir, "a.txt");
            var destination = TestUtil.Child(dir, "b.txt");
            File.WriteAllText(source, "new");
            File.WriteAllText(destination, "old");

            // AddType.Error throws an IOException type and leaves both files as they were.
            Assert.ThrowsAny<IOException>(() => FileHandler.TryAdd(source, destination, AddType.Error));
            Assert.Equal("old", File.ReadAllText(destination));
            Assert.True(File.Exists(source));
        }

        [Theory]
        [InlineData("STRING", "x", "x")]
        [InlineData("Value", "x", "x")]
        [InlineData("LONG", "42", 42L)]
        [InlineData("integer", "42", 42L)]
        [InlineData("DOUBLE", "1,5", 1.5)]
        [InlineData("BOOLEAN", "True", true)]
        [InlineData("none", "x", null)]
        public void StoredTypeNamesReadAlike(string typeName, string text, object expected)
        {
            // Parsing ignores case, so "Value" and "integer" must be enum names of their own that
            // read as string and long.
            var type = (PropertyType)Enum.Parse(typeof(PropertyType), typeName, true);
            // "1,5" must read as 1.5, and "none" gives null whatever the text.
            Assert.Equal(expected, PropertyUtil.GetValue(text, type));
        }

        [Fact]
        public void DatesRoundTripThroughTheirStringValue()
        {
            var date = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            // A UTC date is written as year, month, day, hour, minute and second with no
            // separators, 14 digits in all.
            var text = PropertyUtil.GetStringValue(date, out var type);
            Assert.Equal("20240506070809", text);
            // This Enum.Parse is case-sensitive, so the enum must have a member spelled exactly
            // DATE; it reads back the same date.
            Assert.Equal(date, PropertyUtil.GetValue(text, (PropertyType)Enum.Parse(typeof(PropertyType), "DATE")));
            Assert.Equal(PropertyType.Date, type);
        }

        /// <summary>
        /// The XmlRoot name, not the class name, must appear as the root element of the .xml file.
        /// </summary>
        [XmlRoot("item")]
        public class XItem { public string Name { get; set; } }

        public class PlainItem { public string Name { get; set; } public List<int> Values { get; set; } }

        [Fact]
        public void SerializerUtilRoundTripsXmlAndPlainTypes()
        {
            var dir = TestUtil.NewDirectory();
            var xFile = new FileInfo(TestUtil.Child(dir, "x.xml"));
            xFile.Serialize(new XItem { Name = "x" });
            Assert.Contains("<item", File.ReadAllText(xFile.FullName));
            Assert.Equal("x", xFile.Deserialize<XItem>().Name);

            var pFile = new FileInfo(TestUtil.Child(dir, "p.txt"));
            // A .txt file with a list property must round-trip too; only the values read back are
            // checked, not the file's format.
            pFile.Serialize(new PlainItem { Name = "p", Values = new List<int> { 1, 2 } });
            var plain = pFile.Deserialize<PlainItem>();
            Assert.Equal("p", plain.Name);
            Assert.Equal(new[] { 1, 2 }, plain.Values);
        }

        [Fact]
        public void PathHelpersWorkAsExtensions()
        {
            // The extension check ignores case. IsChildPath needs a separator after the root, so
            // "rootx" is not under "root".
            Assert.True("a\\b.PDF".IsExtension(".pdf"));
            Assert.True("c:\\root\\sub\\f.txt".IsChildPath("c:\\root"));
            Assert.False("c:\\rootx\\f.txt".IsChildPath("c:\\root"));
            // The slash becomes a dash, and the leading space and trailing dot are dropped.
            Assert.Equal("a-b", " a/b.".ReplaceIllegalCharacters());
        }

        [Fact]
        public void HashLogKeepsEntriesAcrossInstances()
        {
            var path = TestUtil.Child(TestUtil.NewDirectory(), "hash.log");
            using (var log = (IDisposable)HashLog.Create(path))
            {
                var hashLog = (IHashLog)log;
                // Add returns 0 for a new key and -1 when the key is already there. Only key 2's
                // value is checked later, so the test does not show whether 11 replaced 10.
                Assert.Equal(0, hashLog.Add(1L, 10L));
                Assert.Equal(-1, hashLog.Add(1L, 11L));
                hashLog.Add(2L, 20L);
                Assert.True(hashLog.Delete(1L));
            }
            // Reopening the same path after dispose must show the delete and the kept entry.
            var again = HashLog.Create(path);
            Assert.False(again.ContainsKey(1L));
            Assert.True(again.TryGetValue(2L, out var value));
            Assert.Equal(20L, value);
        }

        // Compaction on dispose fills the deleted slots from the highest down, so no deleted key
        // is copied back.
        [Fact]
        public void HashLogCompactionKeepsExactlyTheLiveKeys()
        {
            var path = TestUtil.Child(TestUtil.NewDirectory(), "hash.log");
            using (var log = (IDisposable)HashLog.Create(path))
            {
                var hashLog = (IHashLog)log;
                // Stores keys 1 to 6 with values 10 to 60, then deletes 2, 3 and 5, leaving three
                // live keys spread among the deleted slots.
                for (long key = 1; key <= 6; ++key)
                    hashLog.Add(key, key * 10);
                foreach (var key in new[] { 2L, 3L, 5L })
                    Assert.True(hashLog.Delete(key));
            }
            var again = HashLog.Create(path);
            // Filters 1 to 6 through ContainsKey, so the result is exactly the keys that survived
            // compaction.
            Assert.Equal(new[] { 1L, 4L, 6L }, new[] { 1L, 2L, 3L, 4L, 5L, 6L }.Where(again.ContainsKey));
            Assert.True(again.TryGetValue(6L, out var value));
            Assert.Equal(60L, value);
        }

        [Fact]
        public void TableSavesWithTheDefaultEncoding()
        {
            var path = TestUtil.Child(TestUtil.NewDirectory(), "table.csv");
            // Lines are ';'-separated, with the first line as the header. FileObject gives Save a
            // target, and the file must hold exactly GetText().
            var table = new Table(new[] { "a;b", "1;2" }) { FileObject = new FileHandler(path) };
            table.Save();
            Assert.Equal(table.GetText(), File.ReadAllText(path));
            Assert.Contains("1;2", File.ReadAllText(path));
        }

        [Fact]
        public void SuffixNamingTakesForwardSlashPaths()
        {
            var dir = TestUtil.NewDirectory().Replace('\\', '/');
            File.WriteAllText(dir + "/b.txt", "old");
            // Because b.txt exists, the free name gets the "_1" suffix, and the path keeps its
            // forward slashes.
            Assert.Equal(dir + "/b_1.txt", FileHandler.GetDestinationPath(dir + "/b.txt"));
        }

        [Fact]
        public void ConvertDirectoryPassesOverFoldersItCannotCut()
        {
            // The input is 3+40+1+22 = 66 characters and the limit is 61. The expected result
            // shortens the 40-character folder to 35 and leaves the 22-character one as it is.
            var directory = "c:\\" + new string('a', 40) + "\\" + new string('b', 22);
            Assert.Equal("c:\\" + new string('a', 35) + "\\" + new string('b', 22),
                Tools.Utilities.FileHandling.Util.ConvertDirectory(directory, directory.Length - 5));
        }

        [Fact]
        public void DirectoryCacheStopFlushesPathsAddedDuringABatch()
        {
            var root = TestUtil.NewDirectory();
            var export = TestUtil.Child(root, "export");
            var first = Directory.CreateDirectory(TestUtil.Child(root, "first")).FullName;
            var second = Directory.CreateDirectory(TestUtil.Child(root, "second")).FullName;
            var scheduled = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            // The scheduler runs the first batch on a thread that waits for gate; any later batch
            // runs inline at once.
            var cache = DirectoryCache.Start(0.2, export, a =>
            {
                if (scheduled.IsSet) { a(CancellationToken.None); return; }
                scheduled.Set();
                new Thread(() => { gate.Wait(); a(CancellationToken.None); }).Start();
            });
            cache.Add(new KeyValuePair<string, string>(root, first));
            // The first Add must have scheduled a batch before the second path is added.
            Assert.True(scheduled.Wait(5000));
            cache.Add(new KeyValuePair<string, string>(root, second));
            // Opens the gate after 500 ms while Stop is already waiting. Stop must still write the
            // second path, which arrived during the held batch.
            new Thread(() => { Thread.Sleep(500); gate.Set(); }).Start();
            cache.Stop();
            Assert.Contains(Directory.GetFiles(export), f => File.ReadAllText(f).Contains("second"));
        }

        [Fact]
        public void RecordWithOnlyATableReadsEmpty()
        {
            // A record of an empty table has no values and an empty line.
            var record = new Tools.Utilities.DataObjects_V2.Table.Record(new Table());
            Assert.Empty(record.Values);
            Assert.Equal("", record.Line);
        }

        [Fact]
        public void DuplicateHeadersKeepTheirOwnTypesAndValues()
        {
            // The second of two headers named A is addressed as "A^2". vbLong reads as int and
            // vbDouble as double, and changing "A^2" leaves "A" untouched.
            var options = new TableOptions(new[] { "A:vbLong", "A:vbDouble" }, (IEnumerable<Type>)null);
            Assert.Equal(typeof(double), options.GetType("A^2"));
            options.SetType("A^2", typeof(bool));
            Assert.Equal(typeof(int), options.GetType("A"));
            Assert.Equal(typeof(bool), options.GetType("A^2"));

            var record = new Tools.Utilities.DataObjects_V2.Table.Record(new Table(new TableOptions(new[] { "A", "A" }, (IEnumerable<Type>)null)), "1;2");
            // Rebuilding a record from ValueDict still gives both values in order, so neither
            // duplicate header overwrote the other.
            Assert.Equal(new object[] { "1", "2" }, new Tools.Utilities.DataObjects_V2.Table.Record(record.Table, record.ValueDict).Values);
        }

        [Fact]
        public void TypeSetByNameIsReadByIndex()
        {
            var options = new TableOptions(new[] { "A", "A" }, (IEnumerable<Type>)null);
            // The type set through the name "A^2" is the one at index 1; index 0 keeps the default
            // string type.
            options.SetType("A^2", typeof(int));
            Assert.Equal(typeof(int), options.GetType(1));
            Assert.Equal(typeof(string), options.GetType(0));
        }

        [Fact]
        public void SafeSelectConcatWithoutSelectorPassesElementsThrough()
        {
            // With a null selector, elements that are not int ("x") are skipped and the ints pass
            // through unchanged; the overloads with no selector do the same.
            Assert.Equal(new[] { 1, 2 }, new object[] { 1, "x", 2 }.SafeSelectConcat<int>((Func<int, IEnumerable<int>>)null));
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2 }.SafeSelectConcat<int, int>());
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2 }.SafeSelectConcat<int, int, int>());
        }

        /// <summary>
        /// Acts as its own enumerator: it yields 1, 2 and 3 and records Dispose. Reset does
        /// nothing, so it can be enumerated once.
        /// </summary>
        private class OneTwoThree : IEnumerable<int>, IEnumerator<int>
        {
            public bool Disposed;
            public int Current { get; private set; }
            object IEnumerator.Current => Current;
            public bool MoveNext() => ++Current <= 3;
            public void Reset() { }
            public void Dispose() => Disposed = true;
            public IEnumerator<int> GetEnumerator() => this;
            IEnumerator IEnumerable.GetEnumerator() => this;
        }

        [Fact]
        public void SplitRejectsZeroAndDisposesTheSource()
        {
            // A chunk size of 0 must raise ArgumentOutOfRangeException by the time the result is
            // enumerated.
            Assert.Throws<ArgumentOutOfRangeException>(() => new[] { 1 }.Split(0).ToList());
            var source = new OneTwoThree();
            // Chunks of 2 over 1, 2, 3 give [1, 2] and then the remainder [3]; the source must be
            // disposed afterwards.
            Assert.Equal(new[] { new[] { 1, 2 }, new[] { 3 } }, source.Split(2).Select(c => c.ToArray()).ToArray());
            Assert.True(source.Disposed);
        }
    }
}
