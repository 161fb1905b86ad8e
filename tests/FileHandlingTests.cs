using System.IO;
using Tools.Utilities.FileHandling;
using Xunit;

namespace Tests
{
    public class FileHandlingTests
    {
        [Fact]
        public void Placeholder()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var src = Path.Combine(dir, "a.txt");
            File.WriteAllText(src, "x");
            Assert.NotNull(FileHandler.TryAdd(src, Path.Combine(dir, "b.txt"), AddType.Copy));
            Assert.True(File.Exists(src));
        }
    }
}
