/*
 * Gathers user, machine and application facts into one name-to-value map, kept per key from
 * getKey, which defaults to the current Windows identity name. Callers may store extra objects for
 * a key through SysInfoObjects. The first read through any public accessor then builds a
 * SysInfoContext, which reads the user principal, Windows identity, Environment and those objects
 * once. Contexts are cached in a concurrent dictionary until the objects are set again or Clear is
 * called. Lookup keys take the form "Type.Member", built from nameof so they follow renames.
 */
using Polenter.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Tools.Utilities.Util
{
    public static class SysInfoUtil
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SysInfoUtil));

        public static readonly string UserPrincipal_EmailAddress = $"{nameof(UserPrincipal)}.{nameof(UserPrincipal.EmailAddress)}";
        public static readonly string UserPrincipal_DisplayName = $"{nameof(UserPrincipal)}.{nameof(UserPrincipal.DisplayName)}";

        public static readonly string WindowsIdentity_Name = $"{nameof(WindowsIdentity)}.{nameof(WindowsIdentity.Name)}";

        public static readonly string Environment_MachineName = $"{nameof(Environment)}.{nameof(Environment.MachineName)}";
        public static readonly string Environment_UserName = $"{nameof(Environment)}.{nameof(Environment.UserName)}";
        public static readonly string Environment_UserDomainName = $"{nameof(Environment)}.{nameof(Environment.UserDomainName)}";

        public static readonly string AssemblyName_CodeBase = $"{nameof(AssemblyName)}.{nameof(AssemblyName.CodeBase)}";
        public static readonly string AssemblyName_FullName = $"{nameof(AssemblyName)}.{nameof(AssemblyName.FullName)}";

        public static readonly string Version_Major = $"{nameof(Version)}.{nameof(System.Version.Major)}";
        public static readonly string Version_Minor = $"{nameof(Version)}.{nameof(System.Version.Minor)}";
        public static readonly string Version_Build = $"{nameof(Version)}.{nameof(System.Version.Build)}";
        public static readonly string Version_Revision = $"{nameof(Version)}.{nameof(System.Version.Revision)}";

        public static readonly string Version = $"{nameof(Version)}";

        /// <summary>
        /// Replaceable at run time, so callers can key the caches by something other than the
        /// Windows account.
        /// </summary>
        public static Func<string> getKey = () => { using (var identity = WindowsIdentity.GetCurrent()) return identity.Name; };
        public static string Key => getKey();
        public static object[] defaultSysInfoObjects = null;

        /// <summary>
        /// Objects supplied per key; when a key has no entry, the getter falls back to
        /// defaultSysInfoObjects.
        /// </summary>
        static ConcurrentDictionary<string, object[]> sysInfoObjects = new ConcurrentDictionary<string, object[]>();

        public static object[] SysInfoObjects
        {
            get => sysInfoObjects.TryGetValue(Key, out object[] objects) ? objects : defaultSysInfoObjects;
            set
            {
                // The cached context for this key is dropped so the next read rebuilds it with the
                // new objects.
                sysInfoObjects[Key] = value;
                sysInfoContexts.TryRemove(Key, out _);
            }
        }

        /// <summary>
        /// Holds one key's gathered values; each property fills its backing field on first use and
        /// never refreshes it.
        /// </summary>
        class SysInfoContext
        {
            public object[] SysInfoObjects { get; set; }

            /// <summary>
            /// Keys that SysInfoProperties keeps; AppInfoProperties uses the next list the same
            /// way.
            /// </summary>
            static readonly string[] sysInfoPropertyKeys =
            new string[]
            {
                UserPrincipal_EmailAddress,
                UserPrincipal_DisplayName,

                Environment_MachineName,
                Environment_UserDomainName
            };

            static readonly string[] appInfoPropertyKeys =
            new string[]
            {
                AssemblyName_CodeBase,
                AssemblyName_FullName,

                Version
            };

            private Dictionary<string, object> sysInfo = null;

            // In its own method, so that a runtime without the directory assembly (Mono) fails
            // inside the caller's try.
            private static object CurrentUserPrincipal() => UserPrincipal.Current;

            private Dictionary<string, object> SysInfo
            {
                get
                {
                    // All collection work below happens only once per context.
                    if (sysInfo is not null) return sysInfo;

                    List<KeyValuePair<string, object>> keyVals = new List<KeyValuePair<string, object>>();

                    Stopwatch stopwatch = new Stopwatch();

                    stopwatch.Start();

                    try
                    {
                        // Read through a helper so a load failure lands in this try; one COM error
                        // code is only expected noise and is logged at debug level.
                        keyVals.AddRange(new object[] { CurrentUserPrincipal() }.GetKeyVals());
                    }
                    catch (COMException e)
                    {
                        if (e.ErrorCode != -2147016672)
                            log.Error(e);
                        else
                            log.Debug(e);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }

                    try
                    {
                        using (var identity = WindowsIdentity.GetCurrent())
                            keyVals.AddRange(new object[] { identity }.GetKeyVals());
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                    try
                    {
                        keyVals.AddRange(typeof(Environment).GetKeyVals());
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }

                    // This resolves to the context's own SysInfoObjects, the snapshot taken when
                    // the context was created, not the static property.
                    if (SysInfoObjects is not null)
                    {
                        try
                        {
                            // Each Version object is added under "Version" as its string, ahead of
                            // GetKeyVals, so it wins over any later pair with that key.
                            foreach (Version v in SysInfoObjects.OfType<Version>())
                            {
                                keyVals.Add(new KeyValuePair<string, object>(SysInfoUtil.Version, v.ToString()));
                            }

                            keyVals.AddRange(SysInfoObjects.GetKeyVals());
                        }
                        catch (Exception e)
                        {
                            log.Error(e);
                        }
                    }

                    stopwatch.Stop();

                    log.InfoFormat("ElapsedMilliseconds (SysInfo): {0}", stopwatch.ElapsedMilliseconds);

                    // GroupBy keeps the first pair per key, so earlier sources win: principal,
                    // then identity, then Environment, then supplied objects. Nulls are dropped
                    // only after that, so a null principal value hides a later non-null one for
                    // the same key.
                    return sysInfo ??=
                        keyVals
                        .GroupBy(k => k.Key, (_, g) => g.First())
                        .Where(k => k.Value is not null)
                        .ToDictionary(k => k.Key, k => k.Value);
                }
            }

            public Dictionary<string, object> SysInfoProperties => sysInfoProperties ??=
                SysInfo
                .Where(k => sysInfoPropertyKeys.Contains(k.Key))
                .ToDictionary(k => k.Key, k => k.Value);

            private Dictionary<string, object> sysInfoProperties = null;

            public Dictionary<string, object> AppInfoProperties => appInfoProperties ??=
                SysInfo
                .Where(k => appInfoPropertyKeys.Contains(k.Key))
                .ToDictionary(k => k.Key, k => k.Value);

            private Dictionary<string, object> appInfoProperties = null;

            /// <summary>
            /// A blank or whitespace string counts as missing; for example, a DisplayName of "  "
            /// returns defaultValue.
            /// </summary>
            public object GetSysInfoValue(string key, object defaultValue = null)
            {
                SysInfo.TryGetValue(key, out object value);
                return value switch
                {
                    string s => !string.IsNullOrWhiteSpace(s) ? value : defaultValue,
                    not null => value,
                    _ => defaultValue
                };
            }

            /// <summary>
            /// Positional values in a fixed order: user name, display name falling back to user
            /// name, email, identity name, domain, machine.
            /// </summary>
            public object[] SysInfoArgs => sysInfoArgs ??=
                new object[]
                {
                    GetSysInfoValue(Environment_UserName),
                    GetSysInfoValue(UserPrincipal_DisplayName, GetSysInfoValue(Environment_UserName)),
                    GetSysInfoValue(UserPrincipal_EmailAddress),

                    GetSysInfoValue(WindowsIdentity_Name),

                    GetSysInfoValue(Environment_UserDomainName),
                    GetSysInfoValue(Environment_MachineName)
                };

            object[] sysInfoArgs = null;
        }

        /// <summary>
        /// One context per key; removed by the SysInfoObjects setter and by Clear.
        /// </summary>
        static ConcurrentDictionary<string, SysInfoContext> sysInfoContexts = new ConcurrentDictionary<string, SysInfoContext>();

        private static SysInfoContext GetSysInfoContext()
        {
            // GetOrAdd may run the factory more than once under contention, but only one result is
            // stored.
            return sysInfoContexts.GetOrAdd(Key, k =>
            {
                SysInfoContext context = new SysInfoContext { SysInfoObjects = SysInfoObjects };
                // Forcing SysInfoArgs fills SysInfo here, so the slow gathering happens when the
                // context is created, not on a later read.
                _ = context.SysInfoArgs;
                return context;
            });
        }

        public static Dictionary<string, object> SysInfoProperties => GetSysInfoContext().SysInfoProperties;
        public static Dictionary<string, object> AppInfoProperties => GetSysInfoContext().AppInfoProperties;

        public static object GetSysInfoValue(string key, object defaultValue = null) => GetSysInfoContext().GetSysInfoValue(key, defaultValue);

        public static object[] SysInfoArgs => GetSysInfoContext().SysInfoArgs;

        /// <summary>
        /// Read straight from Environment each time, with no cache and no per-key state.
        /// </summary>
        public static object[] EnvInfoArgs => new string[] { Environment.UserName, Environment.UserDomainName, Environment.MachineName };

        /// <summary>
        /// Stores null rather than removing the entry, so later SysInfoObjects reads for that key
        /// return null instead of defaultSysInfoObjects. Returns whether a cached context was
        /// removed.
        /// </summary>
        public static bool Clear(string key = null)
        {
            key = key ?? Key;

            log.DebugFormat("key: {0}", key);

            sysInfoObjects[key] = null;
            return sysInfoContexts.TryRemove(key, out _);
        }
    }
}
