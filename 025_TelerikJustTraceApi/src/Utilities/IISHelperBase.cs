namespace Telerik.JustTrace.Api.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.Win32;

    /// <summary>
    /// IIS operations the IIS targets need; IIS7Helper implements them through IIS
    /// administration. The plain forms here: kill a worker, restart all of IIS with iisreset.
    /// </summary>
    public abstract class IISHelperBase
    {
        public const int DefaultTimeoutMs = 30000;

        /// <summary>
        /// The installed IIS version (InetStp registry key), or null when IIS is not installed.
        /// </summary>
        public static Version IISVersion
        {
            get
            {
                try
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
                    {
                        if (key == null)
                        {
                            return null;
                        }
                        return new Version((int)key.GetValue("MajorVersion", 0), (int)key.GetValue("MinorVersion", 0));
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public abstract IEnumerable<string> GetAllAppPoolsAccounts();

        public abstract bool RestartIIS(int milliseconds, bool fullRestart, string appPoolName);

        public abstract int WaitForWorkerProcessId(Uri uri, int milliseconds);

        public abstract List<AppInfo> GetAllApplications();

        public virtual bool StopWorkerProcess(int processId)
        {
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    process.Kill();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Restarts every IIS service with iisreset; true when it finished in time with success.
        /// </summary>
        protected bool FullIisRestart(int milliseconds)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo("iisreset.exe", "/restart") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    return process.WaitForExit(milliseconds) && process.ExitCode == 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
