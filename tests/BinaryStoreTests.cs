/*
 * Tests the binary section store, its catalogs and two hashed files. Sections live in a
 * MemoryStream, are changed through one BinaryStore and are read back through a new BinaryStore
 * over the same stream. This shows that a change reached the bytes and not only the in-memory
 * section. The cases cover byte ranges replaced by shorter or longer data, a child added after an
 * empty child, growth that moves later sections, and catalog record replacement and key checks.
 * HashLog and HashList are checked after an interior delete.
 */
using System.Collections.Generic;
using System.IO;
using Tools.Utilities.BinaryStore;
using Tools.Utilities.ObjectDictionary;
using Xunit;

namespace Tests
{
    public class BinaryStoreTests
    {
        // Part of a section replaced by fewer or more bytes, in memory and read back.
        [Theory]
        [InlineData("abcdef", "X", 1, 3, "aXef")]
        [InlineData("abc", "XYZ", 1, 1, "aXYZc")]
        public void SectionRangeReplaced(string text, string replacement, int offset, int count, string expected)
        {
            using (var str = new MemoryStream())
            {
                var root = new BinaryStore(str).CreateRoot(text);
                // Replaces count bytes at offset. In abcdef, bytes 1 to 3 (bcd) become X, giving
                // aXef. In abc, byte 1 (b) becomes XYZ, giving aXYZc, so the section grows by two.
                root.SetBytes(BinarySection.GetBytes(replacement), offset, count);

                Assert.Equal(expected, root.GetText());
                // A new BinaryStore on the same stream must see the resized section.
                Assert.Equal(expected, new BinaryStore(str).GetRoot().GetText());
            }
        }

        [Fact]
        public void ChildAddedAfterAnEmptyChild()
        {
            using (var str = new MemoryStream())
            {
                // Each step uses its own BinaryStore, so the second child is added to a layout
                // read back from a stream that already holds an empty child.
                new BinaryStore(str).CreateRoot().CreateChild();
                new BinaryStore(str).GetRoot().CreateChild("x");

                var read = new BinaryStore(str).GetRoot();
                Assert.Equal(0, read.GetChild(0).Length);
                Assert.Equal("x", read.GetChild(1).GetText());
            }
        }

        // A grandchild that grows moves the section after its grandparent.
        [Fact]
        public void GrandchildResizedMovesTheGrandparentsSibling()
        {
            using (var str = new MemoryStream())
            {
                var root = new BinaryStore(str).CreateRoot();
                // inner is two levels below root, and after is root's sibling, placed after root's
                // whole subtree.
                var inner = root.CreateChild().CreateChild("inner");
                var after = root.CreateSibling("after");

                // Growing inner lengthens its parent and root, so after's bytes must move. The
                // after instance made earlier must still read its own text.
                inner.SetText("inner grown");

                Assert.Equal("after", after.GetText());
            }
        }

        [Fact]
        public void CatalogOffsetsAndRecordReplaced()
        {
            using (var str = new MemoryStream())
            {
                var root = new BinaryStore(str).CreateRoot();
                var catalog = new BinaryCatalog(root);
                // Three records of lengths 1, 2 and 3. GetOffsets(0, 2) must give 0 and 1, the
                // positions where a and bb start.
                catalog.SetText(new[] { "a", "bb", "ccc" });

                Assert.Equal(new[] { 0, 1 }, catalog.GetOffsets(0, 2));

                // The longer record 1 pushes ccc further on. A new catalog over the same root must
                // still read all three records.
                catalog[1] = BinarySection.GetBytes("xyz");
                Assert.Equal(new[] { "a", "xyz", "ccc" }, new BinaryCatalog(root).GetText(0, 3));
            }
        }

        // A text store without pages reads as no pages.
        [Fact]
        public void EmptyTextStoreHasNoText()
        {
            using (var str = new MemoryStream())
                Assert.Empty(new Archive.Data.TextStore.TextStore(str).GetText());
        }

        // A record whose key is missing or has the wrong size is refused and the catalog stays as
        // it was.
        [Theory]
        [InlineData(-1)]
        [InlineData(3)]
        public void KeyedCatalogRefusesABadKey(int keySize)
        {
            using (var str = new MemoryStream())
            {
                var root = new BinaryStore(str).CreateRoot();
                // This catalog is made with 8 as its key size, and first is stored with an 8-byte
                // key.
                var catalog = new BinaryCatalog(root, 8);
                catalog.SetText("first", new byte[8]);

                // Either a null key (keySize -1) or a 3-byte key must throw InvalidDataException.
                Assert.Throws<InvalidDataException>(() => catalog.SetText("second", keySize < 0 ? null : new byte[keySize]));

                Assert.Equal(new[] { "first" }, catalog.GetText(0, 1));
                // Read back through a new catalog to show nothing of the refused record reached
                // the section.
                Assert.Equal(new[] { "first" }, new BinaryCatalog(root, 8).GetText(0, 1));
            }
        }

        // A batch added after an interior delete is mapped to the slots it is written to.
        [Fact]
        public void HashLogBatchAddedAfterADelete()
        {
            var path = TestUtil.Child(TestUtil.NewDirectory(), "hash.log");
            using (var log = HashLog.Create(path))
            {
                log.Add(1, 10);
                log.Add(2, 20);
                log.Add(3, 30);
                // Deleting the middle key returns true. Key 4 is then added as a single pair and
                // updated through the indexer, and the reopened log must return the update, 41.
                Assert.True(log.Delete(2));
                log.Add(new KeyValuePair<long, long>(4, 40));
                log[4] = 41;
            }
            // Created again on the same path after the first log is disposed, so the value must
            // come from the file.
            var again = HashLog.Create(path);
            Assert.True(again.TryGetValue(4L, out var value));
            Assert.Equal(41L, value);
        }

        [Fact]
        public void HashListBatchAddedAfterADelete()
        {
            var path = TestUtil.Child(TestUtil.NewDirectory(), "hash.list");
            using (var list = new HashList(path))
            {
                list.Add(1L);
                list.Add(2L);
                list.Add(3L);
                // Delete(1) returns true, and then 4 and 5 are added in one call.
                Assert.True(list.Delete(1));
                list.Add(4L, 5L);

                // list[5L] gives the position recorded for 5, and Get must read 5 back from there.
                // The batch's recorded positions must therefore match where its values were
                // written.
                Assert.Equal(5L, list.Get(list[5L]));
            }
        }
    }
}
