/*
 * Loads VBScript files and calls a named procedure in them, either in-process through the COM
 * ScriptControl when one can be created, or otherwise by running the script file as a separate
 * process. GetOrAddScriptControl reads the file, fills in placeholders including scriptDir, and
 * caches either a ScriptControl holding the code or a FileHandler pointing at the file to run. Run
 * dispatches on which of the two it gets: the control path passes the arguments directly, with
 * dictionaries converted, while the process path passes them on the command line, writing
 * collections to temporary files. Bit flags in outputType choose between the raw result, an array
 * of exit code and text, and a ScriptException on a non-zero exit.
 */
using log4net;
using MSScriptControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Tools.Utilities.Cache;
using Tools.Utilities.FileHandling;

namespace Tools.Utilities.Util
{
    /// <summary>
    /// Carries the exit code, the output text and the procedure's returned array from a failed
    /// script run.
    /// </summary>
    [Serializable]
    public class ScriptException : Exception
    {
        public int ExitCode { get; set; }
        public string Text { get; set; }
        public object[] Output { get; set; }

        public ScriptException() { }

        public ScriptException(string message, Exception innerException, int exitCode, string text = null, object[] output = null)
            : base(message, innerException)
        {
            ExitCode = exitCode;
            Text = text;
            Output = output;
        }

        public ScriptException(Exception innerException, int exitCode, string text = null, object[] output = null)
            : this("Script error", innerException, exitCode, text, output)
        {
        }

        public ScriptException(int exitCode, string text, object[] output = null)
            : this(null, exitCode, text, output)
        {
        }
    }

