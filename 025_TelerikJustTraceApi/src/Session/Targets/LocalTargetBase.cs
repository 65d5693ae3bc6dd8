namespace Telerik.JustTrace.Api.Session.Targets
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// A profilee on this machine, known by its process id: raises Started when it runs and
    /// Stopped when it exits, and is killed by Stop.
    /// </summary>
    public abstract class LocalTargetBase : ITarget
    {
        protected readonly ISession session;
        protected readonly SessionConfiguration config;
        private Process process;
        private bool stoppedRaised;
        private volatile bool stopping;

        protected LocalTargetBase(ISession session, TargetInfoBase targetInfo, SessionConfiguration config)
        {
            this.session = session;
            this.TargetInfo = targetInfo;
            this.config = config;

            // A target made for a running process (one that reported) is watched from the start.
            if (targetInfo.ProcessId != 0 && this.Process != null)
            {
                this.WatchExit(this.Process);
            }
        }

        public event EventHandler<TargetEventArgs> Started;

        public event EventHandler<TargetEventArgs> Stopped;

        public TargetInfoBase TargetInfo { get; private set; }

        public virtual int ProcessId
        {
            get { return this.TargetInfo.ProcessId; }
        }

        /// <summary>
        /// The profilee's process: the one started here, or the running one with the target's
        /// id (null once it is gone).
        /// </summary>
        public Process Process
        {
            get
            {
                if (this.process == null && this.ProcessId != 0)
                {
                    try
                    {
                        this.process = Process.GetProcessById(this.ProcessId);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                return this.process;
            }
        }

        public virtual string ProcessName
        {
            get
            {
                try
                {
                    var p = this.Process;
                    return p == null ? string.Empty : p.ProcessName;
                }
                catch (InvalidOperationException)
                {
                    return string.Empty;
                }
            }
        }

        public virtual string TitleName
        {
            get { return this.ProcessName; }
        }

        public virtual ISessionInfo SessionInfo
        {
            get { return null; }
        }

        public abstract bool Start();

        /// <summary>
        /// Kills the process and waits for its end, so that Stopped is raised before this returns.
        /// From here on the exit callback leaves the report to Stop: it runs holding the process's
        /// lock, which WaitForExit needs, and the report may wait for the caller's session.
        /// </summary>
        public virtual void Stop()
        {
            this.stopping = true;
            try
            {
                var p = this.Process;
                if (p != null && !p.HasExited)
                {
                    p.Kill();
                    p.WaitForExit();
                }
                this.RaiseStopped();
            }
            catch (InvalidOperationException)
            {
                // The process had ended before it could be killed.
                this.RaiseStopped();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Not killed: its exit is reported when it comes.
                this.stopping = false;
            }
        }

        public virtual void Dispose()
        {
            if (this.process != null)
            {
                this.process.Dispose();
            }
        }

        /// <summary>
        /// Takes the profilee's process, watches for its exit and raises Started.
        /// </summary>
        protected void OnProcessStarted(Process startedProcess)
        {
            this.process = startedProcess;
            this.TargetInfo.ProcessId = startedProcess.Id;
            this.WatchExit(startedProcess);

            var handler = this.Started;
            if (handler != null)
            {
                handler(this, new TargetEventArgs(this));
            }
        }

        private void WatchExit(Process watched)
        {
            watched.EnableRaisingEvents = true;
            watched.Exited += (s, e) => { if (!this.stopping) this.RaiseStopped(); };
            if (watched.HasExited)
            {
                this.RaiseStopped();
            }
        }

        private void RaiseStopped()
        {
            lock (this)
            {
                if (this.stoppedRaised)
                {
                    return;
                }
                this.stoppedRaised = true;
            }

            var handler = this.Stopped;
            if (handler != null)
            {
                handler(this, new TargetEventArgs(this));
            }
        }
    }

    /// <summary>
    /// Starts a program with the profiler enabled for it: the CLR profiling variables and what
    /// the profiler needs to find this session (session id, profiler, controller endpoint,
    /// working directory, start flags).
    /// </summary>
    public class LocalNewApplicationTarget : LocalTargetBase
    {
        public const string ControllerEndPointKey = "JUSTTRACE_CONTROLLER_ENDPOINT";
        public const string WorkingDirectoryKey = "JUSTTRACE_WORKING_DIRECTORY";
        public const string StartFlagsKey = "JUSTTRACE_START_FLAGS";

        private readonly NewTargetInfo info;

        public LocalNewApplicationTarget(ISession session, NewTargetInfo info, SessionConfiguration config)
            : base(session, info, config)
        {
            this.info = info;
        }

        public override string TitleName
        {
            get { return string.IsNullOrEmpty(this.info.Caption) ? this.ProcessName : this.info.Caption; }
        }

        public override bool Start()
        {
            var startInfo = new ProcessStartInfo(this.info.Filename, this.info.Arguments ?? string.Empty)
            {
                UseShellExecute = false,
                WorkingDirectory = string.IsNullOrEmpty(this.info.WorkingFolder) ? Environment.CurrentDirectory : this.info.WorkingFolder
            };
            SetProfilerEnvironment(startInfo, this.config);

            this.OnProcessStarted(Process.Start(startInfo));
            return true;
        }

        internal static void SetProfilerEnvironment(ProcessStartInfo startInfo, SessionConfiguration config)
        {
            var environment = startInfo.EnvironmentVariables;
            environment["COR_ENABLE_PROFILING"] = "1";
            environment["COR_PROFILER"] = config.ProfilerGuid.ToString("B");
            environment[SessionConfiguration.ProfilingSessionIdKey] = config.SessionId.ToString("B");
            environment[SessionConfiguration.JustTraceProfilerKey] = config.ProfilerGuid.ToString("B");
            environment[ControllerEndPointKey] = config.ControllerSvcEndPoint;
            environment[WorkingDirectoryKey] = config.WorkingDirectory;
            environment[StartFlagsKey] = ((long)config.Flags).ToString();
        }
    }

    /// <summary>
    /// A running process: the profiler is already attached to it, so starting only takes the
    /// process (false when it has ended).
    /// </summary>
    public class LocalExistingApplicationTarget : LocalTargetBase
    {
        private readonly ExistingTargetInfo info;

        public LocalExistingApplicationTarget(ISession session, ExistingTargetInfo info, SessionConfiguration config, Controller.ProfilerControllerService targetProvider)
            : base(session, info, config)
        {
            this.info = info;
        }

        public override string TitleName
        {
            get { return string.IsNullOrEmpty(this.info.WindowTitle) ? this.ProcessName : this.info.WindowTitle; }
        }

        public override bool Start()
        {
            var p = this.Process;
            if (p == null || p.HasExited)
            {
                throw new Common.TargetProcessEndedException(string.Format("Process {0} has ended.", this.info.ProcessId));
            }
            this.OnProcessStarted(p);
            return true;
        }

        /// <summary>
        /// An attached process is left running.
        /// </summary>
        public override void Stop()
        {
        }
    }
}
