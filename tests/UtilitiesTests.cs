using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Tools.Utilities.DataObjects_V2.Table;
using Tools.Utilities.FileHandling;
using Tools.Utilities.ObjectDictionary;
using Tools.Utilities.Util;
using Xunit;

namespace Tests
{
    public class UtilitiesTests
    {
        // Job 24: files added over an existing destination under each AddType.
        [Theory]
        [InlineData(AddType.Replace, "new", "b.txt", false)]
        [InlineData(AddType.Suffix, "old", "b_1.txt", false)]
        [InlineData(AddType.Copy, "new", "b.txt", true)]
        [InlineData(AddType.Ignore, "old", "b.txt", false)]
        public void TryAddOverAnExistingFile(AddType type, string keptInB, string added, bool sourceStays)
        {
            var dir = TestUtil.NewDirectory();
            var source = TestUtil.Child(dir, "a.txt");
            var destination = TestUtil.Child(dir, "b.txt");
            File.WriteAllText(source, "new");
            File.WriteAllText(destination, "old");

            var result = FileHandler.TryAdd(source, destination, type);

            Assert.Equal(added, Path.GetFileName(result.Replace('\\', '/')));
            Assert.Equal(keptInB, File.ReadAllText(destination));
            Assert.Equal(type == AddType.Ignore ? "old" : "new", File.ReadAllText(result));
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
            var type = (PropertyType)Enum.Parse(typeof(PropertyType), typeName, true);
            Assert.Equal(expected, PropertyUtil.GetValue(text, type));
        }

        [Fact]
        public void DatesRoundTripThroughTheirStringValue()
        {
            var date = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var text = PropertyUtil.GetStringValue(date, out var type);
            Assert.Equal("20240506070809", text);
            Assert.Equal(date, PropertyUtil.GetValue(text, (PropertyType)Enum.Parse(typeof(PropertyType), "DATE")));
            Assert.Equal(PropertyType.Date, type);
        }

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
            pFile.Serialize(new PlainItem { Name = "p", Values = new List<int> { 1, 2 } });
            var plain = pFile.Deserialize<PlainItem>();
            Assert.Equal("p", plain.Name);
            Assert.Equal(new[] { 1, 2 }, plain.Values);
        }

        [Fact]
        public void PathHelpersWorkAsExtensions()
        {
            Assert.True("a\\b.PDF".IsExtension(".pdf"));
            Assert.True("c:\\root\\sub\\f.txt".IsChildPath("c:\\root"));
            Assert.False("c:\\rootx\\f.txt".IsChildPath("c:\\root"));
            Assert.Equal("a-b", " a/b.".ReplaceIllegalCharacters());
        }

        [Fact]
        public void HashLogKeepsEntriesAcrossInstances()
        {
            var path = TestUtil.Child(TestUtil.NewDirectory(), "hash.log");
            using (var log = (IDisposable)HashLog.Create(path))
            {
                var hashLog = (IHashLog)log;
                Assert.Equal(0, hashLog.Add(1L, 10L));
                Assert.Equal(-1, hashLog.Add(1L, 11L));
                hashLog.Add(2L, 20L);
                Assert.True(hashLog.Delete(1L));
            }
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
                for (long key = 1; key <= 6; ++key)
                    hashLog.Add(key, key * 10);
                foreach (var key in new[] { 2L, 3L, 5L })
                    Assert.True(hashLog.Delete(key));
            }
            var again = HashLog.Create(path);
            Assert.Equal(new[] { 1L, 4L, 6L }, new[] { 1L, 2L, 3L, 4L, 5L, 6L }.Where(again.ContainsKey));
            Assert.True(again.TryGetValue(6L, out var value));
            Assert.Equal(60L, value);
        }

        [Fact]
        public void TableSavesWithTheDefaultEncoding()
        {
            var path = TestUtil.Child(TestUtil.NewDirectory(), "table.csv");
            var table = new Table(new[] { "a;b", "1;2" }) { FileObject = new FileHandler(path) };
            table.Save();
            Assert.Equal(table.GetText(), File.ReadAllText(path));
            Assert.Contains("1;2", File.ReadAllText(path));
        }
    }
}