    public class ScriptControlUtil
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ScriptControlUtil));

        /// <summary>
        /// Bit flags for Run's outputType: 1 returns an array instead of the raw result, 2 converts
        /// its first two items to int and string (in-process path only), and 4 throws on a non-zero
        /// exit code, but only together with 1; 7 sets all three.
        /// </summary>
        private const int OutputArray = 1;
        private const int OutputConvert = 2;
        private const int OutputException = 4;

        /// <summary>
        /// Optional folder for rewritten script copies; when unset they are written beside the
        /// original script.
        /// </summary>
        private static Func<string> getScriptCachePath = null;

        public static void Initialize(Func<string> getScriptCachePath)
        {
            ScriptControlUtil.getScriptCachePath = getScriptCachePath;
        }

        /// <summary>
        /// Probes once per process by creating a control and evaluating a trivial expression; only
        /// COMException is treated as "not supported".
        /// </summary>
        private static Lazy<bool> scriptControlSupported = new Lazy<bool>(() =>
        {
            try
            {
                var sc = new ScriptControl { Language = "VBScript" };
                sc.Eval("1 + 1");
            }
            catch (COMException ex)
            {
                log.Error("The application does not support Script control.", ex);
                return false;
            }
            return true;
        });

        private static bool ScriptControlSupported { get { return scriptControlSupported.Value; } }

        public static object GetOrAddScriptControl(string path, string key = null, IEnumerable<KeyValuePair<string, object>> args = null)
        {
            // Caches under key, or under the path when no key is given.
            return CacheController.Instance.GetOrAdd<object>(key ?? path, new FileInfo(path), f =>
            {
                log.InfoFormat("Loading script... (f: {0})", f);
                var script = FileUtil.TryReadAllText(f);
                log.DebugFormat("script: {0}", script);
                var symbols = new Dictionary<string, object>
                {
                    { "scriptDir", PathUtil.GetParentPath(path, 1) + "\\" },
                };

                // scriptDir is always added and ends with a backslash, so the caller's values come
                // first and scriptDir last.
                args = args?.Concat(symbols) ?? symbols;
                script = ParseUtil.ReplaceKeyValues(script, args);

                if (ScriptControlSupported)
                {
                    // 32 bit
                    var sc = new ScriptControl { Language = "VBScript" };
                    log.InfoFormat("Initializing ScriptControl... (f: {0}, script.Length: {1})", f, script.Length);
                    sc.AddCode(script);
                    return sc;
                }
                else
                {
                    // 64 bit
                    FileHandler handler;
                    // Since scriptDir is always the one extra entry, this is true only when the
                    // caller passed arguments of its own. The substituted text is then written to
                    // a copy named from the original name, the text's hash code and the extension,
                    // so different substitutions get different files; otherwise the original file
                    // is run.
                    if (args.Skip(1).Any())
                    {
                        var cachedScriptPath = PathUtil.GetChildPath(getScriptCachePath?.Invoke() ?? PathUtil.GetParentPath(path, 1), PathUtil.GetFile(path) + script.GetHashCode() + f.Extension);
                        FileUtil.TryWriteAllText(cachedScriptPath, script);
                        handler = new FileHandler(cachedScriptPath);
                    }
                    else
                    {
                        handler = new FileHandler(path);
                    }
                    log.DebugFormat("scriptFileHandler: {0}", handler);
                    return handler;
                }
            }, 999);
        }

        /// <summary>
        /// A string is taken as a script path; when no procedure is given, it is the text after the
        /// last '_' in what PathUtil.GetFile returns, so a name such as a_b_Save gives Save.
        /// </summary>
        public static object Run(object scriptControl, string procedure = null, int outputType = 0, params object[] args)
        {
            if (scriptControl is string)
            {
                var filePath = (string)scriptControl;
                procedure = procedure ?? PathUtil.GetFile(filePath).Split(new[] { '_' }).Last();
                scriptControl = GetOrAddScriptControl(filePath);
            }
            if (scriptControl is FileHandler)
            {
                // 64 bit

                try
                {
                    string directory = null;
                    // Creates one temporary folder per call, and only when a collection argument
                    // needs a file; the finally below deletes it.
                    Func<string> getDirectory = () =>
                    {
                        if (directory != null) return directory;
                        directory = PathUtil.GetChildPath(Path.GetTempPath(), IdUtil.GetId());
                        Directory.CreateDirectory(directory);
                        return directory;
                    };

                    var inputs = args
                        .Select(a =>
                        {
                            if (a != null)
                            {
                                // Dictionaries become lines of key, tab, value; other collections
                                // become one item per line. The script receives the file path
                                // instead of the data. Strings are not collections here and pass
                                // as text.
                                if (a is IDictionary)
                                {
                                    var dict = (IDictionary)a;
                                    var path = PathUtil.GetChildPath(getDirectory(), IdUtil.GetId() + ".txt");
                                    FileUtil.TryWriteAllText(path, string.Join("\r\n", dict.Keys.Cast<object>().Select(k => string.Join("\t", k, dict[k]))));
                                    return path;
                                }
                                else if (a is ICollection)
                                {
                                    var path = PathUtil.GetChildPath(getDirectory(), IdUtil.GetId() + ".txt");
                                    FileUtil.TryWriteAllText(path, string.Join("\r\n", ((ICollection)a).Cast<object>()));
                                    return path;
                                }
                            }
                            return a?.ToString();
                        })
                        .ToArray();

                    // Every argument is quoted, and null becomes an empty pair of quotes:
                    // arguments 5, null and a list give "5" "" "<temp>\<id>.txt".
                    var processArgs = string.Join(" ", inputs.Select(a => ("\"" + a + "\"")));
                    log.InfoFormat("Executing Script process...: {0} {1}", procedure, processArgs);
                    try
                    {
                        string text;
                        // The exit code follows ExecuteProcess, so -99 means a timeout and -1 a
                        // failure to run; OutputConvert has no effect on this path.
                        var exitCode = ProcessUtil.ExecuteProcess(((FileHandler)scriptControl).Path, processArgs, out text, CancellationToken.None);
                        log.InfoFormat("Script process executed: {0} {1} (exitCode: {2}, text: {3})", procedure, processArgs, exitCode, text);

                        if ((outputType & OutputArray) != 0)
                        {
                            if (exitCode != 0 && (outputType & OutputException) != 0)
                            {
                                throw new ScriptException(string.Format("Script process error: {0}", procedure), null, exitCode, text);
                            }
                            return new object[] { exitCode, text };
                        }
                        else
                        {
                            return exitCode;
                        }
                    }
                    finally
                    {
                        // Removes the temporary folder whether the script succeeded or threw.
                        if (directory != null) Directory.Delete(directory, true);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Script process error: {0}", procedure), ex);
                    // Logs and rethrows the same exception, so a ScriptException reaches the
                    // caller unchanged.
                    throw;
                }
            }
            else
            {
                // 32 bit
                try
                {
                    var inputs = args.Select(a =>
                    {
                        if (a != null)
                        {
                            if (a is IDictionary)
                            {
                                // Dictionaries are copied into a Scripting.Dictionary that
                                // VBScript can use; every other argument is passed as it is.
                                var dict = new Scripting.Dictionary();
                                var d = (IDictionary)a;
                                foreach (var key in d.Keys)
                                {
                                    dict.Add(key, d[key]);
                                }
                                return dict;
                            }
                        }
                        return a;
                    }).ToArray();

                    // Locking on the cached control keeps threads from calling into the same
                    // control at the same time.
                    lock (scriptControl)
                    {
                        log.InfoFormat("Executing Script procedure...: {0}", procedure);
                        var output = ((ScriptControl)scriptControl).Run(procedure, ref inputs);
                        log.InfoFormat("Script procedure executed: {0}", procedure);

                        if ((outputType & OutputArray) != 0)
                        {
                            // OutputArray expects the procedure to return an array; any other
                            // result makes this cast throw.
                            object[] outs = (object[])output;

                            if ((outputType & OutputConvert) != 0)
                            {
                                // Converts the script's value (for example the double 3 or the
                                // string "3") to int 3 and writes it back, so the returned array
                                // holds the converted values too.
                                var exitCode = (int)Convert.ChangeType(outs[0], typeof(int));
                                outs[0] = exitCode;
                                string text = null;
                                if (outs.Length > 1)
                                {
                                    text = (string)Convert.ChangeType(outs[1], typeof(string));
                                    outs[1] = text;
                                }

                                log.InfoFormat("procedure: {0}, exitCode: {1}, text: {2}", procedure, exitCode, text);

                                if (exitCode != 0 && (outputType & OutputException) != 0)
                                {
                                    throw new ScriptException(string.Format("Script procedure error: {0}", procedure), null, exitCode, text, outs);
                                }
                            }
                            return outs;
                        }
                        else
                        {
                            return output;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Script procedure error: {0}", procedure), ex);
                    throw;
                }
            }
        }
    }
}
