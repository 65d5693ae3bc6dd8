namespace Telerik.JustTrace.Api.Session.Profilers
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Runs the dump helper program that ships beside this assembly ("&lt;pid&gt; "&lt;file&gt;""
    /// writes a full memory dump of the process) and waits for it.
    /// </summary>
    internal static class JustTraceDumpHelper
    {
        private const string DumpHelperName = "Telerik.JustTrace.Dump.exe";

        public static void ExecuteJustTraceDump(string arguments, TimeSpan timeout)
        {
            string helper = Path.Combine(Path.GetDirectoryName(typeof(JustTraceDumpHelper).Assembly.Location), DumpHelperName);
            using (var process = Process.Start(new ProcessStartInfo(helper, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                if (!process.WaitForExit(timeout == TimeSpan.FromMilliseconds(-1) ? -1 : (int)timeout.TotalMilliseconds))
                {
                    process.Kill();
                    throw new TimeoutException("The memory dump was not written in time.");
                }
            }
        }
    }
}
