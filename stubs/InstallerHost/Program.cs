// Installer host stand-in: does installutil's part for one assembly, and no more. Mono's
// installutil never sets an installer's Context and keeps each parameter's leading '/', so this
// loads the assembly named on the command line, creates each [RunInstaller(true)] installer, gives
// it a Context holding the command line's parameters (names without their '/'), and calls Install
// and Commit, or Rollback when Install throws.
//
//   mono InstallerHost.exe <assembly.dll> /Install=True /Setup=<path> [/name=value ...]
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstallerHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                Run(args[0], args.Skip(1).ToArray());
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 1;
            }
        }

        public static void Run(string assemblyPath, string[] parameters)
        {
            var assembly = Assembly.LoadFrom(Path.GetFullPath(assemblyPath));
            var context = new InstallContext();
            foreach (var parameter in parameters.Select(p => p.TrimStart('/', '-')))
            {
                var index = parameter.IndexOf('=');
                context.Parameters[index < 0 ? parameter : parameter.Substring(0, index)] = index < 0 ? "" : parameter.Substring(index + 1);
            }
            foreach (var type in assembly.GetTypes().Where(t => typeof(Installer).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller)))
            {
                using (var installer = (Installer)Activator.CreateInstance(type))
                {
                    installer.Context = context;
                    var state = new Hashtable();
                    try
                    {
                        installer.Install(state);
                    }
                    catch
                    {
                        installer.Rollback(state);
                        throw;
                    }
                    installer.Commit(state);
                }
            }
        }
    }
}
