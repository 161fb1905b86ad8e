/*
 * Tests standalone helpers from Tools.Utilities: an STA call, log level names, reflection into
 * key/value pairs, an HTTP post with gzip, process output capture, a script runner, local date
 * strings, a system lock and passphrase decryption. Each test sets up its own input, such as a
 * local HTTP server, a /bin/sh command or a temporary script. Tests that change process-wide state
 * (thread culture, TZ, root log level) restore it in finally, so later tests see the usual state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Tools.Utilities;
using Tools.Utilities.FileHandling;
using Tools.Utilities.Util;
using Xunit;

namespace Tests
{
    public class ToolsUtilTests
    {
        [Fact]
        public void CallStaPassesTheExceptionToTheCaller()
        {
            // CallSta runs the delegate on another thread, and the exception thrown there must
            // reach the caller with its own type.
            Assert.Throws<InvalidOperationException>(() => StaUtil.CallSta<int>(() => throw new InvalidOperationException()));
        }

        /// <summary>
        /// tr-TR is included because Turkish casing turns "i" into a dotted capital İ, so a
        /// culture-sensitive upper-casing of "info" would not match INFO.
        /// </summary>
        [Theory]
        [InlineData("warn", "en-US", "WARN")]
        [InlineData("fatal", "en-US", "FATAL")]
        [InlineData("info", "tr-TR", "INFO")]
        public void SetLogLevelTakesStandardNames(string name, string culture, string expected)
        {
            var current = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                LogUtil.SetLogLevel(name);
                Assert.Equal(expected, ((Hierarchy)LogManager.GetRepository()).Root.Level.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = current;
                LogUtil.SetLogLevel("");
            }
        }

        /// <summary>
        /// Has one static property, one instance property and an indexer, to show which members
        /// GetKeyVals reads from an instance and which from a type.
        /// </summary>
        public class Sample
        {
            public static string Kind => "sample";
            public DayOfWeek Day => DayOfWeek.Monday;
            public int this[int i] => i;
        }

        [Fact]
        public void GetKeyValsReadsSimpleProperties()
        {
            var keyVals = new object[] { new Sample() }.GetKeyVals().ToList();
            Assert.Contains(new KeyValuePair<string, object>("Sample.Day", DayOfWeek.Monday), keyVals);

            // The type form returns only the static Kind, so neither the instance property Day nor
            // the indexer appears there.
            Assert.Equal(new[] { new KeyValuePair<string, object>("Sample.Kind", "sample") }, typeof(Sample).GetKeyVals());
        }

        [Fact]
        public void PostAnswerIsDecompressed()
        {
            // Binding to port 0 gets a free port from the system. The listener is stopped at once
            // so that HttpListener can bind the same port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Answers one request, gzip-compressed only when the client offers gzip. Either
                // way the test passes only if the text read back is "<ok/>".
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var compress = (context.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip");
                    var body = Encoding.UTF8.GetBytes("<ok/>");
                    if (compress)
                    {
                        context.Response.AddHeader("Content-Encoding", "gzip");
                        using (var stream = new GZipStream(context.Response.OutputStream, CompressionMode.Compress))
                            stream.Write(body, 0, body.Length);
                    }
                    else context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                // The expected exit code for a successful answer here is 1.
                var text = HttpUtil.GetRequestString($"http://127.0.0.1:{port}/", "<x/>", out var exitCode);
                // Waits at most 10 seconds for the server task.
                serve.Wait(10000);

                Assert.Equal("<ok/>", text);
                Assert.Equal(1, exitCode);
            }
        }

        [Fact]
        public void ExecuteProcessReturnsEveryLine()
        {
            // 20000 lines show that no output is lost. The split drops empty entries, so the
            // line-ending form does not matter.
            var exitCode = ProcessUtil.ExecuteProcess("/bin/sh", "-c \"seq 1 20000\"", out var text, CancellationToken.None);

            Assert.Equal(0, exitCode);
            Assert.Equal(Enumerable.Range(1, 20000).Select(i => i.ToString()), text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void ExitedGetsEveryLine()
        {
            var done = new TaskCompletionSource<string>();
            // TrySetResult keeps only the first output handed to the callback; the process handle
            // is disposed after the check.
            using (ProcessUtil.StartProcess("/bin/sh", "-c \"seq 1 20000\"", (output, error) => done.TrySetResult(output)))
            {
                Assert.True(done.Task.Wait(30000));
                Assert.Equal(Enumerable.Range(1, 20000).Select(i => i.ToString()), done.Task.Result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        [Fact]
        public void ExecuteProcessReadingToEndWithMuchErrorOutputEnds()
        {
            string text = null;
            // Runs in a task with a 30-second limit, so a hang fails the test instead of blocking
            // it. The output may start only with "done", which means the 30000 lines written to
            // stderr are not in it.
            var run = Task.Run(() => ProcessUtil.ExecuteProcess("/bin/sh", "-c \"seq 1 30000 >&2; echo done\"", out text, CancellationToken.None, outputReadToEnd: true));

            Assert.True(run.Wait(30000));
            Assert.Equal(0, run.Result);
            Assert.StartsWith("done", text);
        }

        [Fact]
        public void ScriptFileRunsWithItsArguments()
        {
            var script = Path.Combine(TestUtil.NewDirectory().Replace('\\', '/'), "echo_Main.sh");
            File.WriteAllText(script, "#!/bin/sh\necho \"[$1][$2]\"\n");
            using (var chmod = System.Diagnostics.Process.Start("chmod", "+x " + script)) chmod.WaitForExit();

            // Arguments are the script, the entry name "Main", 1, then "a" and null. The result is
            // an array of exit code and output, and the null becomes an empty $2, giving "[a][]".
            var output = (object[])ScriptControlUtil.Run(new FileHandler(script), "Main", 1, "a", null);

            Assert.Equal(0, output[0]);
            Assert.StartsWith("[a][]", (string)output[1]);
        }

        [Fact]
        public void LocalDatesRoundTripThroughTheirStringValue()
        {
            var tz = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // Clearing the cached data makes TimeZoneInfo.Local pick up the new TZ; the value
                // read back must equal the date's universal time.
                Environment.SetEnvironmentVariable("TZ", "Europe/Helsinki");
                TimeZoneInfo.ClearCachedData();
                var date = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);

                var value = PropertyUtil.GetValue(PropertyUtil.GetStringValue(date), PropertyType.Date);

                Assert.Equal(date.ToUniversalTime(), value);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void DisposedLockClosesEveryMutex()
        {
            var id = Guid.NewGuid().ToString("N");
            // The outer lock holds the id while another thread creates and disposes a second lock
            // on the same id. The private lockedDict of that second lock is read by reflection,
            // and its single mutex must be closed.
            using (new SysLock(id))
            {
                SysLock other = null;
                var thread = new Thread(() => { other = new SysLock(id); other.Dispose(); });
                thread.Start();
                thread.Join();

                var mutexes = (Dictionary<Mutex, bool>)typeof(SysLock).GetField("lockedDict", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(other);
                Assert.Throws<ObjectDisposedException>(() => mutexes.Keys.Single().WaitOne(0));
            }
        }

        [Fact]
        public void DecryptsWithANonAsciiPassphrase()
        {
            // The passphrase holds the non-ASCII letter ä; the expected plaintext is fixed.
            Assert.Equal("secret text", CryptoUtil.DecryptCryptoJSAESString("U2VaiBNfH0/kX6a1OGT7tpXXj2lNJXh0a8wWK6n5Sev=", "p\u00e4ss"));
        }
    }
}
