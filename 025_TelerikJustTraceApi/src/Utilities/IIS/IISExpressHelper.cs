/*
 * Lists the IIS Express installations recorded under HKLM in both registry views. It first reads
 * the native key as the current process sees it. On a 64-bit OS it then reads the other view: a
 * 64-bit process opens the Wow6432Node key for 32-bit installs, and a 32-bit process explicitly
 * opens the 64-bit registry view. Each version subkey that has an InstallPath becomes one
 * Installation, tagged with the bitness of the view it came from.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace Telerik.JustTrace.Api.Utilities.IIS
{
    public static class IISExpressHelper
    {
        public const string IISExpressExecutableName = "iisexpress.exe";

        public const string NativeKeyName = @"Software\Microsoft\IISExpress";

        public const string WowKeyName = @"Software\Wow6432Node\Microsoft\IISExpress";

        public static List<Installation> FindInstallations()
        {
            bool isTraceProcess64Bit = IntPtr.Size == 8;

            var installations = new List<Installation>();

            using (var root = Registry.LocalMachine.OpenSubKey(NativeKeyName))
            {
                // For a 32-bit process this key is redirected to the 32-bit view, so the entries
                // are tagged with the process bitness.
                EnumerateVersions(root, isTraceProcess64Bit, installations);
            }

            if (Environment.Is64BitOperatingSystem)
            {
                if (isTraceProcess64Bit)
                {
                    using (var root = Registry.LocalMachine.OpenSubKey(WowKeyName))
                    {
                        EnumerateVersions(root, false, installations);
                    }
                }
                else
                {
                    using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (var root = localMachineKey.OpenSubKey(NativeKeyName))
                    {
                        EnumerateVersions(root, true, installations);
                    }
                }
            }

            return installations;
        }

        /// <summary>
        /// Each subkey name is taken as the version, and subkeys without a string InstallPath are
        /// dropped. A null base key, such as a view with no IIS Express, adds nothing. FullVersion
        /// falls back to the subkey name, so a subkey "8.0" with no Version value gets "8.0".
        /// </summary>
        private static void EnumerateVersions(RegistryKey baseKey, bool is64Bit, List<Installation> output)
        {
            if (baseKey == null)
            {
                return;
            }

            var subKeys = baseKey.GetSubKeyNames();
            if (subKeys == null)
            {
                return;
            }

            foreach (var subKey in subKeys)
            {
                using (var key = baseKey.OpenSubKey(subKey))
                {
                    if (key != null)
                    {
                        var instance = new Installation
                            {
                                InstallationPath = key.GetValue("InstallPath") as string,
                                Version = subKey,
                                FullVersion = key.GetValue("Version") as string ?? subKey,
                                Is64Bit = is64Bit
                            };

                        if (instance.InstallationPath != null)
                        {
                            output.Add(instance);
                        }
                    }
                }
            }
        }

        public class Installation
        {
            public string InstallationPath { get; internal set; }

            public bool Is64Bit { get; internal set; }

            public string Version { get; internal set; }

            public string FullVersion { get; internal set; }

            /// <summary>
            /// Path.Combine would throw on a null path, but EnumerateVersions only adds
            /// installations whose InstallationPath is not null.
            /// </summary>
            public string ExecutablePath
            {
                get { return System.IO.Path.Combine(this.InstallationPath, IISExpressExecutableName); }
            }
        }
    }
}
