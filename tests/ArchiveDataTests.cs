/*
 * Exercises the archive data layer from outside: DxObject property metadata saved to a file and
 * reopened, edit types applied by SetProperties and merged by EditableProperty.Unify, and
 * property, text and annotation stores kept in a stream or a binary-store section. It also covers
 * object address parsing and conditional value lookup. Each test builds its own objects, and tests
 * that touch the file system take a fresh directory from TestUtil. Stores are written and then
 * read back through a new instance over the same stream or path. The assertions therefore check
 * what reached the storage, not what a live instance still holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Archive.Data;
using Configuration;
using Tools.Utilities.BinaryStore;
using Xunit;

namespace Tests
{
    public class ArchiveDataTests
    {
        // DxObject metadata saved beside a store and read back.
        [Fact]
        public void DxObjectSavedAndReadBack()
        {
            // A fresh directory means the file reopened below can only be the one this test saved.
            var path = Path.Combine(TestUtil.NewDirectory(), "file.pdf.dx_");
            // DateTime equality compares ticks only, so the check after reading back fails if
            // saving or loading shifts the time. The explicit Utc kind fixes which instant is
            // meant.
            var date = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var dxObject = new DxObject();
            dxObject.SetPropertyValue("title", "A title");
            // The value is 3L, not 3, because Assert.Equal here compares boxed objects, so a value
            // read back as an int would not equal 3L. The stored type must survive the round trip,
            // not only the number.
            dxObject.SetPropertyValue("pages", 3L);
            dxObject.SetPropertyValue("sent", date);
            dxObject.SetPropertyValue("archived", true);
            dxObject.Save(path);

            // The path constructor reads the saved metadata into a second object, so every check
            // below goes through the file.
            var read = new DxObject(path);
            Assert.Equal("A title", read.GetPropertyValue("title"));
            Assert.Equal(3L, read.GetPropertyValue("pages"));
            Assert.Equal(date, read.GetPropertyValue("sent"));
            // Assert.Equal(true, ...) rather than Assert.True, because the value comes back as
            // object and must be a boxed bool.
            Assert.Equal(true, read.GetPropertyValue("archived"));

            // Setting null is accepted and reported as a change. Afterwards the property reads as
            // null rather than keeping "A title".
            Assert.True(read.SetPropertyValue("title", null));
            Assert.Null(read.GetPropertyValue("title"));
        }

        [Fact]
        public void EditablePropertiesFollowTheirEditType()
        {
            // Each property starts with a known old value, so each edit type's effect can be told
            // apart from leaving the value alone.
            var dxObject = new DxObject(properties: new List<Property>
            {
                new Property("keep", "old"),
                new Property("list", "b;a"),
                new Property("gone", "x"),
                new Property("replaced", "old"),
            });

            // There is one EditableProperty per edit type, applied in one call. The expected
            // results are: ReadOnly keeps old; MultiValue merges b;a with a;c into a;b;c, the
            // union without the second a, in sorted order; Remove deletes; Value replaces; None
            // does not create a property that was absent.
            dxObject.SetProperties(
                new EditableProperty("keep", "new") { EditType = "ReadOnly" },
                new EditableProperty("list", "a;c") { EditType = "MultiValue" },
                new EditableProperty("gone", "y") { EditType = "Remove" },
                new EditableProperty("replaced", "new") { EditType = "Value" },
                new EditableProperty("added", "z") { EditType = "None" });

            Assert.Equal("old", dxObject.GetPropertyValue("keep"));
            Assert.Equal("a;b;c", dxObject.GetPropertyValue("list"));
            Assert.Null(dxObject.GetPropertyValue("gone"));
            Assert.Equal("new", dxObject.GetPropertyValue("replaced"));
            Assert.Null(dxObject.GetPropertyValue("added"));
        }

        [Fact]
        public void PropertyAndTextStoresKeepTheirContentInTheStream()
        {
            using (var str = new MemoryStream())
            {
                // The store is given the bare stream. Values set here are written into str, which
                // is rewound before a second store is opened on it.
                var store = new Archive.Data.PropertyStore.PropertyStore(str);
                store.SetPropertyValue("subject", "Hello");
                store.SetPropertyValue("size", 12L);

                // Rewound so the second store starts reading where the first began writing.
                str.Position = 0;
                var read = new Archive.Data.PropertyStore.PropertyStore(str);
                Assert.Equal("Hello", read.GetPropertyValue("subject"));
                Assert.Equal(12L, read.GetPropertyValue("size"));
            }

            using (var str = new MemoryStream())
            {
                var store = new Archive.Data.TextStore.TextStore(str);
                // Two pages are written. Pages must count them, and GetText(2, 1) must yield a
                // single entry beginning with the second page's text. StartsWith leaves room for
                // text the store keeps after the page.
                store.SetText(new[] { "page one", "page two" });

                str.Position = 0;
                var read = new Archive.Data.TextStore.TextStore(str);
                Assert.Equal(2, read.Pages);
                Assert.StartsWith("page two", read.GetText(2, 1).Single());
            }
        }

        // A property store in a section that has a sibling after it reads only its own bytes.
        [Fact]
        public void PropertyStoreInASectionFollowedByAnother()
        {
            using (var str = new MemoryStream())
            {
                // The store gets the root section instead of the stream. A sibling is then created
                // after it, so other bytes follow the store's data in the stream.
                var root = new BinaryStore(str).CreateRoot();
                new Archive.Data.PropertyStore.PropertyStore(root).SetPropertyValue("subject", "Hello");
                root.CreateSibling("next section");

                // A fresh BinaryStore reads the layout back from str. The subject must come back
                // intact although the sibling's bytes follow the store's section.
                var read = new Archive.Data.PropertyStore.PropertyStore(new BinaryStore(str).GetRoot());
                Assert.Equal("Hello", read.GetPropertyValue("subject"));
            }
        }

        [Fact]
        public void ObjectAddressesWithAFlagInTheQueryOrNoPartsAreRead()
        {
            // The query holds a bare flag with no value before id=7, and Id must still come out as
            // 7.
            Assert.Equal("7", new ObjectUri("doc://1.2/a.pdf?flag&id=7").Id);
            // Two addresses made without arguments compare equal, while an empty address and one
            // built from a string do not.
            Assert.True(new ObjectUri().IsEqual(new ObjectUri()));
            Assert.False(new ObjectUri().IsEqual(new ObjectUri("1")));
        }

        [Fact]
        public void ANoteAddedOnANewPageIsFoundInItsPageRange()
        {
            // The annotation sits on page 3, and GetAnnotations(2, 0) must return it as its only
            // result.
            var store = new Archive.Data.AnnotationStore.AnnotationStore(new MemoryStream());
            store.SetAnnotation(new Annotation { Page = 3, Body = "on page 3" });
            Assert.Equal("on page 3", Assert.Single(store.GetAnnotations(2, 0)).Body);
        }

        [Fact]
        public void ATypedConditionWithAnEmptyValueMatchesABlankValue()
        {
            // An empty input checked against a string-typed condition whose comparison value is
            // empty yields the condition's result, yes.
            Assert.Equal("yes", Archive.Data.Util.GetConditionalValue("", "?string:=yes"));
        }

        [Fact]
        public void UnifyMergesPropertiesPerEditType()
        {
            // Duplicate ids are merged by edit type. Value 1 then Ignore 2 keeps 1. Replace x;z
            // with Append y gives x;y;z. Value 1, TryAdd 2 and Append 3 give 1;3, so TryAdd adds
            // nothing once a value exists. TryAdd x then Append y gives x;y.
            var unified = EditableProperty.Unify(new List<EditableProperty>
            {
                new EditableProperty("a", "1") { EditType = "Value" },
                new EditableProperty("a", "2") { EditType = "Ignore" },
                new EditableProperty("b", "x;z") { EditType = "Replace" },
                new EditableProperty("b", "y") { EditType = "Append" },
                new EditableProperty("c", "1") { EditType = "Value" },
                new EditableProperty("c", "2") { EditType = "TryAdd" },
                new EditableProperty("c", "3") { EditType = "Append" },
                new EditableProperty("d", "x") { EditType = "TryAdd" },
                new EditableProperty("d", "y") { EditType = "Append" },
            });

            // Single also checks that Unify leaves one entry per id.
            Assert.Equal("1", unified.Single(p => p.Id == "a").ValueString);
            Assert.Equal("x;y;z", unified.Single(p => p.Id == "b").ValueString);
            Assert.Equal("1;3", unified.Single(p => p.Id == "c").ValueString);
            Assert.Equal("x;y", unified.Single(p => p.Id == "d").ValueString);
        }
    }
}
