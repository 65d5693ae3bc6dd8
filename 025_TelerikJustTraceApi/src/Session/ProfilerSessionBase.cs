/*
 * Drives one profiling session: it starts or attaches to targets, tracks each reported process,
 * gathers snapshots and closes the session when every profiled process has ended. The constructor
 * prepares the working directory, security and the controller service for online sessions, and
 * offline sessions are rebuilt from saved XML by ReadFromXml. Controller callbacks
 * (OnTargetReported), target Stopped events and public calls (GetSnapshot, Close) all change the
 * shared target list under the sync lock. Open must come before snapshots, since snapshotting
 * needs at least one target. Close and OnTargetStopped both funnel into OnSessionClosed, which
 * runs its cleanup only once because it sets EndTime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.EventTrace;
using Telerik.JustTrace.Api.Extensions;
using Telerik.JustTrace.Api.Security;
using Telerik.JustTrace.Api.Session.Common;
using Telerik.JustTrace.Api.Session.Controller;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Session.Targets;
using Telerik.JustTrace.Api.Targets.RuntimeProfiling;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Session
{
  /// <summary>
  /// This is the base of all JustTrace profiling sessions.
  /// A given instance is either online or offline. No session may be
  /// simultaneously online and offline.
  /// </summary>
  public abstract class ProfilerSessionBase : ISession, INotifyPropertyChanged, IDisposable
  {
    protected readonly TargetInfoBase targetInfo;
    protected readonly SessionConfiguration config;
    protected readonly ProfilerControllerService profilerControllerService;
    protected readonly List<ProfiledTarget> targets;

    /// <summary>
    /// Backing field for IsTargetReported; set once the first matching controller report arrives
    /// and never reset.
    /// </summary>
    private bool isTargetReported = false;

    /// <summary>
    /// Assigned by Dispose when it deletes the working directory on a separate thread, so a caller
    /// can Join it to wait for the deletion to finish.
    /// </summary>
    internal Thread CleanupThread;

    /// <summary>
    /// Named cross-process events, created only for Windows Store targets in
    /// PrepareSecurityRequirementsForWindowsStoreApps; for other sessions they stay null, which is
    /// why Dispose checks each for null.
    /// </summary>
    private EventWaitHandle core2Api, api2Core, core2ApiInit;
    /// <summary>
    /// Shared memory section and its view, named after the session id and created alongside the
    /// events above; they stay null outside Windows Store sessions.
    /// </summary>
    private MemoryMappedFile mmf;
    private MemoryMappedViewAccessor mmfAccessor;
    /// <summary>
    /// Named mutex created next to the shared memory, with the same access rules.
    /// </summary>
    private Mutex mmfLock;

    /// <summary>
    /// Raised whenever a session's property value been changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raised whenever a profiled process or application has been successfully identified.
    /// </summary>
    public event EventHandler<ProfiledTargetReportedEventArgs> TargetReported;

    /// <summary>
    /// Raised whenever a profiled process crashed.
    /// </summary>
    public event EventHandler<ProfiledTargetCrashedEventArgs> TargetCrashed;

    /// <summary>
    /// Raised whenever the session is opened, i.e. a profiling session has been initiated.
    /// </summary>
    public event EventHandler<SessionOpenedEventArgs> Opened;

    /// <summary>
    /// Raised when the session is closing.
    /// </summary>
    public event EventHandler<SessionClosingEventArgs> Closing;

    /// <summary>
    /// Raised when the session is closed, i.e. the profiling is complete or the session aborted.
    /// </summary>
    public event EventHandler<SessionClosedEventArgs> Closed;

    /// <summary>
    /// Raised when a CLR snapshot is started.
    /// </summary>
    public event EventHandler<SnapshotStartedEventArgs> SnapshotStarted;

    /// <summary>
    /// Raised when a CLR snapshot is created.
    /// </summary>
    public event EventHandler<SnapshotCreatedEventArgs> SnapshotCreated;

    public TargetInfoBase TargetInfo
    { get { return this.targetInfo; } }

    /// <summary>
    /// Must be set before Open reaches StartTarget or a target reports, since both call GetTarget
    /// on it.
    /// </summary>
    public ITargetFactory TargetFactory { get; protected set; }

    public DateTime StartTime { get; protected set; }

    /// <summary>
    /// Null until OnSessionClosed runs; a value here also marks the session as already closed, so
    /// closing work is not repeated.
    /// </summary>
    public DateTime? EndTime { get; protected set; }

    /// <summary>
    /// Guards the targets list and the isClosing flag; every path that walks or changes the target
    /// list takes this lock.
    /// </summary>
    protected readonly object sync = new object();
    /// <summary>
    /// Volatile because it is read and written by controller callbacks, target Stopped handlers and
    /// public callers on different threads.
    /// </summary>
    private volatile bool isClosing;

    /// <summary>
    /// Static, so it is shared by every session; when true, GetSnapshot turns controller errors
    /// into a null result instead of throwing.
    /// </summary>
    public static bool IsStopDebuggingClicked { get; set; }

    /// <summary>
    /// Both arguments are required. Offline sessions skip all security, registration and controller
    /// setup, so profilerControllerService stays null for them.
    /// </summary>
    public ProfilerSessionBase(TargetInfoBase targetInfo, SessionConfiguration config)
    {
      if (targetInfo == null)
      {
        throw new ArgumentNullException("targetInfo");
      }

      if (config == null)
      {
        throw new ArgumentNullException("config");
      }

      this.targetInfo = targetInfo;
      this.config = config;
      this.targets = new List<ProfiledTarget>();
      this.isTargetReported = false;

      // If Silverlight Helper is used, we might need to post-process the JIT event data
      // in order to create correct method ids.
      if (this.config.IsSilverlight)
      {
        // Each CLR ETW event is passed on to every target through OnClrEtwEventArrived; Dispose
        // removes this handler again.
        ClrEtwListener.Instance.EventArrived += OnClrEtwEventArrived;
      }

      if (!config.IsOffline)
      {
        // Security preparation runs before the controller service is built, so the working
        // directory and its access rules already exist when the controller starts.
        this.PrepareSecurityRequirements();

        ProfilersRegistration.RegisterProfilers(false);

        this.profilerControllerService = new ProfilerControllerService(this.config, new Uri(this.config.ControllerSvcEndPoint), config.ProfilerControllerFactory);
        this.profilerControllerService.TargetReported += OnTargetReported;
        this.profilerControllerService.TargetProfilerLoadingSymbolsChanged += OnTargetProfilerLoadingSymbolsChanged;
      }

      // First throws InvalidOperationException if no known profiler type has the configured
      // profiler GUID, so an unknown GUID fails construction here.
      ProfilerTypes profilerType = ProfilerType.Types.First(t => t.ProfilerGuid == config.ProfilerGuid).Type;
      this.CheckFor3rdPartyProfiler(profilerType);
    }

    /// <summary>
    /// Looks for a profiler to chain with under a registry key named after this process's id: for
    /// process 1234 the key ends in "\Instance\1234". Any error is logged and ignored, so the
    /// session still opens without chaining.
    /// </summary>
    private void CheckFor3rdPartyProfiler(ProfilerTypes profilerType)
    {
      if (this.config.Use3rdPartyIntegration)
      {
        try
        {
          int processId = 0;

          using (Process process = Process.GetCurrentProcess())
          {
            processId = process.Id;
          }

          string regKeyPath = string.Format(@"SOFTWARE\Telerik\JustTrace\Instance\{0}", processId);

          RegistryKey localMachine = Registry.LocalMachine;
          RegistryKey subRegKey = localMachine.OpenSubKey(regKeyPath);

          if (subRegKey != null)
          {
            string chainProfilerGuidValueName = null;

            // Only the memory, sampling and tracing profiler types map to a value name; any other
            // type leaves it null and nothing is read.
            switch (profilerType)
            {
              case ProfilerTypes.Memory:
                chainProfilerGuidValueName = "MemoryProfiler";
                break;
              case ProfilerTypes.Sampling:
                chainProfilerGuidValueName = "SamplingProfiler";
                break;
              case ProfilerTypes.Tracing:
                chainProfilerGuidValueName = "TracingProfiler";
                break;
            }

            if (!string.IsNullOrEmpty(chainProfilerGuidValueName))
            {
              string chainProfilerGuid = subRegKey.GetValue(chainProfilerGuidValueName) as string;

              if (!string.IsNullOrEmpty(chainProfilerGuid))
              {
                Guid profilerGuid;
                // A value that does not parse as a GUID is skipped silently and ChainProfilerGuid
                // keeps its previous value.
                if (Guid.TryParse(chainProfilerGuid, out profilerGuid))
                {
                  this.config.ChainProfilerGuid = profilerGuid;
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          ILogger logger = LoggerFactory.Get();
          logger.Write(null, ex.ToString(), LogEntryType.Error, 0);
        }
      }
    }

    private void OnTargetProfilerLoadingSymbolsChanged(object sender, TargetProfilerLoadingSymbolsChangedEventArgs e)
    {
      ProfiledTarget target = this.TargetProcesses.FirstOrDefault(t => t.Target.ProcessId == e.ProcessId);
    }

    /// <summary>
    /// CreateDirectory does nothing if the folder already exists, so the Exists check after it only
    /// catches a creation that silently failed.
    /// </summary>
    private void PrepareSecurityRequirements()
    {
      SecurityHelper.CreateJustTraceRegKeys();

      Directory.CreateDirectory(this.Config.WorkingDirectory);

      if (!Directory.Exists(this.Config.WorkingDirectory))
        throw new Exception(String.Format("Could not create working directory:{0}{1}", Environment.NewLine, this.Config.WorkingDirectory));

      // Both grants go on the working directory so other accounts can read and write the files the
      // profiler leaves there.
      IdentityUtils.GrantFileAccessPermissions(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), this.Config.WorkingDirectory);

      // This is for HTTP controller running under Net.Tcp profiling session
      IdentityUtils.GrantFileAccessPermissions("IIS_IUSRS", this.Config.WorkingDirectory);

      if (this.targetInfo.Type == TargetType.WindowsStore)
      {
        PrepareSecurityRequirementsForWindowsStoreApps();
      }
    }

    /// <summary>
    /// Gives the app-package SID Modify access to the working directory and to the x86 and x64
    /// folders next to this assembly, then creates the named events, shared memory and mutex.
    /// </summary>
    private void PrepareSecurityRequirementsForWindowsStoreApps()
    {
      DirectoryInfo di = new DirectoryInfo(this.config.WorkingDirectory);

      DirectorySecurity security = di.GetAccessControl();

      SecurityIdentifier allApplicationPackagesSid = new SecurityIdentifier(SecurityHelper.AllApplicationPackagesSid);
      const FileSystemRights accessRights = FileSystemRights.Modify; 
      // Two rules are needed: the first covers the directory object itself, and the second is
      // inherit-only, so it applies just to the files and subfolders inside it.
      security.AddAccessRule(new FileSystemAccessRule(allApplicationPackagesSid, accessRights, AccessControlType.Allow)); // For the directory
      security.AddAccessRule(new FileSystemAccessRule(allApplicationPackagesSid, accessRights, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow)); // For directory contents

      di.SetAccessControl(security);
      string currentDir = Path.GetDirectoryName(this.GetType().Assembly.Location);
      // A folder that is missing for an architecture is skipped, so a single-architecture layout
      // still works.
      foreach (string architecture in new string[]{"x86", "x64"})
      {
        string subDir = Path.Combine(currentDir, architecture);
        if (Directory.Exists(subDir))
        {
          di = new DirectoryInfo(subDir);
          security = di.GetAccessControl();
          security.AddAccessRule(new FileSystemAccessRule(allApplicationPackagesSid, accessRights, AccessControlType.Allow)); // For the directory
          security.AddAccessRule(new FileSystemAccessRule(allApplicationPackagesSid, accessRights, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow)); // For directory contents
          di.SetAccessControl(security);
        }
      }

      // Allow read/write permissions for the profiler guard events
      string sessionId = this.config.SessionId.ToString("B").ToUpper();

      // Both rules grant full control, one to the literal SID string and one to the app-package
      // SID, and each of the three events below gets both.
      EventWaitHandleAccessRule eventAccessRuleIN = new EventWaitHandleAccessRule(new SecurityIdentifier("S-1-1-0"), EventWaitHandleRights.FullControl, AccessControlType.Allow);
      EventWaitHandleAccessRule eventAccessRuleAP = new EventWaitHandleAccessRule(new SecurityIdentifier(SecurityHelper.AllApplicationPackagesSid), EventWaitHandleRights.FullControl, AccessControlType.Allow);

      // The events are manual-reset and start unsignaled; each name is the session prefix plus a
      // suffix, for example "{GUID}-C2A".
      this.core2Api = new EventWaitHandle(false, EventResetMode.ManualReset, sessionId + "-C2A");
      var core2ApiSecurity = new EventWaitHandleSecurity();
      core2ApiSecurity.AddAccessRule(eventAccessRuleIN);
      core2ApiSecurity.AddAccessRule(eventAccessRuleAP);
      this.core2Api.SetAccessControl(core2ApiSecurity);

      this.core2ApiInit = new EventWaitHandle(false, EventResetMode.ManualReset, sessionId + "-C2I");
      var core2ApiInitSecurity = new EventWaitHandleSecurity();
      core2ApiInitSecurity.AddAccessRule(eventAccessRuleIN);
      core2ApiInitSecurity.AddAccessRule(eventAccessRuleAP);
      this.core2ApiInit.SetAccessControl(core2ApiInitSecurity);

      this.api2Core = new EventWaitHandle(false, EventResetMode.ManualReset, sessionId + "-A2C");
      var api2CoreSecurity = new EventWaitHandleSecurity();
      api2CoreSecurity.AddAccessRule(eventAccessRuleIN);
      api2CoreSecurity.AddAccessRule(eventAccessRuleAP);
      this.api2Core.SetAccessControl(api2CoreSecurity);

      // Prepare the shared memory file for the ETW sequence ids
      MemoryMappedFileSecurity mmfSecurity = new MemoryMappedFileSecurity();
      mmfSecurity.AddAccessRule(new AccessRule<MemoryMappedFileRights>(new SecurityIdentifier("S-1-1-0"), MemoryMappedFileRights.FullControl, AccessControlType.Allow));
      mmfSecurity.AddAccessRule(new AccessRule<MemoryMappedFileRights>(new SecurityIdentifier(SecurityHelper.AllApplicationPackagesSid), MemoryMappedFileRights.FullControl, AccessControlType.Allow));
      // 65536-byte section named exactly like the session prefix; DelayAllocatePages reserves the
      // pages without committing them, and Inheritable lets child processes inherit the handle.
      this.mmf = MemoryMappedFile.CreateNew(sessionId, 65536, MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.DelayAllocatePages, mmfSecurity, HandleInheritability.Inheritable);
      this.mmfAccessor = this.mmf.CreateViewAccessor(0, 65536, MemoryMappedFileAccess.ReadWrite);

      MutexSecurity mutexSecurity = new MutexSecurity();
      mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier("S-1-1-0"), MutexRights.FullControl, AccessControlType.Allow));
      mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(SecurityHelper.AllApplicationPackagesSid), MutexRights.FullControl, AccessControlType.Allow));

      string mutexName = sessionId + "-Mx";
      bool createdNew;
      // Created without taking ownership; if a mutex with this name already exists, that one is
      // opened instead.
      this.mmfLock = new Mutex(false, mutexName, out createdNew, mutexSecurity);
    }

    protected abstract SnapshotType DefaultSnapshotType { get; }

    /// <summary>
    /// A processId of -1 means every reported target, and any other value means that one process.
    /// Failures are logged and never thrown to the caller; they reach subscribers through
    /// SnapshotCreated, and the method then returns null.
    /// </summary>
    public virtual ISnapshot GetSnapshot(GetSnapshotOptions options, int processId)
    {
      bool terminate = options.HasFlag(GetSnapshotOptions.Terminate);
      bool alreadyCreated = options.HasFlag(GetSnapshotOptions.AlreadyCreated);

      ILogger logger = LoggerFactory.Get();
      logger.Write(null, "ProfilerSessionBase.GetSnapshot 1", LogEntryType.Error);

      Stopwatch sw = Stopwatch.StartNew();
      DateTime startTime = DateTime.Now;
      SnapshotDescriptor descriptor = new SnapshotDescriptor(this, Guid.NewGuid(), startTime);
      // SnapshotStarted fires before any work begins, and the finally block always fires
      // SnapshotCreated, so subscribers get exactly one of each per call.
      this.OnSnapshotStarted(new SnapshotStartedEventArgs(descriptor));

      ISnapshot result = null;
      Exception snapshotCreationError = null;
      try
      {
        int errors = 0;
        int successes = 0;

        if (!alreadyCreated)
        {
          // Throws when no target has reported yet, which the catch below turns into a logged
          // failure with a null result.
          this.CheckProfilerAttached();
          if (processId != -1)
          {
            this.ProfilerControllerService.GetSnapshotForProcess(processId, out errors, out successes);
          }
          else
          {
            // A launched target can be terminated by the controller as part of the snapshot; an
            // attached (existing) process is never terminated here, and the session is closed in
            // the finally block instead.
            this.ProfilerControllerService.GetSnapshot(terminate && !this.TargetInfo.IsExisting, out errors, out successes);
          }
        }

        // With AlreadyCreated, both counters stay 0, so the data is read straight away. Examples:
        // errors 2 with successes 1 still builds a snapshot, and errors 3 with successes 0 throws
        // unless IsStopDebuggingClicked is set.
        if ((successes > 0) || (errors == 0))
        {
          // Update snapshot start time to be at the beginning of the requested interval
          startTime = DateTime.Now;
          result = this.GetSnapshotInternal(descriptor.SnapshotId, processId);
        }
        else if (errors > 0)
        {
          if (!IsStopDebuggingClicked)
          {
            throw new ProfilerCommandFailedException("this.ProfilerController.GetSnapshot: errors = " + errors + "; successes = " + successes);
          }
        }
      }
      catch (Exception ex)
      {
        logger.Write(null, "ProfilerSessionBase.GetSnapshot 2:" + Environment.NewLine + ex.ToString(), LogEntryType.Error);
        snapshotCreationError = ex;
      }
      finally
      {
        // Builds the final descriptor even on failure, so result may be null while
        // snapshotCreationError carries the cause.
        SnapshotDescriptor newDescriptor = new SnapshotDescriptor(descriptor, result);
        this.OnSnapshotCreated(new SnapshotCreatedEventArgs(newDescriptor, snapshotCreationError, processId));

        sw.Stop();

        logger.Write(null, string.Format("Snapshot took {0}m {1}s {2}ms to generate",
          sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds), LogEntryType.Error);

        // Terminating an attached process closes the session but leaves the process running.
        if (terminate && this.TargetInfo.IsExisting)
        {
          this.Close();
        }
      }

      return result;
    }

    /// <summary>
    /// Data of every reported target collected between start and end, in one snapshot stamped
    /// like the other snapshots of the session.
    /// </summary>
    public virtual ISnapshot GetSnapshot(DateTime start, DateTime end)
    {
      // Calls GetSessionInfo, which reads TargetProcesses[0], so a session with no targets fails
      // here.
      var sessionInfo = this.GetSessionInfo();
      CompositeSnapshot result = new CompositeSnapshot(this.DefaultSnapshotType, Guid.NewGuid(), sessionInfo, DateTime.Now);

      lock (sync)
      {
        // Only reported targets are included; each one adds a single snapshot for the interval,
        // labelled with its process name and title.
        foreach (ProfiledTarget target in this.TargetProcesses.Where(p => p.Reported))
        {
          var snapshot = target.DefaultProfiler.GetSnapshot(start, end);
          snapshot.ProcessName = target.Target.ProcessName;
          snapshot.Title = target.Target.TitleName;
          result.Add(snapshot);
        }
      }

      return result;
    }

    /// <summary>
    /// Passed straight to the controller service, which is null in offline sessions.
    /// </summary>
    public virtual int InduceGC()
    {
      return this.ProfilerControllerService.InduceGC();
    }

    /// <summary>
    /// Describes the session through its first target only; with an empty target list, the indexer
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public ISessionInfo GetSessionInfo()
    {
      return new SessionInfo
      {
        Version = TargetProcesses[0].Target.GetProfilerVersion(),
        ProcessId = TargetProcesses[0].Target.ProcessId,
        ProcessName = TargetProcesses[0].Target.ProcessName,
        TitleName = TargetProcesses[0].Target.TitleName,
        SessionId = this.Id,
        ProfilerGuid = this.Config.ProfilerGuid,
        StartTime = this.StartTime,
        EndTime = this.EndTime
      };
    }

    /// <summary>
    /// For a specific process id, the target is used even if it has not reported yet; an unknown id
    /// gives null. For -1, it combines all reported targets.
    /// </summary>
    private ISnapshot GetSnapshotInternal(Guid snapshotId, int processId)
    {
      var profilerSessionInfo = this.GetSessionInfo();

      ISnapshot result = null;
      lock (sync)
      {
        if (processId != -1)
        {
          // Matches by process id, so it needs the one-entry-per-process rule that AddTarget
          // keeps.
          ProfiledTarget targetProcess = this.TargetProcesses
            .Where(p => p.Target.ProcessId == processId)
            .FirstOrDefault();

          if (targetProcess != null)
          {
            result = GetSnapshotInternalHelper(new List<ProfiledTarget>() { targetProcess }, snapshotId, profilerSessionInfo);
          }
        }
        else
        {
          result = GetSnapshotInternalHelper(
            TargetProcesses.Where(p => p.Reported),    // contains only reported processes
            snapshotId, profilerSessionInfo);
        }
      }

      return result;
    }

    /// <summary>
    /// One profiler can return several process snapshots, and every one is tagged with its target's
    /// process name and title before being added to the single composite.
    /// </summary>
    private CompositeSnapshot GetSnapshotInternalHelper(IEnumerable<ProfiledTarget> targetProcesses, Guid snapshotId, ISessionInfo sessionInfo)
    {
      CompositeSnapshot result = new CompositeSnapshot(this.DefaultSnapshotType, snapshotId, sessionInfo, DateTime.Now);

      foreach (ProfiledTarget target in targetProcesses)
      {
        IEnumerable<ProcessSnapshot> snapshots = target.DefaultProfiler.GetSnapshot();

        foreach (var snapshot in snapshots)
        {
          snapshot.ProcessName = target.Target.ProcessName;
          snapshot.Title = target.Target.TitleName;
          result.Add(snapshot);
        }
      }

      return result;
    }

    /// <summary>
    /// Output holds the session info plus a Targets element with one Target element carrying
    /// ProcessId, ProcessName and TitleName, the layout ReadFromXml reads back.
    /// </summary>
    public string GetAsXml(ITarget target)
    {
      var sessionInfoElement = this.GetSessionInfo().GetAsXml(target);
      var startupTargetInfo = new XElement("Targets");
      startupTargetInfo.Add(new XElement("Target",
        new XAttribute("ProcessId", target.ProcessId), new XAttribute("ProcessName", target.ProcessName), new XAttribute("TitleName", target.TitleName)));
      sessionInfoElement.Add(startupTargetInfo);

      return sessionInfoElement.ToString();
    }

    /// <summary>
    /// Widens the session interval rather than replacing it: a default StartTime counts as unset
    /// and takes the new value, otherwise the earlier time wins. A null end never erases a set
    /// EndTime, and two set ends keep the later one; for example, ends of 10:00 and 11:30 give
    /// 11:30.
    /// </summary>
    public void ApplyStartEndTime(DateTime startTime, DateTime? endTime)
    {
      {
        this.StartTime = this.StartTime == default(DateTime) ? startTime : new DateTime(Math.Min(this.StartTime.Ticks, startTime.Ticks));
        this.EndTime = !this.EndTime.HasValue ? endTime : !endTime.HasValue ? this.EndTime : new DateTime(Math.Max((this.EndTime.Value).Ticks, endTime.Value.Ticks));
      }
    }

    /// <summary>
    /// Rebuilds offline targets from a saved session file. Any failure, including a missing
    /// attribute or element, is logged and then surfaces as SnapshotLoadingFailedException from the
    /// finally block.
    /// </summary>
    public void ReadFromXml(string xmlFilePath, string workingFolder)
    {
      bool isSnapshotProcessed = false;

      ILogger logger = LoggerFactory.Get();

      try
      {
        using (FileStream fs = File.OpenRead(xmlFilePath))
        {
          byte[] bytes = new byte[fs.Length];
          fs.Read(bytes, 0, bytes.Length);

          // The whole file is decoded as UTF-16 (Encoding.Unicode), so the writer must save it in
          // that encoding.
          XElement sessionInfoElement = XElement.Parse(Encoding.Unicode.GetString(bytes));

          var sessionInfo = SessionInfo.ReadFromXml(sessionInfoElement);

          if (sessionInfo == null)
          {
            throw new SnapshotLoadingFailedException("Inconsistent snapshot version. Snapshot cannot be parsed.");
          }

          this.ApplyStartEndTime(sessionInfo.StartTime, sessionInfo.EndTime);
          // Adopts the saved session id, so Id matches the loaded snapshot rather than the
          // configured one.
          this.Config.SessionId = sessionInfo.SessionId;

          var xmlTargets = sessionInfoElement.Element("Targets");
          foreach (var xmlTarget in xmlTargets.Elements())
          {
            int processId = 0;
            // An unparsable ProcessId leaves processId at 0 rather than failing the load.
            int.TryParse(xmlTarget.Attribute("ProcessId").Value, out processId);

            string processName = xmlTarget.Attribute("ProcessName").Value;
            string titleName = xmlTarget.Attribute("TitleName").Value;

            // An empty title falls back to the process name for the caption.
            OfflineTargetInfo offlineTargetInfo = new OfflineTargetInfo
            {
              Caption = string.IsNullOrEmpty(titleName) ? processName : titleName,
              ProcessId = processId,
              WorkingFolder = workingFolder,
              Machine = MachineInfo.LocalMachine
            };
            OfflineTarget offlineTarget = new OfflineTarget(offlineTargetInfo)
            {
              ProcessName = processName,
              TitleName = titleName,
              SessionInfo = sessionInfo
            };

            ProfiledTarget target = new ProfiledTarget(this.Config, offlineTarget, true);
            target.InitializeAfterTargetStart();
            // Added straight to the list, so these offline targets get no Stopped subscription,
            // unlike those added through AddTarget.
            this.TargetProcesses.Add(target);
          }
        }

        isSnapshotProcessed = true;
      }
      catch (Exception ex)
      {
        logger.Write(null, ex.ToString(), LogEntryType.Error);
      }
      finally
      {
        if (!isSnapshotProcessed)
        {
          throw new SnapshotLoadingFailedException("Inconsistent snapshot version. Snapshot cannot be parsed.");
        }
      }
    }

    protected void RaisePropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself on the first Started event; derived sessions
    /// override it to act on the start.
    /// </summary>
    protected virtual void OnTargetStarted(object sender, TargetEventArgs e)
    {
      ITarget target = sender as ITarget;
      target.Started -= this.OnTargetStarted;
    }

    /// <summary>
    /// Reports for another session or another profiler GUID are rejected and the controller is told
    /// to drop this subscriber. Reports that arrive while closing are ignored.
    /// </summary>
    protected virtual void OnTargetReported(object sender, TargetReportedEventArgs e)
    {
      if (e.SessionId != this.Id || e.ProfilerGuid != this.Config.ProfilerGuid)
      {
        e.DisableSubscriber = true;
        return;
      }

      lock (sync)
      {
        if (isClosing)
          return;

        // Must be enabled within the lock because subscribers might rely on the profilee to be active
        if (this.config.IsProfilerAttached && !this.config.DisablePerformanceProfiler)
        {
          this.ProfilerControllerService.EnableProfiler();
        }

        // If target is not reported initialized
        ProfiledTarget profiledTarget = targets.FirstOrDefault(t => t.Target.ProcessId == e.ProcessId);
        if (profiledTarget == null)
        {
          bool isExistingTarget = this.TargetInfo != null ? this.TargetInfo.IsExisting : false;
          // isExistingTarget falls back to false when TargetInfo is null.
          ITarget innerTarget = this.TargetFactory.GetTarget(e.ProcessId, isExistingTarget, this.config, this.profilerControllerService);
          profiledTarget = new ProfiledTarget(this.Config, innerTarget, true);
          profiledTarget.InitializeAfterTargetStart();
          this.AddTarget(profiledTarget);
          this.RaiseTargetReported(profiledTarget);
        }
        // Target is reported and not initialized
        else if (!profiledTarget.Reported)
        {
          profiledTarget.Reported = true;
          profiledTarget.InitializeAfterTargetStart();
          this.RaiseTargetReported(profiledTarget);
        }

        // Set on every accepted report, but the setter raises PropertyChanged only on the first
        // change to true.
        this.IsTargetReported = true;
      }
    }

    /// <summary>
    /// Bindable flag, true once any target of this session has reported.
    /// </summary>
    public bool IsTargetReported
    {
      get { return this.isTargetReported; }
      private set
      {
        if (isTargetReported != value)
        {
          isTargetReported = value;
          this.RaisePropertyChanged("IsTargetReported");
        }
      }
    }

    /// <summary>
    /// Checks for a crash dump, then ends the session if no profiled process is still running,
    /// unless a Closing subscriber prevents it.
    /// </summary>
    protected virtual void OnTargetStopped(object sender, TargetEventArgs e)
    {
      e.Target.Stopped -= this.OnTargetStopped;

      // Dispose may have removed the working directory already: then there is no dump to find.
      string crashDumpPath = !Directory.Exists(this.Config.WorkingDirectory) ? null : Directory.EnumerateFiles(this.Config.WorkingDirectory, string.Format("{0}.{1}.crash.dmp", e.Target.ProcessId, "*")).FirstOrDefault();
      if (crashDumpPath != null)
      {
        // First assumes the stopped target is in the list, which holds because only AddTarget
        // subscribes to Stopped after adding the target.
        ProfiledTarget target = this.TargetProcesses.First(targetProcess => targetProcess.Target == e.Target);
        this.FireEvent(this.TargetCrashed, new ProfiledTargetCrashedEventArgs(this.Id, target, crashDumpPath));
      }

      lock (sync)
      {
        if (isClosing)
          return;

        // One live process is enough to keep the session open. If GetProcessById throws, for
        // example because the process is gone, the catch treats that target as ended.
        foreach (var targetProcess in this.TargetProcesses)
        {
          try
          {
            using (var process = Process.GetProcessById(targetProcess.Target.Process.Id))
            {
              if ((process != null) && (!process.HasExited))
              {
                return;
              }
            }
          }
          catch
          {
            // eat
          }
        }

        SessionClosingEventArgs args = new SessionClosingEventArgs();
        this.FireEvent(this.Closing, args);

        // Returning here leaves isClosing false, so a later Stopped event or Close can still end
        // the session.
        if (args.PreventClosing)
        {
          return;
        }

        isClosing = true;
      }

      // Called outside the lock so Closed subscribers can take the lock or call back into the
      // session without deadlocking.
      OnSessionClosed();
    }

    public Guid Id
    { get { return this.config.SessionId; } }

    public SessionConfiguration Config
    { get { return this.config; } }

    /// <summary>
    /// Null in offline sessions, so members that use it apply only to online ones.
    /// </summary>
    protected internal ProfilerControllerService ProfilerControllerService { get { return this.profilerControllerService; } }

    /// <summary>
    /// Exposes the live list, not a copy; callers that walk it outside the sync lock can race with
    /// OnTargetReported and AddTarget.
    /// </summary>
    public IList<ProfiledTarget> TargetProcesses
    {
      get { return this.targets; }
    }

    public ITarget StartupTarget { get; private set; }

    /// <summary>
    /// Both callbacks run while holding sync, so they must not wait on another thread that needs
    /// this lock; finalizeAction runs even if the list is empty.
    /// </summary>
    public void ForEachTargetProcess(Action<ProfiledTarget> targetAction, Action finalizeAction)
    {
      lock (sync)
      {
        foreach (var targetProcess in this.targets)
        {
          targetAction(targetProcess);
        }

        finalizeAction();
      }
    }

    /// <summary>
    /// Offline sessions cannot be opened and return false. StartTime is recorded before the target
    /// starts, and Opened fires only when StartTarget succeeds.
    /// </summary>
    public virtual bool Open()
    {
      if (this.Config.IsOffline)
      {
        return false;
      }

      this.StartTime = DateTime.Now;

      ILogger logger = LoggerFactory.Get();
      string message = String.Format("Opening profiling session for profilee type {0} and profiler {1} with Flags = {2}.",
        this.TargetInfo != null ? this.TargetInfo.GetType().Name : "Any", this.Config.ProfilerGuid, this.Config.Flags);

      logger.Write(null, message, LogEntryType.Info);

      bool isTargetStarted = this.StartTarget();

      if (isTargetStarted)
      {
        this.OnSessionOpened();
      }

      new DebugConsoleLogger().Write(null, "Target.Start = " + isTargetStarted, LogEntryType.Info);

      return isTargetStarted;
    }

    /// <summary>
    /// Runs at most once per online session, because isClosing is checked and set under the lock,
    /// and it does nothing offline. It stops every listed target, plus the startup target if it is
    /// not among them.
    /// </summary>
    public virtual void Close()
    {
      lock (sync)
      {
        if (this.Config.IsOffline || isClosing) return;

        isClosing = true;

        if (TargetInfo != null && TargetInfo.IsExisting)
        {
          // Profiling stops only for attached processes, since they keep running after the
          // session.
          this.ProfilerControllerService.DisableProfiler(); // Stop collecting stacks
        }

        // A null StartupTarget, as when ShouldStartProfilee was false, counts as already stopped.
        bool isStartupTargetStopped = (this.StartupTarget == null);
        foreach (var target in this.TargetProcesses)
        {
          target.Target.Stop();
          if (!isStartupTargetStopped && (this.StartupTarget.ProcessId == target.Target.ProcessId))
            isStartupTargetStopped = true;
        }

        if (!isStartupTargetStopped)
          this.StartupTarget.Stop();
      }

      // Called outside the lock, like in OnTargetStopped; the EndTime check inside makes a second
      // call harmless.
      this.OnSessionClosed();
    }

    /// <summary>
    /// SetupSession runs first. When the profilee need not be started, this returns true with no
    /// StartupTarget. An attached process is added at once, so its Stopped event is watched before
    /// Start, while launched processes are added only when the controller reports them.
    /// </summary>
    private bool StartTarget()
    {
      TargetInfo.SetupSession(this);
      if (this.TargetInfo.ShouldStartProfilee)
      {
        try
        {
          ITarget target = this.TargetFactory.GetTarget(targetInfo, this.config, this.profilerControllerService);
          target.Started += OnTargetStarted;
          if ((TargetInfo.IsExisting))
          {
            ProfiledTarget targetProcess = new ProfiledTarget(this.config, target, false);
            this.AddTarget(targetProcess);
          }

          bool returnStatus = target.Start();
          // Set only after Start returns, so if Start throws, StartupTarget stays null;
          // TargetProcessEndedException becomes false, and other exceptions reach Open's caller.
          this.StartupTarget = target;
          return returnStatus;
        }
        catch (TargetProcessEndedException ex)
        {
          LoggerFactory.Get().Write(null, ex.Message, LogEntryType.Warning);
          return false;
        }
      }
      else
      {
        return true;
      }
    }

    protected virtual void OnSessionOpened()
    {
      this.FireEvent(this.Opened, new SessionOpenedEventArgs(this.Id));
    }

    /// <summary>
    /// The EndTime guard makes this run once even though both Close and OnTargetStopped call it. It
    /// unhooks and disposes the controller service before stamping EndTime and raising Closed.
    /// </summary>
    protected virtual void OnSessionClosed()
    {
      if (this.EndTime.HasValue)
        return;

      this.TargetInfo.CleanupSession(this);

      this.profilerControllerService.TargetReported -= this.OnTargetReported;
      this.profilerControllerService.TargetProfilerLoadingSymbolsChanged -= this.OnTargetProfilerLoadingSymbolsChanged;

      this.profilerControllerService.Dispose();

      this.EndTime = DateTime.Now;
      SessionClosedEventArgs args = new SessionClosedEventArgs(this);
      this.FireEvent(this.Closed, args);
    }

    protected virtual void OnSnapshotStarted(SnapshotStartedEventArgs args)
    {
      this.FireEvent(this.SnapshotStarted, args);
    }

    protected virtual void OnSnapshotCreated(SnapshotCreatedEventArgs args)
    {
      this.FireEvent(this.SnapshotCreated, args);
    }

    /// <summary>
    /// When no target has reported, this always throws: ProfilerNotAttachedException if the first
    /// target's process is alive with no attached session info, otherwise
    /// ProfilerCommunicationNotEstablishedException. With no targets at all, the index throws
    /// instead.
    /// </summary>
    protected void CheckProfilerAttached()
    {
      ProfiledTarget targetProcess = this.TargetProcesses.FirstOrDefault(p => p.Reported);
      if (targetProcess == null)
      {
        targetProcess = this.TargetProcesses[0];

        if ((targetProcess.Target.Process != null) && !targetProcess.Target.Process.HasExited // check that target process has not exited
          && (ClrHelper.GetAttachedSessionInfo(targetProcess.Target.ProcessId) == null))
        {
          throw new ProfilerNotAttachedException();
        }
        throw new ProfilerCommunicationNotEstablishedException();
      }
    }

    /// <summary>
    /// Keeps one entry per process id; a duplicate is dropped without a second Stopped
    /// subscription, so OnTargetStopped runs once per process.
    /// </summary>
    private void AddTarget(ProfiledTarget targetToAdd)
    {
      lock (sync)
      {
        ProfiledTarget target = targets.FirstOrDefault(t => t.Target.ProcessId == targetToAdd.Target.ProcessId);
        if (target == null)
        {
          targetToAdd.Target.Stopped += this.OnTargetStopped;
          this.targets.Add(targetToAdd);
        }
      }
    }

    /// <summary>
    /// Logs the target's bitness before raising TargetReported; derived sessions can override it to
    /// hook in per target.
    /// </summary>
    protected virtual void RaiseTargetReported(ProfiledTarget target)
    {
      ILogger logger = LoggerFactory.Get();

      bool is64BitProcess = Extensions.ProcessExt.Is64BitProcess(target.Target.Process);

      logger.Write(null, string.Format("TargetReported: {0}({1}) {2}-bit",
        target.Target.ProcessName, target.Target.ProcessId, is64BitProcess ? "64" : "32"), LogEntryType.Info);

      if (this.TargetReported != null)
      {
        this.TargetReported(this, new ProfiledTargetReportedEventArgs(this.Id, target));
      }
    }

    /// <summary>
    /// The handler is passed in as a value, so the null check and the call use the same delegate
    /// even if someone unsubscribes in between. Returns whether anyone was subscribed.
    /// </summary>
    private bool FireEvent<TEA>(EventHandler<TEA> eventHandler, TEA eventArgs) where TEA : EventArgs
    {
      if (eventHandler == null) return false;
      eventHandler(this, eventArgs);
      return true;
    }

    // Implement IDisposable.
    // Do not make this method virtual.
    // A derived class should not be able to override this method.
    public void Dispose()
    {
      ILogger logger = LoggerFactory.Get();

      // Matches the constructor's subscription for Silverlight sessions, so the static listener
      // stops pointing at this instance.
      if (this.config.IsSilverlight)
      {
        ClrEtwListener.Instance.EventArrived -= this.OnClrEtwEventArrived;
      }

      // use async to exit faster
      if (Directory.Exists(this.config.WorkingDirectory))
      {
        // If we are profiling attached process we should not delete the whole folder to not kill the others profilers.
        if (this.TargetInfo == null || !this.TargetInfo.IsExisting)
        {
          // Deletion runs on its own thread so Dispose returns quickly. Errors such as locked
          // files are logged, not thrown.
          this.CleanupThread = new Thread(() =>
          {
            logger.Write(null, string.Format("Deleting temp: '{0}' ", this.config.WorkingDirectory), LogEntryType.Info);

            try
            {
              Directory.Delete(this.config.WorkingDirectory, true);
            }
            catch (Exception e)
            {
              logger.Write(null, string.Format("Error while deleting directory {0}: {1}", this.config.WorkingDirectory, e.ToString()), LogEntryType.Error);
            }
          });

          // A foreground thread keeps the process alive until the deletion finishes.
          CleanupThread.IsBackground = false;
          CleanupThread.Start();
        }
      }

      // Dispose of unmanaged resources.
      if (this.api2Core != null)
        this.api2Core.Dispose();

      if (this.core2Api != null)
        this.core2Api.Dispose();

      if (this.core2ApiInit != null)
        this.core2ApiInit.Dispose();


      if (this.mmfAccessor != null)
        this.mmfAccessor.Dispose();

      if (this.mmf != null)
        this.mmf.Dispose();
    }

    /// <summary>
    /// Forwards each ETW event to every target under the lock, so the list cannot change during the
    /// loop.
    /// </summary>
    private void OnClrEtwEventArrived(object sender, EventArrivedEventArgs e)
    {
      lock (this.sync)
      {
        foreach (var targetProcess in this.TargetProcesses)
        {
          targetProcess.OnClrEtwEventArrived(sender, e);
        }
      }
    }

    /// <summary>
    /// Closes the session once every target's process has exited; with no targets it returns
    /// without closing.
    /// </summary>
    public void CheckSessionExited()
    {
      lock (sync)
      {
        if (this.TargetProcesses.Count == 0)
        {
          return;
        }

        foreach (var target in this.TargetProcesses)
        {
          // Any process still running ends the check; Close is called only after the lock is
          // released.
          if (!target.Target.Process.HasExited)
          {
            return;
          }
        }
      }

      this.Close();
    }

    public abstract int Enable();

    public abstract int Enable(int processId);

    public abstract int Disable();

    protected abstract void CleanupProfiler();
  }
}
