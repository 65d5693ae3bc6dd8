/*
 * Names the native profilers by CLSID, maps each CLSID to a ProfilerTypes value, and registers the
 * native binaries with COM. ProfilerType.Types is the lookup table from a session's profiler GUID
 * to its kind. RegisterProfilers checks the x86 and x64 folders beside the assembly and runs a
 * registration command for each binary found. It waits for each command and logs any that fails to
 * start.
 */
namespace Telerik.JustTrace.Api.Session.Profilers
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The CLSIDs of the native profilers (COR_PROFILER values).
    /// </summary>
    public static class ProfilerFactory
    {
        public static readonly Guid TracingProfilerGuid = new Guid("{29A031AE-DB5C-11DA-A840-951CD5F94E30}");
        public static readonly Guid SamplingProfilerGuid = new Guid("{264A6B58-DB53-11DA-9F2F-0050BF59FCCA}");
        public static readonly Guid MemoryProfilerGuid = new Guid("{984AAA83-D02C-43B1-AB91-7BB8396A5B8A}");
        public static readonly Guid WorkstationProfilerGuid = new Guid("{1E97C09A-7EAA-45C5-B7DA-75634CCAFAA4}");
    }

    /// <summary>
    /// A profiler type with its CLSID.
    /// </summary>
    public class ProfilerType
    {
        /// <summary>
        /// One entry per kind; all four GUIDs differ, so a lookup by GUID finds at most one entry,
        /// and an unlisted GUID finds none.
        /// </summary>
        public static readonly List<ProfilerType> Types = new List<ProfilerType>
        {
            new ProfilerType(ProfilerTypes.Tracing, ProfilerFactory.TracingProfilerGuid),
            new ProfilerType(ProfilerTypes.Sampling, ProfilerFactory.SamplingProfilerGuid),
            new ProfilerType(ProfilerTypes.Memory, ProfilerFactory.MemoryProfilerGuid),
            new ProfilerType(ProfilerTypes.Workstation, ProfilerFactory.WorkstationProfilerGuid),
        };

        public ProfilerType(ProfilerTypes type, Guid profilerGuid)
        {
            this.Type = type;
            this.ProfilerGuid = profilerGuid;
        }

        public ProfilerTypes Type { get; private set; }

        public Guid ProfilerGuid { get; private set; }
    }

    /// <summary>
    /// Registers the native profiler library and the command server found in the x86 and x64
    /// folders beside this assembly (COM registration through regsvr32); absent files are
    /// skipped. Registration runs once per process unless forced.
    /// </summary>
    public static class ProfilersRegistration
    {
        private const string ProfilerDllName = "Telerik.JustTrace.CoreProfilers.dll";
        private const string CommandServerName = "Telerik.JustTrace.CommandServer.exe";
        private static bool registered;

        public static void RegisterProfilers(bool force)
        {
            if (registered && !force)
            {
                return;
            }
            // Set before any work, so a run whose commands fail still counts as done; only force
            // repeats it.
            registered = true;

            string currentDir = Path.GetDirectoryName(typeof(ProfilersRegistration).Assembly.Location);
            // Both folders are tried in turn, so both builds are registered when both are present.
            foreach (string architecture in new[] { "x86", "x64" })
            {
                string profilerDll = Path.Combine(Path.Combine(currentDir, architecture), ProfilerDllName);
                if (File.Exists(profilerDll))
                {
                    // /s keeps regsvr32 from showing a result dialog.
                    Run("regsvr32.exe", string.Format("/s \"{0}\"", profilerDll));
                }
                string commandServer = Path.Combine(Path.Combine(currentDir, architecture), CommandServerName);
                if (File.Exists(commandServer))
                {
                    // /RegServer has the command server register itself as a COM server.
                    Run(commandServer, "/RegServer");
                }
            }
        }

        private static void Run(string fileName, string arguments)
        {
            try
            {
                // Waits with no time limit. A failure to start is logged as an error, and the loop
                // goes on with the next file.
                using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Util.LoggerFactory.Get().Write(null, ex.ToString(), Util.LogEntryType.Error, 0, 0);
            }
        }
    }
}
