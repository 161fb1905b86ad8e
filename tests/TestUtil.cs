using System;
using System.IO;

namespace Tests
{
    /// <summary>A fresh folder in the temp path for one test.</summary>
    public static class TestUtil
    {
        /// <summary>In the code's own backslash form, which MONO_IOMAP resolves.</summary>
        public static string NewDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "archiver-tests", Guid.NewGuid().ToString("N"))).FullName.Replace('/', '\\');
        }

        public static string Child(string directory, string name)
        {
            return directory + "\\" + name;
        }
    }
}
