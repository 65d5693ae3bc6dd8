/*
 * Gathers diagnostic facts about the host: this library's assembly version, the current process
 * image and its file version, and the OS version and language. It also reads installed runtime,
 * plug-in, web server and IDE versions from the registry, finds the default browser, and checks
 * whether two WMI event-trace classes are registered. Every property recomputes its value on each
 * access. Some probes return placeholder text such as "Not found" or "Not Installed." when data is
 * missing, while others let registry, file or WMI errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using Microsoft.Win32;

namespace Telerik.JustTrace.Api.Utilities
{
    /// <summary>
    /// Provides information about the host system and the installed software
    /// </summary>
    public static class SystemInformation
    {
       #region Properties

        public static string JustTraceVersion
        {
            get
            {
                // Reports the version of the assembly that contains this class, not of the hosting
                // executable.
                return typeof(SystemInformation).Assembly.GetName().Version.ToString();
            }
        }

        public static string HostingApp
        {
            get
            {
                using (Process p = Process.GetCurrentProcess())
                {
                    string image = p.MainModule.FileName;
                    // Keeps only the file name: a main module at C:\Tools\app.exe yields app.exe.
                    string result = Path.GetFileName(image);
                    return result;
                }
            }
        }

        public static string HostingAppVersion
        {
            get
            {
                using (Process p = Process.GetCurrentProcess())
                {
                    string result = p.MainModule.FileVersionInfo.FileVersion;
                    return result;
                }
            }
        }

        public static string OSVersion
        {
            get
            {
                // The bitness tag reflects the operating system, not this process: a 32-bit
                // process on a 64-bit OS still reports x64.
                string result = String.Format("{0} ({1})", Environment.OSVersion.VersionString,
                             IsWindows64 ? "x64" : "x86");
                return result;
            }
        }

        public static string OSLanguage
        {
            get
            {
                CultureInfo ci = CultureInfo.InstalledUICulture;
                StringBuilder stringBuilder = new StringBuilder();

                // Uses the culture the OS was installed with, not the current user's, e.g.
                // "English (United States) (en-US/ENU)".
                stringBuilder.AppendFormat("{0} ({1}/{2})", ci.EnglishName, ci.Name, ci.ThreeLetterWindowsLanguageName);
                return stringBuilder.ToString();
            }
        }

        public static string[] DotNetVersions
        {
            get
            {
                List<string> versions = new List<string>();

                using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                {
                    // Only subkeys whose names start with v are considered, and the v is stripped
                    // before checking whether the rest parses as a version.
                    IEnumerable<string> versionNames = ndp.GetSubKeyNames().Where(name => name.StartsWith("v"));
                    foreach (string name in versionNames)
                    {
                        string clean = name.Substring(1);
                        // Names that parse, such as v1.2, are added with their v prefix when the
                        // key's Install value is 1. A missing Install value defaults to 0, and the
                        // entry is skipped.
                        if (IsVersionString(clean))
                        {
                            using (RegistryKey version = ndp.OpenSubKey(name))
                            {
                                if (version != null && (int)version.GetValue("Install", 0) == 1)
                                {
                                    versions.Add(name);
                                }
                            }
                        }
                        else // Client profile, v4.0\Client
                        {
                            // Names that do not parse, such as v1, where "1" has a single
                            // component, are looked up under their Client subkey. The Version
                            // value stored there is added as is, without a v prefix, and an empty
                            // or missing value is skipped.
                            using (RegistryKey v40 = ndp.OpenSubKey(name + "\\Client"))
                            {
                                if (v40 != null && (int)v40.GetValue("Install", 0) == 1)
                                {
                                    string ver = v40.GetValue("Version") as string;
                                    if (string.IsNullOrEmpty(ver))
                                    {
                                        continue;
                                    }

                                    versions.Add(ver);
                                }
                            }
                        }
                    }
                }

                // The result can mix two formats: prefixed subkey names and raw Version values.
                return versions.ToArray();
            }
        }

        public static string ClrDllVersion
        {
            get
            {
                using (Process p = Process.GetCurrentProcess())
                {
                    foreach (ProcessModule m in p.Modules)
                    {
                        // Matches the module file name case-insensitively and returns the first
                        // match.
                        if (String.Compare(m.ModuleName, "clr.dll", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            string result = m.FileVersionInfo.FileVersion;
                            return result;
                        }
                    }
                }

                // Returned when no module named clr.dll is loaded in this process.
                return "Not available";
            }
        }

        public static string SilverlightVersion
        {
            get
            {
               
                try
                {
                    // IntPtr.Size of 8 means a 64-bit process, which finds 32-bit registry entries
                    // under Wow6432Node. A 32-bit process reads the plain path, which WOW64
                    // redirects to that same 32-bit view on a 64-bit system.
                    string keyName = IntPtr.Size == 8 ? @"SOFTWARE\Wow6432Node\Microsoft\Silverlight" : @"SOFTWARE\Microsoft\Silverlight";
                    using (RegistryKey versionKey = Registry.LocalMachine.OpenSubKey(keyName, false))
                    {
                        // A missing key throws inside the try and yields "Not found". An existing
                        // key without a Version value returns null instead.
                        return (string)versionKey.GetValue("Version");
                    }
                }
                catch
                {
                    return "Not found";
                }
            }
        }

        public static string Silverlight64Version
        {
            get
            {
                try
                {
                    if (!IsWindows64)
                    {
                        return "Not found";
                    }

                    var silexKey = @"SOFTWARE\Microsoft\Silverlight";

                    // Check if we are on WOW64 -> query the silverlight x64 req. in the WOW64 registry
                    bool isWow64 = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;

                    if (isWow64)
                    {
                        var version = RegistryHelper.QueryStringValueWoW64_64(RegistryHive.LocalMachine, silexKey, "Version");
                        return version ?? "Not found";
                    }
                    else
                    {
                        using (RegistryKey versionKey = Registry.LocalMachine.OpenSubKey(silexKey, false))
                        {
                            return (string)versionKey.GetValue("Version");
                        }
                    }
                }
                catch
                {
                    return "Not found";
                }
            }
        }

        public static string DefaultBrowserPath
        {
            get
            {
                RegistryKey key = null;
                string value = null;
                try
                {
                    try
                    {
                        // "Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice" may point to a browser that is not actually installed
                        const string keyname = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
                        using (RegistryKey userChoiseKey = Registry.CurrentUser.OpenSubKey(keyname, false))
                        {
                            // The Progid from the user's http choice becomes a class-root path of
                            // the form progid\shell\open\command. If that key is missing, the
                            // generic http handler command is used instead.
                            var programId = (string)userChoiseKey.GetValue("Progid");
                            var pathToHttpHandler = programId + @"\shell\open\command";
                            key = Registry.ClassesRoot.OpenSubKey(pathToHttpHandler, false)
                                  ?? Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command", false);
                        }
                    }
                    catch
                    {
                        // Any failure in the block above, such as a missing UserChoice key, falls
                        // back to the generic http handler.
                        const string pathWithoutUserChoise = @"http\shell\open\command";
                        key = Registry.ClassesRoot.OpenSubKey(pathWithoutUserChoise, false);
                    }

                    // Takes the text between the first pair of double quotes in the default
                    // command value. For "C:\B\b.exe" -- "%1", Split('"') gives an empty first
                    // element and the path at index 1. A missing key or an unquoted command throws
                    // here, and the exception reaches the caller after the key is closed.
                    value = ((string)key.GetValue(null, null)).Split('"')[1];
                }
                finally
                {
                    if (key != null)
                    {
                        key.Close();
                    }
                }

                return value;
            }
        }

        public static string DefaultBrowserVersion
        {
            get
            {
                var path = DefaultBrowserPath;
                // Reports the product version of the executable found by DefaultBrowserPath, so it
                // fails whenever that lookup fails.
                var fileVersion = FileVersionInfo.GetVersionInfo(path);
                return fileVersion.ProductVersion;
            }
        }

        public static string IISVersion
        {
            get
            {
                var version = IISHelperBase.IISVersion;
                // A null version from IISHelperBase is reported as "Not Installed".
                var result = version == null ? "Not Installed" : version.ToString();
                return result;
            }
        }

        public static string[] IISExpressVersions
        {
            get
            {
                var result = new List<string>();
                using (var iisExpress = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\IISExpress"))
                {
                    // The placeholder is added only when the root key is missing. An existing key
                    // with no version-named subkeys yields an empty array.
                    if (iisExpress != null)
                    {
                        var subKeys = iisExpress.GetSubKeyNames();
                        foreach (var vs in subKeys)
                        {
                            if (IsVersionString(vs))
                            {
                                result.Add(vs);
                            }
                        }
                    }
                    else
                    {
                        result.Add("Not Installed.");
                    }
                }

                return result.ToArray();
            }
        }

        public static string[] VisualStudioVersions
        {
            get
            {
                var versions = new List<string>();
                using (var vsKey = Registry.LocalMachine.OpenSubKey(VSNodePath))
                {
                    if (vsKey != null)
                    {
                        var versionNames = vsKey.GetSubKeyNames();
                        foreach (var vs in versionNames)
                        {
                            if (IsVersionString(vs))
                            {
                                using (var currentVS = vsKey.OpenSubKey(vs))
                                {
                                    // Subkeys without an InstallDir value are skipped. For the
                                    // others, the product version of devenv.exe in that folder is
                                    // reported, so the list holds file versions rather than subkey
                                    // names.
                                    var installDir = (string)currentVS.GetValue("InstallDir", null);
                                    if (installDir != null)
                                    {
                                        var path = Path.Combine(installDir, "devenv.exe");
                                        var fileVersion = FileVersionInfo.GetVersionInfo(path);
                                        versions.Add(fileVersion.ProductVersion);
                                    }
                                }
                            }
                        }
                    }
                }

                // Unlike IISExpressVersions, the placeholder is also returned when the key exists
                // but no usable entry was found.
                if (versions.Count == 0)
                {
                    versions.Add("Not Installed.");
                }

                return versions.ToArray();
            }
        }

        public static bool WmiRegistrationJustTrace
        {
            get
            {
                // Scans subclasses of EventTrace in the root\wmi namespace of the local machine,
                // where the dot stands for this computer.
                var instancePath = new ManagementPath(@"\\.\root\wmi:EventTrace");
                using (var instance = new ManagementClass(instancePath))
                {
                    foreach (var subClass in instance.GetSubclasses())
                    {
                        var name = subClass[@"__CLASS"].ToString();
                        // Each subclass object is disposed as soon as its name is read. The loop
                        // stops at the first match and returns false when none match.
                        subClass.Dispose();

                        // The class is defined in the 'mof' file, which is part of the profiler
                        if (name == @"Telerik_JustTrace_v1_0_0")
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public static bool WmiRegistrationClrRundown
        {
            get
            {
                var instancePath = new ManagementPath(@"\\.\root\wmi:EventTrace");
                using (var instance = new ManagementClass(instancePath))
                {
                    foreach (var subClass in instance.GetSubclasses())
                    {
                        // Same scan as WmiRegistrationJustTrace, compared against a different
                        // class name.
                        var name = subClass[@"__CLASS"].ToString();
                        subClass.Dispose();

                        // The class is defined in the 'mof' file, which is part of the .NET Framework
                        if (name == "Microsoft_Windows_DotNETRuntimeRundown")
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        #endregion

        #region Support methods

        private static bool IsVersionString(string name)
        {
            try
            {
                // System.Version needs two to four numeric parts: "1.2" and "1.2.3" pass, while
                // "1", "Client" or an empty string throw and give false.
                new Version(name);

                // If the conversion succeeds, this is a version string
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string VSNodePath
        {
            get
            {
                StringBuilder result = new StringBuilder(@"SOFTWARE\");
                // Chosen by OS bitness: on a 64-bit OS the path becomes
                // SOFTWARE\Wow6432Node\Microsoft\VisualStudio, otherwise
                // SOFTWARE\Microsoft\VisualStudio.
                if (IsWindows64)
                {
                    result.Append(@"Wow6432Node\");
                }

                result.Append(@"Microsoft\VisualStudio");
                return result.ToString();
            }
        }

        public static bool IsWindows64
        {
            get
            {
                return Environment.Is64BitOperatingSystem;
            }
        }

        public static bool IsWindowsVistaOrHigher
        {
            get
            {
                Version vista = Environment.OSVersion.Version;
                // Minor >= 0 always holds, so this reduces to Major >= 6: version 6.0 and later
                // return true, and 5.x returns false.
                return vista.Major > 6 || vista.Major == 6 && vista.Minor >= 0;
            }
        }

        #endregion
    }
}
