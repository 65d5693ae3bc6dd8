using System.Runtime.InteropServices;

namespace Telerik.JustTrace.CommandServer
{
    /// <summary>
    /// Writes trace lines to the system debugger output.
    /// </summary>
    internal static class DebugConsole
    {
        [DllImport("kernel32.dll", EntryPoint = "OutputDebugString")]
        public static extern void OutputDebugString(string lpOutputString);
    }
}
