/*
 * Runs an add-in in the OfficeHost executable under Mono, with HOME set to a fresh folder for each
 * instance so that configuration, log and stores land where the tests can read them. Root is found
 * once by walking up from the test binaries to the folder that holds Archiver.slnx, and both
 * executable paths are built from it. Run blocks until the process ends, then leaves the exit code
 * and the merged output on the instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Runs an add-in in the Office host stand-in, as the README's start command does, with its own
    /// home folder so that its configuration, log and stores stay in the run's folder.
    /// </summary>
    public class OfficeHostRun
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // If no ancestor holds the solution file, Parent eventually becomes null and the loop
            // throws.
            while (!File.Exists(System.IO.Path.Combine(dir.FullName, "Archiver.slnx")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public string Home { get; } = TestUtil.NewDirectory().Replace('\\', '/');
        public int ExitCode { get; private set; }
        public string Output { get; private set; }

        public string Run(string addIn, params string[] options)
        {
            var startInfo = new ProcessStartInfo("mono")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.Arguments = string.Join(" ", new[] { System.IO.Path.Combine(Root, "stubs/OfficeHost/bin/Debug/OfficeHost.exe"), System.IO.Path.Combine(Root, addIn) }.Concat(options).Select(a => "\"" + a + "\""));
            startInfo.EnvironmentVariables["HOME"] = Home;
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            var output = new StringBuilder();
            using (var process = Process.Start(startInfo))
            {
                // Both streams append to the same builder from callback threads, so each append is
                // locked; stdout and stderr lines interleave in arrival order.
                process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The process is killed after 120000 ms (two minutes). The untimed wait that
                // follows also lets the asynchronous readers finish, so the output is complete
                // before it is read.
                if (!process.WaitForExit(120000))
                    process.Kill();
                process.WaitForExit();
                ExitCode = process.ExitCode;
            }
            return Output = output.ToString();
        }

        /// <summary>A path below the run's home folder.</summary>
        public string Path(string relative) => System.IO.Path.Combine(Home, relative);
    }
}
