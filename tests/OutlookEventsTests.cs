using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Outlook add-in's events in the host stand-in: a mail sent, a new mail in the
    /// Inbox and the timer's hot folder collection.
    /// </summary>
    public class OutlookEventsTests
    {
        const string addIn = "OutlookArchiver/bin/Debug/OutlookArchiver.dll";
        const string tracking = "[ArchiveId:{0}:{1}:{2}]";

        /// <summary>The configuration the add-in writes on its first start.</summary>
        static readonly Lazy<string> firstConfig = new Lazy<string>(() =>
        {
            var run = new OfficeHostRun();
            run.Run(addIn, "--mailbox", run.Path("mailbox"));
            return File.ReadAllText(ConfigPath(run));
        });

        static string ConfigPath(OfficeHostRun run) => run.Path(".config/FennoZo/OutlookArchiver/OutlookArchiver.config");

        /// <summary>A run whose configuration is the first start's one, changed by edit.</summary>
        static OfficeHostRun Configured(Action<XElement> edit, OfficeHostRun run = null)
        {
            run = run ?? new OfficeHostRun();
            var config = XElement.Parse(firstConfig.Value);
            edit(config);
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath(run)));
            config.Save(ConfigPath(run));
            return run;
        }

        static string Output(OfficeHostRun run, params string[] options)
        {
            var output = run.Run(addIn, new[] { "--mailbox", run.Path("mailbox") }.Concat(options).ToArray());
            Assert.True(run.ExitCode == 0, output);
            return output;
        }

        static XElement HotFolder(string type, string path, string backupPath = null, bool recursive = true, string profileId = null) => new XElement("HotFolder",
            new XElement("Type", type), new XElement("ProfileId", profileId), new XElement("Path", path), new XElement("BackupPath", backupPath),
            new XElement("Recursive", recursive ? "true" : "false"), new XElement("Enabled", "true"));

        static string Mail(string dir, string subject, string bodyFormat = "olFormatPlain", string body = "Hi")
        {
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, subject + ".msg");
            File.WriteAllText(path, $"MessageClass: IPM.Note\nSubject: {subject}\nBodyFormat: {bodyFormat}\nFrom: me@example.org\nTo: you@example.org\n\n{body}");
            return path;
        }

        static string Mailbox(OfficeHostRun run, string folder) => run.Path("mailbox/user@mailbox.example/" + folder);

        /// <summary>The metadata of each store in the profiles' destination, by its path there.</summary>
        static ILookup<string, XElement> Stores(OfficeHostRun run) => (Directory.Exists(run.Path("Ann-Archive")) ? Directory.GetFiles(run.Path("Ann-Archive"), "*.dx_", SearchOption.AllDirectories) : new string[0])
            .ToLookup(p => Path.GetDirectoryName(p).Substring(run.Path("Ann-Archive").Length).Trim('/'), p => XElement.Load(p).Element("properties"));

        static string[] Subjects(ILookup<string, XElement> stores, string path = "") => stores[path].Select(s => (string)s.Element("_at_subject")).OrderBy(s => s).ToArray();

        // A mail sent with the profile dialog gets its tracking text, its Sent Items copy is
        // archived with id, description and top id and stamped; the timer's ticks after the next
        // start re-stamp the copy, then drop it from the pending sent profiles.
        [Fact]
        public void SentMailIsTrackedArchivedAndRestampedByTheTimer()
        {
            var run = Configured(c =>
            {
                c.Element("TrackingType").Value = tracking;
                c.Element("ArchiveOnSendType").Value = "8";
                c.Element("Profiles").Elements().First().Add(new XElement("DescriptionPropertyId", "Omschrijving"));
            });
            var output = Output(run, "--action", "send:" + Mail(run.Home, "Html", "olFormatHTML", "<html><body><p>Hi</p></body></html>"), "--answer", "Yes");

            Assert.Contains("dialog \"Select profile\"", output);
            var copy = Directory.GetFiles(Mailbox(run, "Sent Items")).Single();
            var store = Stores(run)[""].Single();
            var id = (string)store.Element("_at_id");
            Assert.Equal(id, (string)store.Element("_at_top"));
            Assert.NotNull(store.Element("Omschrijving"));
            Assert.Contains($"<span>[ArchiveId:{id}:Default:]</span></body>", File.ReadAllText(copy));

            // Outlook's later changes to the copy are undone by the ticks (3 of them, from the second).
            var stamped = File.ReadAllText(copy);
            File.WriteAllText(copy, string.Join("\n", stamped.Split('\n').Where(l => !l.StartsWith("Property: -at-archived")).Select(l => l.StartsWith("Subject:") ? "Subject: Html" : l)));
            Output(run, "--wait", "7");
            Assert.Equal(stamped, File.ReadAllText(copy));
            Assert.DoesNotContain(Path.GetFileNameWithoutExtension(copy), File.ReadAllText(run.Path(".config/FennoZo/OutlookArchiver/outlook-sent-profiles.xml")));
        }

        // ArchiveOnSendType: Archive (1) goes straight through, Ask (4) asks, a type without Ask or
        // Profile (2) leaves a mail without tracking id alone, and one with a tracking id is
        // archived with the profile in its text without a question. The tracking
        // text goes at the end of a plain body, into the RTF's outermost group.
        [Theory]
        [InlineData(1, "olFormatPlain", "Hi", null, "Hi\r\n\r\n[ArchiveId:{0}:Default:]")]
        [InlineData(4, "olFormatRichText", "{\\rtf1\\ansi Hi\\par}\r\n", "Yes", "{\\rtf1\\ansi Hi\\par{[ArchiveId:{0}:Default:]}}\r\n")]
        [InlineData(4, "olFormatPlain", "Hi", "No", null)]
        [InlineData(2, "olFormatPlain", "Hi", null, null)]
        [InlineData(2, "olFormatPlain", "Hi\r\n[ArchiveId:abc123:Onbehandeld:1]", null, "Hi\r\n[ArchiveId:abc123:Onbehandeld:1]")]
        public void SendFollowsArchiveOnSendTypeAndTracking(int archiveOnSendType, string bodyFormat, string body, string answer, string trackedBody)
        {
            var run = Configured(c =>
            {
                c.Element("TrackingType").Value = tracking;
                c.Element("ArchiveOnSendType").Value = archiveOnSendType.ToString();
            });
            var output = Output(run, new[] { "--action", "send:" + Mail(run.Home, "Sent", bodyFormat, body) }.Concat(answer == null ? new string[0] : new[] { "--answer", answer }).ToArray());

            Assert.Equal(answer != null, output.Contains("dialog \"Archiver\": Do you want to archive the sent item? -> " + answer));
            var copy = File.ReadAllText(Directory.GetFiles(Mailbox(run, "Sent Items")).Single());
            var store = Stores(run)[""].SingleOrDefault();
            Assert.Equal(trackedBody != null, store != null);
            Assert.Equal(trackedBody != null, copy.Contains("Property: -at-archived"));
            if(store != null)
            {
                var top = (string)store.Element("_at_top");
                Assert.EndsWith(trackedBody.Replace("{0}", top), copy);
                Assert.Equal(top == "abc123", store.Element("Status") == null);
            }
        }

        // A new mail delivered into the Inbox is archived with the Inbox hot folder's
        // profile and stays in the Inbox.
        [Fact]
        public void NewMailIsArchivedThroughTheInboxHotFolder()
        {
            var run = Configured(c => c.Element("HotFolders").Add(HotFolder("Inbox", null, profileId: "Onbehandeld")));
            Output(run, "--action", "newmail:" + Mail(run.Home, "News"));

            var store = Stores(run)[""].Single();
            Assert.Equal("News", (string)store.Element("_at_subject"));
            Assert.Null(store.Element("Status"));
            Assert.Single(Directory.GetFiles(Mailbox(run, "Inbox")));
        }

        // The first tick collects an Outlook folder and a disk folder recursively, moving
        // what it archived to the backup folder (created, with its subfolders) or backup path. A
        // hot folder on a missing store or folder is passed over, and a failing one (its backup
        // path a file) is logged while the others still run.
        [Fact]
        public void TimerCollectsFolderAndDirectoryHotFolders()
        {
            var run = new OfficeHostRun();
            var disk = run.Path("disk");
            File.WriteAllText(Mail(run.Path("failing"), "Failing").Replace(".msg", ".txt"), "");
            Configured(c =>
            {
                c.Element("AutoCollectIntervalSeconds").Value = "60";
                c.Element("HotFolders").ReplaceNodes(HotFolder("Directory", run.Path("failing"), run.Path("failing/Failing.txt")), HotFolder("Folder", @"nostore\Inbox"), HotFolder("Folder", @"user@mailbox.example\Missing"),
                    HotFolder("Folder", @"\\user@mailbox.example\In", @"user@mailbox.example\Done\In"), HotFolder("Directory", disk, run.Path("backup")));
            }, run);
            Mail(Mailbox(run, "In"), "One");
            Mail(Mailbox(run, "In"), "Five");
            Mail(Mailbox(run, "In/Sub"), "Two");
            Mail(disk, "Three");
            Mail(Path.Combine(disk, "Deep"), "Four");
            Output(run, "--wait", "5");

            var stores = Stores(run);
            Assert.Equal(new[] { "Five", "One", "Three" }, Subjects(stores));
            Assert.Equal(new[] { "Two" }, Subjects(stores, "Sub"));
            Assert.Equal(new[] { "Four" }, Subjects(stores, "Deep"));
            Assert.Empty(Directory.GetFiles(Mailbox(run, "In"), "*", SearchOption.AllDirectories));
            Assert.Equal(2, Directory.GetFiles(Mailbox(run, "Done/In")).Length);
            Assert.Single(Directory.GetFiles(Mailbox(run, "Done/In/Sub")));
            Assert.Empty(Directory.GetFiles(disk, "*", SearchOption.AllDirectories));
            Assert.True(File.Exists(run.Path("backup/Three.msg")) && File.Exists(run.Path("backup/Deep/Four.msg")));
            Assert.True(File.Exists(run.Path("failing/Failing.msg")));
            var log = File.ReadAllText(run.Path(".config/FennoZo/OutlookArchiver/OutlookArchiver.log"));
            Assert.Single(log.Split('\n'), l => l.Contains(" ERROR ") && l.Contains("Archiving error"));
            Assert.Contains("Archiving error (hotFolder: Type: Directory, ProfileId: , Path: " + run.Path("failing"), log);
        }

        // Without a backup, what was archived is deleted (an Outlook item into Deleted Items); a
        // hot folder that is not recursive leaves its subfolders; an interval of -1 collects nothing.
        [Theory]
        [InlineData("Folder", false, 60)]
        [InlineData("Directory", false, 60)]
        [InlineData("Directory", true, -1)]
        public void HotFolderWithoutBackupDeletesWhatItArchived(string type, bool recursive, int interval)
        {
            var run = new OfficeHostRun();
            var folder = type == "Folder" ? Mailbox(run, "In") : run.Path("disk");
            Configured(c =>
            {
                c.Element("AutoCollectIntervalSeconds").Value = interval.ToString();
                c.Element("HotFolders").ReplaceNodes(HotFolder(type, type == "Folder" ? @"user@mailbox.example\In" : folder, null, recursive));
            }, run);
            Mail(folder, "One");
            Mail(Path.Combine(folder, "Sub"), "Two");
            Output(run, "--wait", "5");

            var collected = interval > -1;
            Assert.Equal(collected ? new[] { "One" } : new string[0], Subjects(Stores(run)));
            Assert.Empty(Stores(run)["Sub"]);
            Assert.Equal(collected ? 0 : 1, Directory.GetFiles(folder).Length);
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "Sub")));
            Assert.Equal(collected && type == "Folder" ? 1 : 0, Directory.GetFiles(Mailbox(run, "Deleted Items")).Length);
        }
    }
}
