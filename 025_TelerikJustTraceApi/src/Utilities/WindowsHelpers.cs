/*
 * Reads a Windows service's process id, logon account and executable path through WMI queries of
 * Win32_Service, and reads string values from the 64-bit registry view. Each service value comes
 * from its own query keyed by the service name, which returns the first matching row.
 */
namespace Telerik.JustTrace.Api.Utilities
{
    using System;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using Microsoft.Win32;

    /// <summary>
    /// Service details the service list shows, read through WMI (Win32_Service).
    /// </summary>
    public static class WindowsServiceHelper
    {
        public static int GetProcessId(ServiceController service)
        {
            // WMI boxes ProcessId as an unsigned number, so Convert is needed. A missing service
            // or a null value gives 0.
            object value = GetServiceProperty(service, "ProcessId");
            return value == null ? 0 : Convert.ToInt32(value);
        }

        public static string SecurityAccount(ServiceController service)
        {
            // The as-cast gives null when the service or its StartName value is missing.
            return GetServiceProperty(service, "StartName") as string;
        }

        /// <summary>
        /// The service's executable, without quotes and arguments.
        /// </summary>
        public static string GetImage(ServiceController service)
        {
            string pathName = GetServiceProperty(service, "PathName") as string;
            if (string.IsNullOrEmpty(pathName))
            {
                return pathName;
            }
            pathName = pathName.Trim();
            // For a quoted path the text between the first two quotes is kept: "C:\Program
            // Files\x.exe" -a gives C:\Program Files\x.exe. With no closing quote, only the quotes
            // are trimmed.
            if (pathName.StartsWith("\""))
            {
                int end = pathName.IndexOf('"', 1);
                return end > 0 ? pathName.Substring(1, end - 1) : pathName.Trim('"');
            }
            // An unquoted path is cut right after the first ".exe", in any case: C:\Svc\app.EXE -k
            // gives C:\Svc\app.EXE. Without ".exe" the trimmed text is returned as is.
            int exe = pathName.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe > 0 ? pathName.Substring(0, exe + 4) : pathName;
        }

        private static object GetServiceProperty(ServiceController service, string property)
        {
            // Single quotes in the service name are backslash-escaped, as WQL string literals
            // need.
            using (var searcher = new ManagementObjectSearcher(string.Format("SELECT {0} FROM Win32_Service WHERE Name = '{1}'", property, service.ServiceName.Replace("'", "\\'"))))
            using (var results = searcher.Get())
            {
                // Service names are unique, so at most one row comes back. Its value is returned;
                // with no row the method falls through to null.
                foreach (ManagementObject item in results)
                {
                    return item[property];
                }
            }
            return null;
        }
    }

    public static class RegistryHelper
    {
        /// <summary>
        /// Reads a string value from the 64-bit registry view, also from a 32-bit process.
        /// Null when the key or value is missing.
        /// </summary>
        public static string QueryStringValueWoW64_64(RegistryHive hive, string keyName, string valueName)
        {
            // On a 32-bit Windows the 64-bit view falls back to the default view.
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (var key = baseKey.OpenSubKey(keyName))
            {
                // A value that is not a string, such as a DWORD, also gives null.
                return key == null ? null : key.GetValue(valueName) as string;
            }
        }
    }
}
