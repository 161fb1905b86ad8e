using System;
using System.IO;
using System.Linq;
using Tools.Utilities.ObjectDictionary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Outlook add-in's command bar buttons for the error log, the issue report,
    /// the options, the log and root folders and the user settings, clicked in the host stand-in.
    /// </summary>
    public class OutlookButtonsTests
    {
        const string addIn = "OutlookArchiver/bin/Debug/OutlookArchiver.dll";
        static readonly string explorer = Path.Combine(OfficeHostRun.Root, "stubs/explorer");

        // The shell stand-in, which the buttons start as explorer.exe, is found on PATH.
        static OutlookButtonsTests()
        {
            if (!Environment.GetEnvironmentVariable("PATH").Contains(explorer))
                Environment.SetEnvironmentVariable("PATH", explorer + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        static string Root(OfficeHostRun run, string file = "") => Path.Combine(run.Path(".config/FennoZo/OutlookArchiver"), file);

        static string Click(OfficeHostRun run, string addInPath, string tag, params string[] options)
            => run.Run(addInPath, new[] { "--mailbox", run.Path("mailbox"), "--action", "click:" + tag }.Concat(options).ToArray());

        static string WriteUserSettings(OfficeHostRun run, bool optionsEditor)
        {
            Directory.CreateDirectory(Root(run));
            File.WriteAllText(Root(run, "UserSettings.config"), $"<configuration><Settings><Setting id=\"language\">eng</Setting><Setting id=\"archiverOptionsEditorEnabled\">{optionsEditor}</Setting><Setting id=\"UserPrincipal.DisplayName\">Tester</Setting></Settings></configuration>");
            return Root(run, "UserSettings.config");
        }

        // An item listed in the error log is not archived; clearing the log deletes the file
        // and tells how many entries it held, and the item is archived on the next click.
        [Fact]
        public void ClearErrorLogUnblocksItems()
        {
            var run = new OfficeHostRun();
            var item = OutlookArchiverTests.Mail(Directory.CreateDirectory(run.Path("mailbox/user@mailbox.example/Inbox")).FullName, "Blocked");
            var errorLogPath = Path.Combine(Directory.CreateDirectory(Root(run)).FullName, "outlook-error-log.bin");
            using (var errorLog = HashLog.Create(errorLogPath))
            {
                errorLog.Add(HashUtil.GetHashCode("Blocked"), 1);
                errorLog.Add(42, 1);
                errorLog.Flush();
            }
            const string archive = "OA_ITEMS_BODY_AND_ATTACHMENTS_BUTTON_2015";

            Click(run, addIn, archive, "--select", "Blocked", "--answer", "OK");
            Assert.DoesNotContain("Gearchiveerd", File.ReadAllText(item));

            Assert.Contains("dialog \"Archiver\": 2 error(s) cleared. -> OK", Click(run, addIn, "OA_CLEAR_ERROR_LOG_BUTTON_2015", "--answer", "OK"));
            Assert.False(File.Exists(errorLogPath));

            Click(run, addIn, archive, "--select", "Blocked", "--answer", "OK");
            Assert.Contains("Subject: Blocked (Gearchiveerd op ", File.ReadAllText(item));
        }

        // A new mail to the configured recipient with copies of the add-in's .dll.config,
        // the configuration, the system information and, when there is a file, the user settings.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReportIssueAttachesCopies(bool userSettings)
        {
            var run = new OfficeHostRun();
            var userSettingsPath = userSettings ? WriteUserSettings(run, false) : null;
            var output = Click(run, addIn, "OA_REPORT_ISSUE_BUTTON_2015");

            Assert.DoesNotContain("dialog", output);
            var displayed = output.Split('\n').Single(l => l.StartsWith("[host] displayed:"));
            Assert.Contains("\"Outlook Archiver issue report from ", displayed);
            Assert.Contains("to \"support@archive.example\"", displayed);
            string Copy(string name, string original) => $"{name} ({new FileInfo(original).Length} bytes)";
            Assert.Contains(Copy("OutlookArchiver.dll.txt", Path.Combine(OfficeHostRun.Root, addIn + ".config")), displayed);
            Assert.Contains(Copy("OutlookArchiver.txt", Root(run, "OutlookArchiver.config")), displayed);
            Assert.Contains("SysInfo.txt (", displayed);
            Assert.Equal(userSettings, displayed.Contains(userSettings ? Copy("UserSettings.txt", userSettingsPath) : "UserSettings.txt"));
        }

        // Show log file and show root folder start the shell on those paths; options starts
        // another program named as editor with the configuration path, or by default the
        // configuration editor beside the add-in with the path and "outlook". (An empty ConfigEditor
        // opens the file by its association, which Mono refuses: read, not run.)
        [Theory]
        [InlineData("OA_SHOW_LOG_FILE_BUTTON_2015", null, "explorer.exe \"/select,\" \"{0}/OutlookArchiver.log\"")]
        [InlineData("OA_SHOW_ROOT_FOLDER_BUTTON_2015", null, "explorer.exe \"/select,\" \"{0}\"")]
        [InlineData("OA_OPTIONS_BUTTON_2015", "explorer.exe", "explorer.exe \"{0}/OutlookArchiver.config\"")]
        [InlineData("OA_OPTIONS_BUTTON_2015", null, "ConfigurationEditor.exe \"{0}/OutlookArchiver.config\" \"outlook\"")]
        public void ButtonStartsProgram(string tag, string configEditor, string expected)
        {
            var run = new OfficeHostRun();
            WriteUserSettings(run, true);
            if (configEditor != null)
                File.WriteAllText(Root(run, "OutlookArchiver.config"), $"<configuration><ConfigEditor>{configEditor}</ConfigEditor></configuration>");
            // The add-in runs from a copy of its folder, where the editor is the recording stand-in.
            var addInCopy = Directory.CreateDirectory(run.Path("addin")).FullName;
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(Path.Combine(OfficeHostRun.Root, addIn))))
                File.Copy(file, Path.Combine(addInCopy, Path.GetFileName(file)));
            File.Copy(Path.Combine(explorer, "explorer.exe"), Path.Combine(addInCopy, "ConfigurationEditor.exe"));
            var output = Click(run, Path.Combine(addInCopy, Path.GetFileName(addIn)), tag);

            Assert.DoesNotContain("(hidden)", output);
            Assert.Contains("] " + string.Format(expected, Root(run)), output.Replace('\\', '/'));
        }

        // An editor that cannot be started is reported, and the add-in carries on.
        [Fact]
        public void OptionsReportAnEditorThatCannotBeStarted()
        {
            var run = new OfficeHostRun();
            WriteUserSettings(run, true);
            File.WriteAllText(Root(run, "OutlookArchiver.config"), $"<configuration><ConfigEditor>{run.Path("missing-editor")}</ConfigEditor></configuration>");
            var output = Click(run, addIn, "OA_OPTIONS_BUTTON_2015", "--answer", "OK");

            Assert.Contains("dialog \"Archiver Error\"", output);
            Assert.Contains("0 error(s) in the add-in's callbacks", output);
        }

        // The dialog shows the current settings; OK saves them, completed, to the user
        // settings file; Cancel leaves the file as it was.
        [Theory]
        [InlineData("OK")]
        [InlineData("Cancel")]
        public void UserSettingsSavedOnOk(string answer)
        {
            var run = new OfficeHostRun();
            var before = File.ReadAllText(WriteUserSettings(run, false));
            var output = Click(run, addIn, "OA_USER_SETTINGS_BUTTON_2015", "--answer", answer);

            Assert.Contains("dialog \"User Settings\": Language | Display name | Tester | E-mail address | Machine name | ", output);
            var after = File.ReadAllText(Root(run, "UserSettings.config"));
            if (answer == "OK")
                Assert.Contains("<Setting id=\"Environment.MachineName\">", after);
            else
                Assert.Equal(before, after);
        }
    }
}
