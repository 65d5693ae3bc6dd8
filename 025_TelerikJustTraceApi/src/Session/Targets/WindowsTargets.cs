/*
 * Sets up profiling for Windows services, IIS applications, the local development fabric and
 * Windows Store apps on this machine, and refuses remote machines. Each TargetInfo class holds
 * what a target needs to find and start its profilee, and each target's Start hands the profiler's
 * variables to that profilee. Services and IIS get them through the registry, cleared again in a
 * finally block, and Store apps get them as a native environment block. Start then finds the new
 * process id and passes the process to OnProcessStarted, which watches for its exit and raises
 * Started. A failed Start returns false or throws, and raises nothing.
 */
namespace Telerik.JustTrace.Api.Session.Targets
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Threading;
    using Microsoft.Win32;
    using Telerik.JustTrace.Api.Session.Controller;
    using Telerik.JustTrace.Api.Utilities;
    using Telerik.JustTrace.Platform;

    /// <summary>
    /// A Windows service to start under the profiler.
    /// </summary>
    public class WindowsServiceTargetInfo : TargetInfoBase
    {
        /// <summary>
        /// The key name under the Services registry key and the name the ServiceController uses.
        /// </summary>
        public string ServiceName { get; set; }

        public string FriendlyServiceName { get; set; }

        public ServiceControllerStatus Status { get; set; }

        public string SecurityAccount { get; set; }

        public string ImagePath { get; set; }

        public override int ProcessId { get; set; }

        public Guid SessionId { get; set; }

        public string ProcessName { get; set; }

        public string WindowTitle { get; set; }

        public string[] ClrVersions { get; set; }

        public string ProcessType { get; set; }

        public string CurrentProfiler { get; set; }

        public override bool IsExisting
        {
            get { return false; }
        }

        public override TargetType Type
        {
            get { return TargetType.Unknown; }
        }

        public override object Clone()
        {
            // MemberwiseClone is shallow, so the copy and this object share the same ClrVersions
            // array.
            var copy = (WindowsServiceTargetInfo)this.MemberwiseClone();
            copy.CopyFrom(this);
            return copy;
        }
    }

    /// <summary>
    /// An IIS application: its URL finds the application pool whose worker process is profiled.
    /// </summary>
    public class IISLocalTargetInfo : TargetInfoBase
    {
        public string Url { get; set; }

        public override int ProcessId { get; set; }

        public override bool IsExisting
        {
            get { return false; }
        }

        public override TargetType Type
        {
            get { return TargetType.Unknown; }
        }

        public override object Clone()
        {
            var copy = (IISLocalTargetInfo)this.MemberwiseClone();
            copy.CopyFrom(this);
            return copy;
        }
    }

    /// <summary>
    /// A cloud service run in the local development fabric by its launcher program.
    /// </summary>
    public class DevFabricTargetInfo : NewTargetInfo
    {
        public override object Clone()
        {
            var copy = new DevFabricTargetInfo();
            copy.CopyFrom(this);
            return copy;
        }
    }

    /// <summary>
    /// An installed Windows Store app.
    /// </summary>
    public class WindowsStoreAppTargetInfo : TargetInfoBase
    {
        public string AppUserModelId { get; set; }

        public string FullNamePackageId { get; set; }

        public string DisplayName { get; set; }

        public override int ProcessId { get; set; }

        public override bool IsExisting
        {
            get { return false; }
        }

        public override TargetType Type
        {
            get { return TargetType.WindowsStore; }
        }

        public override object Clone()
        {
            var copy = (WindowsStoreAppTargetInfo)this.MemberwiseClone();
            copy.CopyFrom(this);
            return copy;
        }
    }

    /// <summary>
    /// Services and IIS get the profiler's variables through the service's registry
    /// "Environment" value, removed again when the session closes.
    /// </summary>
    internal static class ServiceEnvironment
    {
        /// <summary>
        /// The profiler's variables as "name=value" strings.
        /// </summary>
        public static string[] Values(SessionConfiguration config)
        {
            // A new ProcessStartInfo fills EnvironmentVariables from the current process, so Clear
            // is needed to leave only the profiler's variables, such as "COR_ENABLE_PROFILING=1"
            // and "COR_PROFILER={guid}".
            var startInfo = new ProcessStartInfo();
            startInfo.EnvironmentVariables.Clear();
            LocalNewApplicationTarget.SetProfilerEnvironment(startInfo, config);
            return startInfo.EnvironmentVariables.Keys.Cast<string>().Select(k => k + "=" + startInfo.EnvironmentVariables[k]).ToArray();
        }

        public static void Set(string serviceName, SessionConfiguration config)
        {
            var values = Values(config);
            // The service's key must exist: OpenSubKey returns null for a missing key, and
            // SetValue below then throws before anything is started.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName, true))
            {
                // MultiString keeps each "name=value" string as one entry of the value.
                key.SetValue("Environment", values, RegistryValueKind.MultiString);
            }
        }

        public static void Clear(string serviceName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName, true))
            {
                if (key != null)
                {
                    // The false argument keeps DeleteValue from throwing when the value is absent,
                    // so Clear may run after a failed Set or more than once.
                    key.DeleteValue("Environment", false);
                }
            }
        }
    }

    public class LocalWindowsServiceTarget : LocalTargetBase
    {
        /// <summary>
        /// WaitForStatus throws a timeout exception if the service is not Running within this
        /// minute, and the finally block still clears the registry value.
        /// </summary>
        private static readonly TimeSpan StartTimeout = TimeSpan.FromMinutes(1);
        private readonly WindowsServiceTargetInfo info;

        public LocalWindowsServiceTarget(ISession session, WindowsServiceTargetInfo info, SessionConfiguration config, ProfilerControllerService targetProvider)
            : base(session, info, config)
        {
            this.info = info;
        }

        public override string TitleName
        {
            get { return string.IsNullOrEmpty(this.info.FriendlyServiceName) ? this.info.ServiceName : this.info.FriendlyServiceName; }
        }

        public override bool Start()
        {
            // The service's process must start while the value is set, and the value is cleared
            // right after the start. A later start of the service made outside this Start runs
            // without the profiler.
            ServiceEnvironment.Set(this.info.ServiceName, this.config);
            try
            {
                using (var service = new ServiceController(this.info.ServiceName))
                {
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, StartTimeout);
                    // Once the service is Running, its process becomes the profilee.
                    // GetProcessById throws ArgumentException if that process has already ended.
                    this.OnProcessStarted(Process.GetProcessById(WindowsServiceHelper.GetProcessId(service)));
                }
            }
            finally
            {
                ServiceEnvironment.Clear(this.info.ServiceName);
            }
            return true;
        }

        /// <summary>
        /// Only asks the service to stop, without waiting. This override never sets the base's
        /// stopping flag, so the exit watch set up by OnProcessStarted raises Stopped when the
        /// process ends.
        /// </summary>
        public override void Stop()
        {
            using (var service = new ServiceController(this.info.ServiceName))
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                }
            }
        }
    }

    /// <summary>
    /// An IIS worker process: IIS is restarted with the profiler's variables and the URL's
    /// pool worker is waited for (the first request to the URL starts it).
    /// </summary>
    public class LocalIISTarget : LocalTargetBase
    {
        /// <summary>
        /// Used both as the limit for the IIS restart and as the limit for the wait for the worker
        /// process.
        /// </summary>
        private const int WorkerTimeoutMs = 60000;
        private static readonly string[] IISServices = { "W3SVC", "WAS" };
        private readonly IISLocalTargetInfo info;

        public LocalIISTarget(ISession session, IISLocalTargetInfo info, SessionConfiguration config)
            : base(session, info, config)
        {
            this.info = info;
        }

        public static bool IsWorkerProcess(string processName)
        {
            return string.Equals(processName, "w3wp", StringComparison.OrdinalIgnoreCase);
        }

        public override string TitleName
        {
            get { return this.info.Url; }
        }

        public override bool Start()
        {
            var helper = IISHelperFactory.GetIISHelper();
            // Both services get the variables before the restart, because each reads its
            // environment only when it starts.
            foreach (var service in IISServices)
            {
                ServiceEnvironment.Set(service, this.config);
            }
            try
            {
                // A malformed URL throws UriFormatException here, before IIS is restarted, and the
                // finally block still clears both registry values.
                var uri = new Uri(this.info.Url);
                // The services read the new environment only when they start again: a full restart.
                helper.RestartIIS(WorkerTimeoutMs, true, null);
                // A zero id counts as no worker found in time. Start then returns false and
                // Started is not raised.
                int processId = helper.WaitForWorkerProcessId(uri, WorkerTimeoutMs);
                if (processId == 0)
                {
                    return false;
                }
                this.OnProcessStarted(Process.GetProcessById(processId));
                return true;
            }
            finally
            {
                foreach (var service in IISServices)
                {
                    ServiceEnvironment.Clear(service);
                }
            }
        }

        public override void Stop()
        {
            // ProcessId is the worker id that OnProcessStarted stored in the target info.
            IISHelperFactory.GetIISHelper().StopWorkerProcess(this.ProcessId);
        }
    }

    /// <summary>
    /// Starts the launcher program exactly as LocalNewApplicationTarget starts a program, with the
    /// same profiler variables.
    /// </summary>
    public class LocalDevFabricTarget : LocalNewApplicationTarget
    {
        public LocalDevFabricTarget(ISession session, DevFabricTargetInfo info, SessionConfiguration config)
            : base(session, info, config)
        {
        }
    }

    /// <summary>
    /// A Store app: debugging is enabled for its package so the app starts with the profiler's
    /// environment, and the command server, started in Store mode, activates the app and reports
    /// its process through the controller service.
    /// </summary>
    public class WindowsStoreAppTarget : LocalTargetBase
    {
        private const string CommandServerName = "Telerik.JustTrace.CommandServer.exe";
        /// <summary>
        /// How long Start waits for the controller service to report the app's process.
        /// </summary>
        private static readonly TimeSpan ReportTimeout = TimeSpan.FromMinutes(1);
        private readonly WindowsStoreAppTargetInfo info;
        private readonly ProfilerControllerService targetProvider;
        private readonly IPackageManager packageManager;

        public WindowsStoreAppTarget(ISession session, WindowsStoreAppTargetInfo info, SessionConfiguration config, ProfilerControllerService targetProvider)
            : base(session, info, config)
        {
            this.info = info;
            this.targetProvider = targetProvider;
            this.packageManager = new PackageManagerFactory().Get();
        }

        public override string TitleName
        {
            get { return string.IsNullOrEmpty(this.info.DisplayName) ? this.ProcessName : this.info.DisplayName; }
        }

        public override bool Start()
        {
            // Written by the handler on the reporting thread before Set, and read only after
            // WaitOne has returned.
            int reportedProcessId = 0;
            using (var reported = new ManualResetEvent(false))
            {
                EventHandler<WindowsStoreAppStartedEventArgs> onStarted = (s, e) =>
                {
                    // Reports for other sessions on the same controller service are ignored.
                    if (e.SessionId == this.config.SessionId)
                    {
                        reportedProcessId = e.ProcessId;
                        reported.Set();
                    }
                };
                // The handler is subscribed before the command server starts, so a report that
                // comes quickly is not missed.
                this.targetProvider.WindowsStoreAppStarted += onStarted;
                // The environment block: "name=value" strings, each ending in a null, then one more null.
                IntPtr environment = Marshal.StringToHGlobalUni(string.Join("\0", ServiceEnvironment.Values(this.config)) + "\0");
                try
                {
                    // The package's processes start with the block's variables. The block is
                    // released in the finally block whether this succeeds or throws.
                    this.packageManager.EnableWindowsStoreAppDebugging(this.info.FullNamePackageId, null, environment);
                    string commandServer = Path.Combine(Path.GetDirectoryName(typeof(WindowsStoreAppTarget).Assembly.Location), CommandServerName);
                    // The values become the app id, the session id in braces, the endpoint, the
                    // profiler guid in braces and "True" for Store mode, for example "App!Id {…}
                    // endpoint {…} True".
                    string arguments = string.Format("{0} {1:B} {2} {3:B} {4}", this.info.AppUserModelId, this.config.SessionId, this.config.ControllerSvcEndPoint, this.config.ProfilerGuid, true);
                    Process.Start(new ProcessStartInfo(commandServer, arguments) { UseShellExecute = false });
                    // Start returns false if no report comes within the timeout or if the reported
                    // id is not positive.
                    if (!reported.WaitOne(ReportTimeout) || reportedProcessId <= 0)
                    {
                        return false;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(environment);
                    // The handler is removed before the using block disposes the event, so a late
                    // report cannot call Set on a disposed event.
                    this.targetProvider.WindowsStoreAppStarted -= onStarted;
                }
            }
            // GetProcessById throws ArgumentException if the reported process has already ended.
            this.OnProcessStarted(Process.GetProcessById(reportedProcessId));
            return true;
        }

        public override void Stop()
        {
            // The app's processes are ended first, then debugging is turned off for the package,
            // so later launches of the app start without the profiler's environment.
            this.packageManager.TerminateWindowsStoreAppProcesses(this.info.FullNamePackageId);
            this.packageManager.DisableWindowsStoreAppDebugging(this.info.FullNamePackageId);
        }
    }

    public partial class TargetFactory
    {
        /// <summary>
        /// Profiling another machine is not supported.
        /// </summary>
        private static ITarget GetRemoteTarget(TargetInfoBase targetInfo, SessionConfiguration config, ProfilerControllerService targetProvider)
        {
            // Targets on other machines are refused here, before any process is looked up.
            throw new NotSupportedException(string.Format("Remote targets are not supported ({0}).", targetInfo.Machine.Host));
        }
    }
}
