/*
 * Tests for the configuration model: advancing a processing configuration's current task, cloning
 * a task design, writing a schedule back to text, and reading tab-separated tables that include a
 * short row.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Configuration;
using Configuration.Data;
using Xunit;

namespace Tests
{
    /// <summary>The configuration model (004).</summary>
    public class ConfigurationTests
    {
        [Fact]
        public void AFinishedTaskWithTextMovesToTheNextTask()
        {
            // Both tasks sit in one section, and the two Tasks entries follow their order; the
            // test expects that finishing the first task with text makes "second" the current
            // task.
            var tasks = new List<Task> { new Task { Tag = "first" }, new Task { Tag = "second" } };
            var configuration = new ProcessingConfiguration
            {
                HotFolder = new HotFolder { Processor = new Processor { Sections = new List<Section> { new Section { Tasks = tasks } } } },
                Tasks = new List<string> { "0:0", "0:1" },
            };

            Assert.True(configuration.SetCurrentTaskStatus(TaskStatusType.Finished, "done"));
            Assert.Equal("second", configuration.GetCurrentTask().Tag);
        }

        [Fact]
        public void ACloneKeepsTheScript()
        {
            Assert.Equal("run()", new TaskDesignConfiguration { ChoiceId = "a", Script = "run()" }.Clone().Script);
        }

        [Fact]
        public void AnOvernightScheduleKeepsItsStopWhenWrittenAndReadAgain()
        {
            Assert.Equal("22:2:6", new Schedule("22:2:6").ToString());
        }

        [Fact]
        public void ShortAndRaggedRowsAreRead()
        {
            var path = Path.Combine(TestUtil.NewDirectory().Replace('\\', '/'), "table.txt");
            // The last row has no tab, so it holds only a key; the assertion expects it read as
            // key2 with an empty value, which joins to "key2|".
            File.WriteAllText(path, "-2\t-1\nkey1\tvalue1\nkey2\n");
            using (var table = Table.Open(path))
                Assert.Equal(new[] { "key1|value1", "key2|" }, table.GetListValues(1).Select(v => string.Join("|", v)));

            // Only the second row has a column 1, so that column's index is expected to map "c" to
            // row 1 alone.
            var indexes = Table.GetIndexedListValues(new List<string[]> { new[] { "a" }, new[] { "b", "c" } }).Key;
            Assert.Equal(new[] { 1 }, indexes[1]["c"]);
        }
    }
}
