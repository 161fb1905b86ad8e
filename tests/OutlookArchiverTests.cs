using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class OutlookArchiverTests
    {
        const string addIn = "OutlookArchiver/bin/Debug/OutlookArchiver.dll";

        /// <summary>
        /// Writes the headers, a blank line and the body; a non-empty extraHeaders needs its own
        /// trailing newline.
        /// </summary>
        public static string Mail(string dir, string subject, string extraHeaders = "")
        {
            var path = Path.Combine(dir, subject + ".msg");
            File.WriteAllText(path, $"MessageClass: IPM.Note\nSubject: {subject}\nBodyFormat: 1\nFrom: me@example.org\nTo: you@example.org\n{extraHeaders}\nThe body of {subject}\n");
            return path;
        }

        // The add-in starts in the host, builds its configuration, ribbon, menus,
        // command bar and timer, and on quit stops the timer and keeps the pending sent profiles for
        // the next start.
        [Fact]
        public void StartsAndQuitsKeepingPendingSentProfiles()
        {
            var run = new OfficeHostRun();
            var mailbox = run.Path("mailbox");
            var output = run.Run(addIn, "--mailbox", mailbox, "--action", "send:" + Mail(run.Home, "Hello"), "--answer", "Yes");

            Assert.Equal(0, run.ExitCode);
            var root = run.Path(".config/FennoZo/OutlookArchiver");
            Assert.True(File.Exists(Path.Combine(root, "OutlookArchiver.config")));
            Assert.Contains("callback GetContent(selected-items-menu) = <menu", output);
            Assert.Contains("callback GetContent(folder-items-menu) = <menu", output);
            Assert.Equal(12, output.Split('\n').Count(l => l.Contains("command bar \"")));
            Assert.Contains("timer timer: running", output);
            // Searching only after "[host] quit" proves the timer stops at quit, not before.
            Assert.Contains("timer timer: stopped", output.Substring(output.IndexOf("[host] quit")));
            var sentProfiles = File.ReadAllText(Path.Combine(root, "outlook-sent-profiles.xml"));
            // Single() requires exactly one copy in Sent Items; its file name without .msg is the
            // entry id.
            var entryId = Path.GetFileNameWithoutExtension(Directory.GetFiles(Path.Combine(mailbox, "user@mailbox.example", "Sent Items")).Single());
            Assert.Contains(entryId, sentProfiles);

            // No action: the restart only reloads what the first run kept.
            run.Run(addIn, "--mailbox", mailbox);
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("SentProfiles.Count: 1", File.ReadAllText(Path.Combine(root, "OutlookArchiver.log")));
        }
    }
}
