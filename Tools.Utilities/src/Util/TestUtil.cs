/*
 * Finds a "Files" folder by searching upward from the executing assembly's directory, and builds
 * test paths under it. An "Output" folder beneath it is emptied and refilled by
 * CreateOutputDirectory with copies of chosen files or folders. Both directories are resolved
 * lazily once per process. SpinUntilEscape blocks until Escape is pressed on the console or the
 * token is cancelled elsewhere.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Tools.Utilities.Util
{
    public static class TestUtil
    {
        private static readonly Lazy<string> testDirectory = new Lazy<string>(() => ResolveDirectory("Files").FullName);

        /// <summary>
        /// Checks each directory from the assembly folder up to the root, returning the first
        /// match; null when none of them has one.
        /// </summary>
        public static DirectoryInfo ResolveDirectory(string pattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(PathUtil.GetParentPath(Assembly.GetExecutingAssembly().Location));

            do
            {
                DirectoryInfo directoryInfoMatch = directoryInfo.GetDirectories(pattern, searchOption).FirstOrDefault();

                if (directoryInfoMatch is not null) return directoryInfoMatch;

                directoryInfo = directoryInfo.Parent;
            }
            while (directoryInfo is not null);

            return null;
        }

        static string TestDirectory => testDirectory.Value;


        public static string GetTestPath(params string[] paths) => PathUtil.GetChildPath(TestDirectory, paths);

        private static readonly Lazy<string> outputDirectory = new Lazy<string>(() => GetTestPath("Output"));

        public static string GetOutputPath(string path, string extension = null)
        {
            // Rooted paths are made relative to the test directory so the output tree mirrors the
            // layout under it.
            path = Path.IsPathRooted(path) ? PathUtil.GetRelativePath(path, TestDirectory) : path;
            return PathUtil.GetChildPath(outputDirectory.Value, path + extension);
        }

        private static void CopyToOutputDirectory(string path)
        {
            // Relative paths resolve against the test directory; a missing source throws
            // FileNotFoundException.
            path = PathUtil.GetAbsolutePath(TestDirectory, path);

            if (File.Exists(path))
            {
                Directory.CreateDirectory(PathUtil.GetParentPath(GetOutputPath(path)));
                File.Copy(path, GetOutputPath(path));
            }
            else if (Directory.Exists(path))
            {
                Directory.CreateDirectory(GetOutputPath(path));
                // Replicates the tree by text replacement of the source prefix in each path,
                // creating folders before copying files into them.
                Directory.GetDirectories(path, "*", SearchOption.AllDirectories).ToList().ForEach(p => Directory.CreateDirectory(p.Replace(path, GetOutputPath(path))));
                Directory.GetFiles(path, "*", SearchOption.AllDirectories).ToList().ForEach(p => File.Copy(p, p.Replace(path, GetOutputPath(path))));
            }
            else
                throw new FileNotFoundException("File not found", PathUtil.GetFile(path));
        }

        public static string CreateOutputDirectory(params string[] paths)
        {
            string directory = outputDirectory.Value;

            DirectoryInfo directoryInfo = new DirectoryInfo(directory);

            if (directoryInfo.Exists)
            {
                // Existing contents are deleted but the folder itself is kept.
                directoryInfo.GetDirectories().ToList().ForEach(d => FileUtil.Delete(d, true));
                directoryInfo.GetFiles().ToList().ForEach(f => FileUtil.Delete(f));
            }
            else
                directoryInfo.Create();

            foreach (string path in paths)
            {
                CopyToOutputDirectory(path);
            }

            return directory;
        }

        public static void SpinUntilEscape(CancellationTokenSource cts)
        {
            void isTerminate()
            {
                if (cts.IsCancellationRequested) return;

                if (Console.KeyAvailable && (Console.ReadKey().Key == ConsoleKey.Escape))
                    cts.Cancel();
            }

            // Checks for a key on each spin, and cancels the token when the key read is Escape.
            SpinWait.SpinUntil(() => { isTerminate(); return cts.IsCancellationRequested; });
        }
    }
}
