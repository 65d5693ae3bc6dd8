namespace Telerik.JustTrace.Api.Security
{
    using System;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using Microsoft.Win32;
    using Telerik.JustTrace.Util;

    public static class SecurityHelper
    {
        /// <summary>
        /// "ALL APPLICATION PACKAGES": the group Store apps run in.
        /// </summary>
        public const string AllApplicationPackagesSid = "S-1-15-2-1";

        public const string LocalSystemAccountName = @"NT AUTHORITY\SYSTEM";
        public const string LocalServiceAccountName = @"NT AUTHORITY\LOCAL SERVICE";
        public const string NetworkServiceAccountName = @"NT AUTHORITY\NETWORK SERVICE";

        public const string JustTraceRegKeyPath = @"SOFTWARE\Telerik\JustTrace";

        /// <summary>
        /// Creates the product's machine key with its Instance subkey (where per-process profiler
        /// settings go), writable by every user so profilees running under other accounts can use
        /// it. Failures (no rights, no registry) are logged.
        /// </summary>
        public static void CreateJustTraceRegKeys()
        {
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(JustTraceRegKeyPath + @"\Instance"))
                {
                    var security = key.GetAccessControl();
                    security.AddAccessRule(new RegistryAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), RegistryRights.FullControl,
                        InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                    key.SetAccessControl(security);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Get().Write(null, ex.ToString(), LogEntryType.Warning);
            }
        }
    }

    public static class IdentityUtils
    {
        public static void GrantFileAccessPermissions(string accountName, string directory)
        {
            try
            {
                GrantFileAccessPermissions((SecurityIdentifier)new NTAccount(accountName).Translate(typeof(SecurityIdentifier)), directory);
            }
            catch (Exception ex)
            {
                LoggerFactory.Get().Write(null, ex.ToString(), LogEntryType.Warning);
            }
        }

        /// <summary>
        /// Gives the account Modify rights on the directory and everything created in it.
        /// Failures are logged: the caller grants whether or not the account or ACLs exist.
        /// </summary>
        public static void GrantFileAccessPermissions(SecurityIdentifier sid, string directory)
        {
            try
            {
                var info = new DirectoryInfo(directory);
                var security = info.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                info.SetAccessControl(security);
            }
            catch (Exception ex)
            {
                LoggerFactory.Get().Write(null, ex.ToString(), LogEntryType.Warning);
            }
        }
    }
}
