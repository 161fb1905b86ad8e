using System;
using System.Runtime.InteropServices;

namespace Tools.Utilities.Util
{ 
    public static class UserValidator
    {
        const int LOGON32_PROVIDER_DEFAULT = 0;
        const int LOGON32_LOGON_NETWORK = 3;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        extern static int CloseHandle(IntPtr hObject);

        public static bool Validate(string user, string password)
        {
            if (string.IsNullOrWhiteSpace(user)) return false;
            try
            {
                string[] parts = user.Split('\\');
                IntPtr token = IntPtr.Zero;

                // A network logon checks the credentials without starting an interactive session;
                // the token handle is closed right away. A name without a domain is looked up as a
                // user@domain name, or else in the local account database.
                if (LogonUser(parts[parts.Length - 1], parts.Length > 1 ? parts[0] : user.Contains("@") ? null : ".", password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, ref token))
                {
                    CloseHandle(token);
                    return true;
                }
            }
            catch
            { }

            return false;
        }

    }
}
