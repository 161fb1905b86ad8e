using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Archive.Data;
using Ionic.Zip;
using Xunit;

namespace Tests
{
    // The selected items and the selected folder archived through the add-in as the
    // Office host stand-in starts it, with the stores and .dx_ metadata it leaves in the profile's
    // DestinationPath and the stamps it leaves on the items.
    public class OutlookArchiveTests
    {
        const string addIn = "OutlookArchiver/bin/Debug/OutlookArchiver.dll";

        static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        static void Item(string folder, string entryId, string subject, string headers = "", params (string Name, byte[] Content)[] attachments)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, entryId + ".msg"), $"MessageClass: IPM.Note\nSubject: {subject}\nFrom: Anna <anna@example.org>\nTo: you@example.org\n{headers}"
                + string.Concat(attachments.Select(a => $"Attachment: {a.Name}|{(a.Name.EndsWith(".msg") ? "olEmbeddeditem" : "olByValue")}|base64:{Convert.ToBase64String(a.Content)}\n"))
                + $"\nThe body of {subject}\n");
        }

        /// <summary>
        /// Inbox: MAIL1 (Cc and Bcc) with a text attachment, a zip holding a PDF (and a file of a type not
        /// archived) and an attached .msg, and MAIL2; Projects: PROJ1, and SUB1 in its subfolder Sub.
        /// </summary>
        static string Mailbox(OfficeHostRun run, bool stamped = false)
        {
            var store = run.Path("mailbox/user@mailbox.example");
            var zip = new MemoryStream();
            using (var z = new ZipFile())
            {
                z.AddEntry("doc.pdf", Bytes("%PDF-1.4\n%%EOF\n"));
                z.AddEntry("skip.bin", Bytes("not archived"));
                z.Save(zip);
            }
            var stamp = stamped ? " (Archived On Jan 01, 2024)" : "";
            var headers = stamped ? "Property: -at-archived|olDateTime|2024-01-01T00:00:00.0000000Z\n" : "";
            Item(store + "/Inbox", "MAIL1", "First mail" + stamp, "Cc: Carl <carl@example.org>\nBcc: hidden@example.org\n" + headers, ("notes.txt", Bytes("a text attachment")), ("docs.zip", zip.ToArray()),
                ("inner.msg", Bytes("MessageClass: IPM.Note\nSubject: Inner\nFrom: inner@example.org\n\nThe inner body\n")));
            Item(store + "/Inbox", "MAIL2", "Second mail" + stamp, headers);
            Item(store + "/Projects", "PROJ1", "Project mail");
            Item(store + "/Projects/Sub", "SUB1", "Sub mail", "", ("notes.txt", Bytes("a text attachment")));
            return run.Path("mailbox");
        }

        /// <summary>The default profile as given (body as one file, no original) and the profile "Other" into $HOME/Other.</summary>
        static void Configure(OfficeHostRun run, int archiveType = 1, string reArchiveType = "NO", bool enabled = true, bool isDefault = true)
        {
            var path = run.Path(".config/FennoZo/OutlookArchiver/OutlookArchiver.config");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, $@"<configuration><HotFolders /><Profiles>
  <OutlookProfile><Id>Default</Id><Default>{isDefault.ToString().ToLower()}</Default><Enabled>{enabled.ToString().ToLower()}</Enabled><DestinationPath>%Personal\Ann-Archive</DestinationPath>
    <ArchiveType>{archiveType}</ArchiveType><ReArchiveType>{reArchiveType}</ReArchiveType><SetArchived>true</SetArchived><SubjectType>(Archived On {{0}})</SubjectType>
    <ExcludeFilter>ATT\d{{5}}\.TXT</ExcludeFilter><SizeThresholds>8192:PNG|10:*</SizeThresholds></OutlookProfile>
  <OutlookProfile><Id>Other</Id><Enabled>true</Enabled><DestinationPath>%Personal\Other</DestinationPath><ArchiveType>1</ArchiveType><SetArchived>true</SetArchived></OutlookProfile>
</Profiles></configuration>");
        }

        static string Run(OfficeHostRun run, string mailbox, params string[] options) => run.Run(addIn, new[] { "--mailbox", mailbox }.Concat(options).ToArray());

        /// <summary>The files below the destination, without the .dx_ metadata, in ordinal order.</summary>
        static string[] Files(OfficeHostRun run, string destination = "Ann-Archive") => !Directory.Exists(run.Path(destination)) ? new string[0]
            : Directory.GetFiles(run.Path(destination), "*", SearchOption.AllDirectories).Select(f => f.Substring(run.Path(destination).Length + 1)).Where(f => !f.EndsWith(".dx_")).OrderBy(f => f, StringComparer.Ordinal).ToArray();

        static string Read(string mailbox, string item) => File.ReadAllText(Path.Combine(mailbox, "user@mailbox.example", item));

        // The selected items archived with the configuration made at the first start: a store per item (body as a
        // document, the original .msg) and per attached .msg, a child store per attachment and per
        // archived file of the zip, each .dx_ with the item's and the profile's properties; the
        // items stamped and their subjects changed.
        [Fact]
        public void ArchivesSelectedItemsWithTheirAttachments()
        {
            var run = new OfficeHostRun();
            var mailbox = Mailbox(run);
            var output = Run(run, mailbox, "--select", "MAIL1,MAIL2", "--action", "menu:selected-items-menu-3-");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("5 of 2 item(s) archived.", output);
            var dir = run.Path("Ann-Archive");
            var stores = Directory.GetFiles(dir, "*.msg.zi_").ToDictionary(f => (string)new DxObject(f + ".dx_").GetPropertyValue(Properties.subject));
            Assert.Equal(new[] { "First mail", "Inner", "Second mail" }, stores.Keys.OrderBy(k => k));
            Assert.Equal(stores.Values.Concat(new[] { "doc.pdf", "notes.txt" }.Select(f => Path.Combine(dir, f))).OrderBy(f => f), Directory.GetFiles(dir).Where(f => !f.EndsWith(".dx_")).OrderBy(f => f));
            using (var zip = ZipFile.Read(stores["First mail"]))
            {
                Assert.Equal(new[] { "_fennozo/object.px_", "convertable/First mail.doc", "original/First mail.msg" }, zip.EntryFileNames.OrderBy(n => n));
                Assert.Contains("The body of First mail", new StreamReader(zip["convertable/First mail.doc"].OpenReader()).ReadToEnd());
            }
            var first = new DxObject(stores["First mail"] + ".dx_");
            Assert.Equal("Behandeld", first.GetPropertyValue("Status"));
            Assert.Equal("carl@example.org (Carl)", first.GetPropertyValue(Properties.recipientsCc));
            foreach (var child in new[] { stores["Inner"], Path.Combine(dir, "notes.txt"), Path.Combine(dir, "doc.pdf") })
                Assert.Equal(first.GetPropertyValue(Properties.id), new DxObject(child + ".dx_").GetPropertyValue(Properties.parent));
            Assert.Equal("anna@example.org (Anna)", new DxObject(Path.Combine(dir, "doc.pdf.dx_")).GetPropertyValue(Properties.sender));
            var mail = Read(mailbox, "Inbox/MAIL1.msg");
            Assert.Contains("Subject: First mail (Gearchiveerd op ", mail);
            Assert.Contains("Property: -at-archived|olDateTime|", mail);
        }

        // Each option, from the context menu, the command bar and a profile's submenu (another
        // destination; no SubjectType, so only the stamp).
        [Theory]
        [InlineData("menu:selected-items-menu-2-", "Ann-Archive", "doc.pdf|notes.txt", true)]
        [InlineData("click:OA_ITEM_BODIES_BUTTON_2015", "Ann-Archive", "First mail.doc|Second mail.doc", true)]
        [InlineData("menu:selected-items-menu-3-Other", "Other", "First mail.doc|Inner.doc|Second mail.doc|doc.pdf|notes.txt", false)]
        public void EachArchivingOption(string action, string destination, string files, bool subjectChanged)
        {
            var run = new OfficeHostRun();
            var mailbox = Mailbox(run);
            Configure(run);
            Run(run, mailbox, "--select", "MAIL1,MAIL2", "--action", action);

            Assert.Equal(files.Split('|'), Files(run, destination));
            var mail = Read(mailbox, "Inbox/MAIL2.msg");
            Assert.Contains("Property: -at-archived|olDateTime|", mail);
            Assert.Equal(subjectChanged, mail.Contains("Subject: Second mail (Archived On "));
        }

        // The folder archived from the command bar: every item of the folder and its subfolder, in a folder
        // of the destination per subfolder.
        [Fact]
        public void ArchivesTheSelectedFolderAndItsSubfolders()
        {
            var run = new OfficeHostRun();
            var mailbox = Mailbox(run);
            var output = Run(run, mailbox, "--folder", "Projects", "--action", "click:OA_FOLDER_BODY_AND_ATTACHMENTS_BUTTON_2015");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("3 of 2 item(s) archived.", output);
            var dir = run.Path("Ann-Archive");
            Assert.Equal("Project mail", new DxObject(Directory.GetFiles(dir, "*.msg.zi_").Single() + ".dx_").GetPropertyValue(Properties.subject));
            Assert.Equal("Sub mail", new DxObject(Directory.GetFiles(Path.Combine(dir, "Sub"), "*.msg.zi_").Single() + ".dx_").GetPropertyValue(Properties.subject));
            Assert.True(File.Exists(Path.Combine(dir, "Sub", "notes.txt.dx_")));
            Assert.Contains("Subject: Sub mail (Gearchiveerd op ", Read(mailbox, "Projects/Sub/SUB1.msg"));
            Assert.DoesNotContain("-at-archived", Read(mailbox, "Inbox/MAIL1.msg"));
        }

        // Items already stamped: skipped (NO), asked about (ASK; its "apply to all", checked at
        // first, answers for the rest) or archived again (YES), the subject's old stamp replaced.
        [Theory]
        [InlineData("NO", "", 0, 0)]
        [InlineData("ASK", "Yes", 1, 2)]
        [InlineData("ASK", "Apply to all items+Yes,No", 2, 1)]
        [InlineData("YES", "", 0, 2)]
        public void ReArchivesPerReArchiveType(string reArchiveType, string answers, int questions, int archived)
        {
            var run = new OfficeHostRun();
            var mailbox = Mailbox(run, stamped: true);
            Configure(run, reArchiveType: reArchiveType);
            var output = Run(run, mailbox, "--select", "MAIL1,MAIL2", "--action", "click:OA_ITEM_BODIES_BUTTON_2015", "--answer", answers);

            Assert.Equal(questions, Regex.Matches(output, "dialog \"Re-archive\\?\"").Count);
            Assert.Equal(archived, Files(run).Length);
            var mails = new[] { "Inbox/MAIL1.msg", "Inbox/MAIL2.msg" }.Select(m => Read(mailbox, m)).ToList();
            Assert.Equal(archived, mails.Count(m => !Regex.IsMatch(m, "Subject: .*Jan 01, 2024")));
            Assert.All(mails, m => Assert.Matches(@"Subject: [^(\r]*\(Archived On [^(\r]*\r?\n", m));
        }

        // A failure (a zip attachment that is no zip) keeps the item's key in the error log in the
        // root path: the item is skipped from then on, even with re-archiving on.
        [Fact]
        public void FailedItemIsSkippedWhileInTheErrorLog()
        {
            var run = new OfficeHostRun();
            var mailbox = run.Path("mailbox");
            Item(mailbox + "/user@mailbox.example/Inbox", "BAD", "Broken", "", ("bad.zip", Bytes("this is not a zip archive")));
            Configure(run, reArchiveType: "YES");
            Run(run, mailbox, "--select", "BAD", "--action", "menu:selected-items-menu-3-");
            Assert.Equal(new[] { "Broken.doc" }, Files(run));

            var output = Run(run, mailbox, "--select", "BAD", "--action", "menu:selected-items-menu-3-");
            Assert.Contains("0 of 1 item(s) archived.", output);
            Assert.Equal(new[] { "Broken.doc" }, Files(run));
            Assert.Contains("Object listed in error log", File.ReadAllText(run.Path(".config/FennoZo/OutlookArchiver/OutlookArchiver.log")));
        }

        // No enabled default profile: a disabled one, or none flagged default.
        [Theory]
        [InlineData(false, true, "click:OA_ITEMS_BODY_AND_ATTACHMENTS_BUTTON_2015")]
        [InlineData(true, false, "menu:folder-items-menu-3-")]
        public void DisabledOrUnknownProfileShowsTheError(bool enabled, bool isDefault, string action)
        {
            var run = new OfficeHostRun();
            var mailbox = Mailbox(run);
            Configure(run, enabled: enabled, isDefault: isDefault);
            var output = Run(run, mailbox, "--select", "MAIL1", "--folder", "Projects", "--action", action);

            Assert.Contains("dialog \"Archiver Error\": The selected profile is disabled.", output);
            Assert.Empty(Files(run));
            Assert.DoesNotContain("-at-archived", Read(mailbox, "Inbox/MAIL1.msg") + Read(mailbox, "Projects/PROJ1.msg"));
        }

        // The profile's ArchiveType on a folder: Ask asks per item; Profile shows the profile
        // dialog, whose "apply to all" with No stops the whole run (after the stop question, with
        // no summary) and with Yes archives the rest without asking.
        [Theory]
        [InlineData(4, "No,Yes", "Sub/Sub mail.doc", 3, "1 of 2 item(s) archived.")]
        [InlineData(8, "Apply to all items+No,Yes", "", 2, "Do you want to stop archiving?")]
        [InlineData(8, "Apply to all items+Yes", "Project mail.doc|Sub/Sub mail.doc", 2, "2 of 2 item(s) archived.")]
        public void ArchiveTypeAsksOrShowsTheProfileDialog(int archiveType, string answers, string files, int dialogs, string message)
        {
            var run = new OfficeHostRun();
            var mailbox = Mailbox(run);
            Configure(run, archiveType: archiveType);
            var output = Run(run, mailbox, "--folder", "Projects", "--action", "menu:folder-items-menu-1-", "--answer", answers);

            Assert.Equal(files.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries), Files(run));
            Assert.Equal(dialogs, Regex.Matches(output, @"\[host\] dialog ").Count);
            Assert.Contains(message, output);
        }

        // Attachments left out: by the ExcludeFilter, under the SizeThresholds (per type, else
        // "*") and of a type not archived.
        [Fact]
        public void AttachmentsLeftOutByTheProfilesFilters()
        {
            var run = new OfficeHostRun();
            var mailbox = run.Path("mailbox");
            Item(mailbox + "/user@mailbox.example/Inbox", "MAIL", "Filtered", "", ("ATT00001.txt", Bytes("excluded by name")), ("tiny.txt", Bytes("tiny")),
                ("small.png", new byte[100]), ("big.png", new byte[9000]), ("data.bin", new byte[100]), ("kept.txt", Bytes("long enough")));
            Configure(run);
            Run(run, mailbox, "--select", "MAIL", "--action", "menu:selected-items-menu-2-");

            Assert.Equal(new[] { "big.png", "kept.txt" }, Files(run));
        }
    }
}
