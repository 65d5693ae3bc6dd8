using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.ServiceModel;
using System.Timers;
using Telerik.JustTrace.CommandServer.Interop;
using Telerik.JustTrace.Api.Session.Controller;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security;
using System.Reflection;
using System.Threading;

namespace Telerik.JustTrace.CommandServer
{
    /// <summary>
    /// ClassInterfaceType.None gives COM clients no generated class interface, so they reach this
    /// object only through the four implemented interfaces; the Guid here must stay equal to
    /// CLSID_WCFCommandServer below.
    /// </summary>
    [ComVisible(true), Guid("8A684259-AD8E-4C84-B319-00EF337879FF")]
    [ProgId("JustTrace.CommandServer"), ClassInterface(ClassInterfaceType.None)]
    public class WCFCommandServer : ITracingCommandServer, ISamplingCommandServer, IMemoryCommandServer, IWorkstationProfilerCommandServer
    {
        /// <summary>
        /// Key under which the constructor publishes this instance in the current AppDomain's data.
        /// </summary>
        internal const string WCFCommandsKey = "Telerik.JustTrace.CommandServer.WCFCommandsKey";
        /// <summary>
        /// These are static, so every instance in the AppDomain shares the profiler set by the most
        /// recent Config call or constructor; a null field makes the matching command return -1.
        /// </summary>
        internal static IPerformanceProfiler performanceProfiler;
        internal static ISamplingProfiler samplingProfiler;
        internal static IMemoryProfiler memoryProfiler;
        internal static IWorkstationProfiler workstationProfiler;
        /// <summary>
        /// Polls once a second whether the profilee process still exists; stopped and disposed once
        /// it is gone.
        /// </summary>
        private readonly System.Timers.Timer timer;
        private ServiceHost host;
        /// <summary>
        /// Volatile because it is written by Config calls and the WaitForInit thread and read on
        /// the timer's thread pool thread; 0 means no profilee is known yet, so the timer check is
        /// skipped.
        /// </summary>
        private volatile int profileeProcessId;
        private Guid sessionId;
        private Guid profilerGuid;
        /// <summary>
        /// Created by InitializeHostAndPingTimer after the WCF host has opened.
        /// </summary>
        private PingHelper pingHelper;

        /// <summary>
        /// Reads the class's GuidAttribute and formats it as an uppercase braced string, e.g.
        /// "{8A684259-AD8E-4C84-B319-00EF337879FF}"; the type must carry a GuidAttribute.
        /// </summary>
        static string GetTypeGuid(Type t)
        {
            var ca = TypeDescriptor.GetAttributes(t);
            var attr = ca[typeof(GuidAttribute)] as GuidAttribute;
            return new Guid(attr.Value).ToString("B").ToUpper();
        }

        /// <summary>
        /// Falls back to the type's full name so the ProgId key always has a name.
        /// </summary>
        static string GetProgId(Type t)
        {
            var ca = TypeDescriptor.GetAttributes(t);
            var attr = ca[typeof(ProgIdAttribute)] as ProgIdAttribute;
            if (attr == null) // no progid specified. use the class's full typename
                return t.FullName;
            return attr.Value;
        }

        /// <summary>
        /// Takes the first GuidAttribute on the declaring assembly as the type library id; First
        /// throws InvalidOperationException when the assembly has none.
        /// </summary>
        static string GetTypeLibGuid(Type t)
        {
            var attr = (from a in t.Assembly.GetCustomAttributes(false) where a is GuidAttribute select a).First() as GuidAttribute;
            return new Guid(attr.Value).ToString("B").ToUpper();
        }

        // Called when an interop assembly is registering the interop stub for the CLR server class
        [ComRegisterFunction]
        public static void RegisterFunction()
        {
            // Registers this assembly's module for the bitness of the process doing the
            // registration.
            RegisterFunction(typeof(WCFCommandServer));
        }

        /// <summary>
        /// These constants repeat the class attributes so registration can run without reflection;
        /// the CLSID must match the class's Guid attribute.
        /// </summary>
        static readonly string ProgId = "JustTrace.CommandServer";
        static readonly string LIBID_CommandServer = "{61813194-41A1-4882-AFC1-29F838FA0F34}";
        static readonly string CLSID_WCFCommandServer = "{8A684259-AD8E-4C84-B319-00EF337879FF}";

        /// <summary>
        /// Lets a caller register a module path other than this assembly's, in either registry
        /// view, using the fixed ids above.
        /// </summary>
        public static void RegisterFunction(string modulePath, bool is64Bit)
        {
            RegisterFunction(modulePath, ProgId, CLSID_WCFCommandServer, LIBID_CommandServer, is64Bit);
        }

        /// <summary>
        /// Name and interface id pairs; each pair becomes an Interface\{id} key whose default value
        /// is the name (Key) and which points at the type library.
        /// </summary>
        static readonly DictionaryEntry[] ProfilerInterfaces = new[]
        {
             new DictionaryEntry ( "ITracingCommandServer","{D71D9B9F-95D0-4D2D-BAF1-D6E3974F53EA}" ),
             new DictionaryEntry ( "ISamplingCommandServer","{D71D9B9F-95D0-4D2D-BAF2-D6E3974F53EA}" ),
             new DictionaryEntry ( "IMemoryCommandServer","{D71D9B9F-95D0-4D2D-BAF3-D6E3974F53EA}" ),
             new DictionaryEntry ( "IWorkstationProfilerCommandServer","{D71D9B9F-95D0-4D2D-BAF4-D6E3974F53EA}" ),
        };

        /// <summary>
        /// Derives ProgId, CLSID, type library id and module path by reflection; the registry view
        /// follows the current process's pointer size.
        /// </summary>
        public static void RegisterFunction(Type t)
        {
            var progId = GetProgId(t);
            var guid = GetTypeGuid(t);
            var libguid = GetTypeLibGuid(t);
            var modulePath = t.Module.FullyQualifiedName;
            bool is64Bit = IntPtr.Size == 8;
            RegisterFunction(modulePath, progId, guid, libguid, is64Bit);
        }

        /// <summary>
        /// Picks the registry view by comparing the requested bitness with this process's pointer
        /// size: if they match the default view is used, otherwise the other view is forced.
        /// Example: a 64-bit process registering 32-bit gets Registry32. The caller owns and must
        /// dispose the returned key.
        /// </summary>
        public static RegistryKey OpenClassesRoot(bool register64Bit)
        {
            bool is64bitOs = IntPtr.Size == 8;
            RegistryKey classesRoot = null;
            if (register64Bit == is64bitOs)
            {
                classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default);
            }
            else if (register64Bit && !is64bitOs)
            {
                classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);
            }
            else // !register64Bit && is64bitOs
            {
                classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
            }
            return classesRoot;
        }

        /// <summary>
        /// Writes every key needed for COM to launch modulePath as an out-of-process server: type
        /// library, proxy/stub entries per interface, AppID, CLSID with LocalServer32, ProgId, and
        /// finally the DCOM launch permission. Example: modulePath "C:\A\bin\Server.exe" with
        /// register64Bit true gives rootDir "C:\A\x64", the type library "C:\A\x64\Server.tlb" and
        /// the key TypeLib\{lib}\1.0\0\win64.
        /// </summary>
        public static void RegisterFunction(string modulePath, string progId, string typeGuid, string typeLibGuid, bool register64Bit)
        {
            // Used for both the type library file name and the version key's default value, each
            // with ".exe" removed or replaced.
            var dllName = Path.GetFileName(modulePath);
            using (RegistryKey classesRoot = OpenClassesRoot(register64Bit))
            {
                string path = Path.GetDirectoryName(modulePath);
                // The variable is reused: first "64" or "86" for the sibling directory name, then
                // "64" or "32" for the win key under the type library.
                string x64 = register64Bit ? "64" : "86";
                // The type library is looked for in an x64 or x86 folder beside the module's own
                // folder, not inside it.
                string rootDir = Path.Combine(Path.GetDirectoryName(path), string.Format("x{0}", x64));
                x64 = register64Bit ? "64" : "32";
                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"TypeLib\{0}\1.0\0\win{1}", typeLibGuid, x64),
                                                null, Path.Combine(rootDir, dllName.Replace(".exe", ".tlb")));
                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"TypeLib\{0}\1.0\FLAGS", typeLibGuid),
                                                null, "0");
                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"TypeLib\{0}\1.0\HELPDIR", typeLibGuid),
                                                null, rootDir);
                // The version key's default value is the module name without ".exe", e.g.
                // "Server".
                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"TypeLib\{0}\1.0", typeLibGuid),
                                                null, dllName.Replace(".exe", string.Empty));


                // Each interface gets the same proxy/stub class, its name, and a link to this type
                // library at version 1.0.
                foreach (DictionaryEntry entry in ProfilerInterfaces)
                {
                    CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"Interface\{0}\ProxyStubClsid32", entry.Value),
                          null, "{00020424-0000-0000-C000-000000000046}");
                    CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"Interface\{0}", entry.Value),
                                   null, (string)entry.Key);
                    CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"Interface\{0}\TypeLib", entry.Value),
                                null, typeLibGuid);
                    CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"Interface\{0}\TypeLib", entry.Value),
                                                    "Version", "1.0");
                }

                // Registry key names are case-insensitive, so this AppID key is the same one
                // SetDcomPermissions later writes as AppId.
                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"AppID\{0}", typeGuid),
                                                null, progId);

                // Only the presence of this category key is needed; it carries no value.
                CreateRegKey(classesRoot, string.Format(@"CLSID\{0}\Implemented Categories\{1}", typeGuid,
                                                "{62C8FE65-4EBB-45e7-B440-6E39B2CDBF29}"));

                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"CLSID\{0}", typeGuid),
                                                    null, progId);

                // The AppID value ties the class to the AppID key that holds its launch
                // permission; both use the class GUID.
                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"CLSID\{0}", typeGuid),
                        "AppID", typeGuid);
                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"CLSID\{0}\ProgId", typeGuid),
                        null, progId);
                // LocalServer32 makes COM start the module as a separate process; the same path is
                // also stored as ServerExecutable.
                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"CLSID\{0}\LocalServer32", typeGuid),
                        null, modulePath);

                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"CLSID\{0}\LocalServer32", typeGuid),
                        "ServerExecutable", modulePath);

                // Maps the ProgId back to the class id so clients can create the server by ProgId.
                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"{0}\CLSID", progId),
                    null, typeGuid);
                CreateRegKeyAndWriteStringValue(classesRoot, string.Format(@"{0}", progId),
                        null, progId);

                // Grants both SIDs LocalAll, i.e. Execute | ExecuteLocal | ActivateLocal = 1 + 2 +
                // 8 = 11, so local launch and activation are allowed while remote bits stay unset.
                SetDcomPermissions(typeGuid, classesRoot, DcomPermissionType.LaunchAndActivate, new[]
                {
                    new DcomPermissionEntry(WellKnownSidType.LocalSystemSid, DcomLaunchAndActivatePermission.LocalAll),
                    new DcomPermissionEntry(WellKnownSidType.BuiltinUsersSid, DcomLaunchAndActivatePermission.LocalAll),
                });
            }
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it with any missing parents; a null valueName
        /// writes the key's default value.
        /// </summary>
        private static void CreateRegKeyAndWriteStringValue(RegistryKey rootKey, string keyName, string valueName, string valueData)
        {
            using (var dataKey = rootKey.CreateSubKey(keyName))
                dataKey.SetValue(valueName, valueData, RegistryValueKind.String);
        }

        /// <summary>
        /// Used where the key itself is the data and no value is written.
        /// </summary>
        private static void CreateRegKey(RegistryKey rootKey, string keyName)
        {
            rootKey.CreateSubKey(keyName);
        }

        /// <summary>
        /// Pairs a well-known SID with a permission value; the value is held as Enum and cast back
        /// to the enum that matches the permission type in SetDcomPermissions, so it must be of
        /// that enum.
        /// </summary>
        private class DcomPermissionEntry
        {
            public readonly AccessControlType Access;
            public readonly SecurityIdentifier Identifier;
            public readonly Enum PermissionValue;
            /// <summary>
            /// Access defaults to Allow; the SID is built with a null domain SID.
            /// </summary>
            public DcomPermissionEntry(WellKnownSidType wellKnownSid, Enum value, AccessControlType access = AccessControlType.Allow)
            {
                Identifier = new SecurityIdentifier(wellKnownSid, null);
                PermissionValue = value;
                Access = access;
            }
        }

        /// <summary>
        /// Only one kind exists; the switches in SetDcomPermissions throw ArgumentException for any
        /// other value.
        /// </summary>
        private enum DcomPermissionType
        {
            LaunchAndActivate,
        }


        /// <summary>
        /// Bit values of the launch permission access mask; LocalAll is 11 and All is 31.
        /// </summary>
        [Flags]
        private enum DcomLaunchAndActivatePermission
        {
            Execute = 1,
            ExecuteLocal = 2,
            ExecuteRemote = 4,
            ActivateLocal = 8,
            ActivateRemote = 16,

            LocalAll = Execute | ExecuteLocal | ActivateLocal,
            All = LocalAll | ExecuteRemote | ActivateRemote
        }


        /// <summary>
        /// Builds a DACL with one ACE per entry whose access mask is the entry's integer value,
        /// wraps it in a self-relative security descriptor owned by Administrators (owner and
        /// group), and stores the binary form as a value under AppId\{appGuid}.
        /// </summary>
        private static void SetDcomPermissions(string appGuid, RegistryKey classesRoot, DcomPermissionType type, params DcomPermissionEntry[] entries)
        {
            // The capacity is just a hint sized to the entry count; the ACL is not a container ACL
            // and not directory-object-specific.
            DiscretionaryAcl dacl = new DiscretionaryAcl(false, false, entries.Length);

            string keyName = null;
            switch (type)
            {
                case DcomPermissionType.LaunchAndActivate:
                    keyName = "LaunchPermission";
                    break;
                default:
                    throw new ArgumentException("type");
            }

            foreach (var e in entries)
            {
                int value = 0;
                switch (type)
                {
                    case DcomPermissionType.LaunchAndActivate:
                        // Unboxing to DcomLaunchAndActivatePermission throws InvalidCastException
                        // if an entry holds a value of another enum type.
                        value = (int)(DcomLaunchAndActivatePermission)e.PermissionValue;
                        break;
                    default:
                        throw new ArgumentException("type");
                }

                dacl.AddAccess(e.Access, e.Identifier, value, InheritanceFlags.None, PropagationFlags.None);
            }

            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

            // A self-relative descriptor is one contiguous block, which is what lets it be stored
            // as a single binary registry value.
            var sd = new CommonSecurityDescriptor(false, false, ControlFlags.DiscretionaryAclPresent | ControlFlags.SelfRelative,
                 sid, sid, null, dacl);

            // BinaryLength gives the exact buffer size that GetBinaryForm fills from offset 0.
            byte[] bytes = new byte[sd.BinaryLength];
            sd.GetBinaryForm(bytes, 0);

            using (var appKey = classesRoot.CreateSubKey(@"AppId\" + appGuid))
                appKey.SetValue(keyName, bytes, RegistryValueKind.Binary);

        }

        /// <summary>
        /// Windows API that copies a packaged process's application user model id into the buffer
        /// and returns 0 on success; the length is passed in as buffer size and comes back as the
        /// character count, which includes the terminating null.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetApplicationUserModelId(IntPtr hProcess, ref int applicationUserModelIdLength, IntPtr applicationUserModelId);

        // Called when an interop assembly is unregistering the interop stub for the CLR server class
        [ComUnregisterFunction]
        public static void UnregisterFunction()
        {
            // Removes registration for this assembly's type in the current process's registry
            // view.
            UnregisterFunction(typeof(WCFCommandServer));
        }

        /// <summary>
        /// Set only through the internal constructor; when null the server waits for a Config call
        /// instead of starting itself.
        /// </summary>
        readonly ApplicationActivationManager appMan;
        /// <summary>
        /// Serializes timer callbacks, which System.Timers may run concurrently on thread pool
        /// threads.
        /// </summary>
        readonly object lockHolder = new object();
        readonly Thread thread; // this is the thread that initializes the command server from the app package

        /// <summary>
        /// COM activation uses this constructor, so no activation manager is present.
        /// </summary>
        public WCFCommandServer()
            : this(null)
        {
        }

        /// <summary>
        /// With an activation manager, takes endpoints, process id, session id and profiler GUID
        /// from it, installs one wrapper for all four profiler roles and starts WaitForInit to open
        /// the host later; without one it only clears process and session ids. In both cases the
        /// watch timer starts and the instance is published in AppDomain data.
        /// </summary>
        internal WCFCommandServer(ApplicationActivationManager appMan)
        {
            this.appMan = appMan;

            if (this.appMan != null)
            {
                // This server's own endpoint is newly chosen, while the controller's endpoint
                // comes from the activation manager.
                ControllerEndPointUriString = NetworkHelper.GetAvailableEndPoint();
                ControllerSvcEndPointUriString = this.appMan.ControllerSvcEndPointUriString;
                profileeProcessId = this.appMan.LastProcessId;
                sessionId = this.appMan.SessionId;
                profilerGuid = this.appMan.ProfilerGuid;
             
                // The same wrapper object fills all four static profiler fields, so every command
                // interface reaches it.
                var wsPrpofiler = new WindowsStoreAppProfilerWrapper(sessionId);

                performanceProfiler = wsPrpofiler;
                samplingProfiler = wsPrpofiler;
                memoryProfiler = wsPrpofiler;
                workstationProfiler = wsPrpofiler;

                // A background thread does not keep the process alive if it is still blocked
                // waiting for the init event.
                thread = new Thread(WaitForInit) { IsBackground = true, Name = "WaitForInit" };
                thread.Start();
            }
            else
            {
                profileeProcessId = 0;
                sessionId = Guid.Empty;
            }
                        
            // Setting Enabled to false and then calling Start leaves the timer running; each
            // Elapsed event fires on a thread pool thread every 1000 ms.
            this.timer = new System.Timers.Timer(1000d);
            this.timer.Enabled = false;
            this.timer.Elapsed += OnTimerElapsed;
            this.timer.Start();
            AppDomain.CurrentDomain.SetData(WCFCommandsKey, this);
            DebugConsole.OutputDebugString("WCFCommandServer ctor\n");
        }

        public string ControllerEndPointUriString { get; private set; }
        public string ControllerSvcEndPointUriString { get; private set; }

        /// <summary>
        /// Under the lock, checks Enabled again so a callback already queued after the timer was
        /// stopped does nothing; then, if a profilee id is known, lists all processes and, when
        /// none has that id, stops and disposes the timer and runs the exit path. Every Process
        /// object from the snapshot is closed, and errors are only logged.
        /// </summary>
        void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (lockHolder)
            {
                if (this.timer.Enabled == true)
                {
                    if (profileeProcessId > 0)
                    {
                        try
                        {
                            var processes = Process.GetProcesses();
                            // Matches by id only, so a later process that reuses the same id would
                            // count as still running.
                            if ((from p in processes where p.Id == profileeProcessId select p).FirstOrDefault() == null)
                            {
                                DebugConsole.OutputDebugString("JTCS: WCFCommandServer has not found process " + profileeProcessId);
                                this.timer.Stop();
                                this.timer.Dispose();
                                ProfileeExited(null, EventArgs.Empty);
                            }
                            foreach (var p in processes)
                                p.Close();
                        }
                        catch (Exception ex)
                        {
                            DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
                        }
                    }
                }
            }
        }

        #region ITracingCommandServer Members

        /// <summary>
        /// All Close calls on the four interfaces share CloseCommandServerHelper.
        /// </summary>
        public int ClosePerformaceCommandServer()
        {
            return CloseCommandServerHelper();
        }

        #endregion

        #region IMemoryCommandServer Members

        public int CloseMemoryCommandServer()
        {
            return CloseCommandServerHelper();
        }

        #endregion

        #region ISamplingCommandServer Members

        public int CloseSamplingCommandServer()
        {
            return CloseCommandServerHelper();
        }

        #endregion

        /// <summary>
        /// Tells the controller to drop this endpoint over a short-lived channel, logging and
        /// ignoring any failure, then sets the AutoResetEvent that Program stored in the AppDomain.
        /// Returns 0 when that event was found and set, 1 otherwise; the unsubscribe result does
        /// not affect the return value.
        /// </summary>
        private int CloseCommandServerHelper()
        {
            try
            {
                var binding = BindingFactory.CreateBinding();
                var notification = ChannelFactory<IProfilerNotification>.CreateChannel(binding, new EndpointAddress(this.ControllerSvcEndPointUriString));
                // Relies on ControllerSvcEndPointUriString being set; with a null address the
                // EndpointAddress constructor throws and the exception is only logged.
                notification.Unsubscribe(ControllerEndPointUriString, profileeProcessId, sessionId);
                ((IClientChannel)notification).Close();
                DebugConsole.OutputDebugString(string.Format("JTCS: CloseCommandServerHelper: controller ep '{0}' unsubscribed",
                    this.ControllerEndPointUriString));
            }
            catch (Exception ex)
            {
                DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
            }

            var closed = AppDomain.CurrentDomain.GetData(Program.AutoResetEventKey) as AutoResetEvent;
            var eventFound = closed != null;
            if (eventFound)
            {
                closed.Set();
            }
            return eventFound ? 0 : 1;
        }

        /// <summary>
        /// Opens a WCF host for WCFCommandService at ControllerEndPointUriString with all four
        /// contracts on the same address and binding, then pings the controller and starts periodic
        /// pings. Both endpoint strings and the session fields must be set first. Returns the
        /// result of the first ping; a failure to start the periodic pings is only logged.
        /// </summary>
        private int InitializeHostAndPingTimer()
        {
            host = new ServiceHost(typeof(WCFCommandService), new Uri[] { new Uri(ControllerEndPointUriString) });
            var binding = BindingFactory.CreateBinding();
            host.AddServiceEndpoint(typeof(ITracingCommandServer), binding, string.Empty);
            host.AddServiceEndpoint(typeof(ISamplingCommandServer), binding, string.Empty);
            host.AddServiceEndpoint(typeof(IMemoryCommandServer), binding, string.Empty);
            host.AddServiceEndpoint(typeof(IWorkstationProfilerCommandServer), binding, string.Empty);

            // The host is opened before the first ping, so the service is already listening when
            // the controller learns of the endpoint.
            host.Open();
            pingHelper = new PingHelper(sessionId, profileeProcessId, ControllerEndPointUriString, ControllerSvcEndPointUriString, profilerGuid);
            int ret = pingHelper.Ping(true);
            try
            {
                pingHelper.Start();
            }
            catch (Exception ex)
            {
                DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
            }

            return ret;
        }

        #region ITracingCommandServer Members

        /// <summary>
        /// Records the profilee and its session, hooks process exit, stores the profiler, picks a
        /// new endpoint that is handed back through controllerEndPoint, opens the host and signals
        /// the tracing up event. Returns the ping result, or 1 if any step in the try block throws.
        /// </summary>
        int ITracingCommandServer.ConfigWCFTracingProfilerRelay(IPerformanceProfiler profiler, int processId, Guid sessionId,
            string controllerSvcEndPoint, ref string controllerEndPoint)
        {
            profileeProcessId = processId;
            this.sessionId = sessionId;
            profilerGuid = typeof(PerformanceProfilerClass).GUID;
            // This lookup runs before the try block, so an id with no running process throws
            // ArgumentException to the caller instead of returning 1.
            Process process = Process.GetProcessById(processId);
            process.EnableRaisingEvents = true;
            process.Exited += ProfileeExited;
            int ret = -1;
            try
            {
                performanceProfiler = profiler;
                ControllerSvcEndPointUriString = controllerSvcEndPoint;
                controllerEndPoint = NetworkHelper.GetAvailableEndPoint();
                ControllerEndPointUriString = controllerEndPoint;
                DebugConsole.OutputDebugString(string.Format("JTCS: ITracingCommandServer.ConfigWCFRelay: [controller svc ep] =>\"{0}\"",
                    controllerSvcEndPoint));
                DebugConsole.OutputDebugString(string.Format("JTCS: ITracingCommandServer.ConfigWCFRelay: [controller ep]=>\"{0}\"", controllerEndPoint));

                ret = InitializeHostAndPingTimer();

                // Signalled only after the host is open, so a waiter on this event can connect
                // right away.
                FireCommandServerUpEvent("TracingCommandServer", controllerEndPoint);
            }
            catch (Exception ex)
            {
                ret = 1;
                DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Each command below forwards to the stored profiler and returns its result, or -1 when no
        /// profiler has been set.
        /// </summary>
        int ITracingCommandServer.EnableTrace()
        {
            DebugConsole.OutputDebugString("JTCS: ITracingCommandServer.EnableTrace()");
            int ret;
            if (performanceProfiler != null)
                ret = performanceProfiler.EnableTrace();
            else
                ret = -1;
            return ret;
        }

        int ITracingCommandServer.DisableTrace()
        {
            int ret;
            if (performanceProfiler != null)
                ret = performanceProfiler.DisableTrace();
            else
                ret = -1;
            return ret;
        }

        int ITracingCommandServer.InduceGC()
        {
            int ret = -1;
            if (performanceProfiler != null)
                ret = performanceProfiler.InduceGC();
            return ret;
        }

        #endregion

        #region ISamplingCommandServer Members

        /// <summary>
        /// Same flow as the tracing Config call, but for the sampling profiler and its own up event
        /// name.
        /// </summary>
        int ISamplingCommandServer.ConfigWCFSamplingProfilerRelay(ISamplingProfiler profiler, int processId, Guid sessionId,
            string controllerSvcEndPoint, ref string controllerEndPoint)
        {
            profileeProcessId = processId;
            this.sessionId = sessionId;
            profilerGuid = typeof(SamplingProfilerClass).GUID;
            Process process = Process.GetProcessById(processId);
            process.EnableRaisingEvents = true;
            process.Exited += ProfileeExited;
            int ret = -1;
            try
            {
                samplingProfiler = profiler;
                ControllerSvcEndPointUriString = controllerSvcEndPoint;
                controllerEndPoint = NetworkHelper.GetAvailableEndPoint();
                ControllerEndPointUriString = controllerEndPoint;
                DebugConsole.OutputDebugString(string.Format("JTCS: ISamplingCommandServer.ConfigWCFRelay: [controller svc ep] =>\"{0}\"",
                    controllerSvcEndPoint));
                DebugConsole.OutputDebugString(string.Format("JTCS: ISamplingCommandServer.ConfigWCFRelay: [controller ep]=>\"{0}\"", controllerEndPoint));

                ret = InitializeHostAndPingTimer();

                FireCommandServerUpEvent("SamplingCommandServer", controllerEndPoint);
            }
            catch (Exception ex)
            {
                ret = 1;
                DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
            }

            return ret;
        }

        int ISamplingCommandServer.EnableSampling()
        {
            int ret;
            if (samplingProfiler != null)
                ret = samplingProfiler.EnableSampling();
            else
                ret = -1;
            return ret;
        }

        int ISamplingCommandServer.DisableSampling()
        {
            int ret;
            if (samplingProfiler != null)
                ret = samplingProfiler.DisableSampling();
            else
                ret = -1;
            return ret;
        }

        int ISamplingCommandServer.SendProfiledInformation()
        {
            int ret;
            if (samplingProfiler != null)
                ret = samplingProfiler.SendProfiledInformation();
            else
                ret = -1;
            return ret;
        }

        int ISamplingCommandServer.InduceGC()
        {
            int ret = -1;
            if (samplingProfiler != null)
                ret = samplingProfiler.InduceGC();
            return ret;
        }

        /// <summary>
        /// Forwards the symbol loading state to the controller over a new channel and returns the
        /// controller's answer; any failure gives 1, and only failures other than a missing
        /// endpoint are logged.
        /// </summary>
        uint ISamplingCommandServer.ProfilerLoadingSymbolsChanged(int processId, bool isLoadingSymbols)
        {
            uint ret = 0;
            try
            {
                var binding = BindingFactory.CreateBinding();
                var notification = ChannelFactory<IProfilerNotification>.CreateChannel(binding, new EndpointAddress(this.ControllerSvcEndPointUriString));
                ret = notification.ProfilerLoadingSymbolsChanged(processId, isLoadingSymbols);
                ((IClientChannel)notification).Close();
                if (ret != 0)
                {
                    DebugConsole.OutputDebugString(string.Format("JTCS: ProfilerLoadingSymbolsChanged event returned {0}", ret));
                }
            }
            catch (EndpointNotFoundException)
            {
                ret = 1;
            }
            catch (Exception ex)
            {
                ret = 1;
                DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
            }
            return ret;
        }

        #endregion

        #region IMemoryCommandServer Members

        /// <summary>
        /// Same flow as the tracing Config call, but for the memory profiler and its own up event
        /// name.
        /// </summary>
        int IMemoryCommandServer.ConfigWCFMemoryProfilerRelay(IMemoryProfiler profiler, int processId, Guid sessionId,
            string controllerSvcEndPoint, ref string controllerEndPoint)
        {
            profileeProcessId = processId;
            this.sessionId = sessionId;
            profilerGuid = typeof(MemoryProfilerClass).GUID;
            Process process = Process.GetProcessById(processId);
            process.EnableRaisingEvents = true;
            process.Exited += ProfileeExited;

            int ret = -1;
            try
            {
                memoryProfiler = profiler;
                ControllerSvcEndPointUriString = controllerSvcEndPoint;
                controllerEndPoint = NetworkHelper.GetAvailableEndPoint();
                ControllerEndPointUriString = controllerEndPoint;
                DebugConsole.OutputDebugString(string.Format("JTCS: IMemoryCommandServer.ConfigWCFRelay: [controller svc ep] =>\"{0}\"",
                    controllerSvcEndPoint));
                DebugConsole.OutputDebugString(string.Format("JTCS: IMemoryCommandServer.ConfigWCFRelay: [controller ep]=>\"{0}\"", controllerEndPoint));


                ret = InitializeHostAndPingTimer();

                FireCommandServerUpEvent("MemoryCommandServer", controllerEndPoint);
            }
            catch (Exception ex)
            {
                ret = 1;
                DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// One Allow rule with FullControl for the SID "S-1-1-0", so the event can be opened from
        /// other accounts.
        /// </summary>
        static EventWaitHandleSecurity CreateEveryoneACL()
        {
            var everyOneWHandleAccessRule = new EventWaitHandleAccessRule(
                                 new SecurityIdentifier("S-1-1-0"),
                                 EventWaitHandleRights.FullControl,
                                 AccessControlType.Allow);

            var ac = new EventWaitHandleSecurity();
            ac.AddAccessRule(everyOneWHandleAccessRule);
            return ac;
        }

        /// <summary>
        /// Creates or opens the manual-reset event named "Global\" plus prefix plus endpoint, e.g.
        /// "Global\TracingCommandServer" followed by the endpoint URI; createdNew is not used, so
        /// an existing event is simply set. The Global prefix places the name in the namespace
        /// shared by all sessions.
        /// </summary>
        static void FireCommandServerUpEvent(string profilerPrefix, string endPoint)
        {
            var evName = @"Global\" + profilerPrefix + endPoint;
            bool createdNew;
            var ev = new EventWaitHandle(false, EventResetMode.ManualReset, evName, out createdNew, CreateEveryoneACL());
            // The handle is closed right after Set, so the signaled state is seen by processes
            // that already hold a handle to this name.
            ev.Set();
            ev.Close();
        }

        int IMemoryCommandServer.GetMemoryProfilerSnapshot(bool isTerminateProfilee)
        {
            int ret;
            if (memoryProfiler != null)
                ret = memoryProfiler.GetSnapshot(isTerminateProfilee);
            else
                ret = -1;
            return ret;
        }

        int IMemoryCommandServer.InduceGC()
        {
            int ret = -1;
            if (memoryProfiler != null)
                ret = memoryProfiler.InduceGC();
            return ret;
        }

        /// <summary>
        /// Same notification pattern as ProfilerLoadingSymbolsChanged: the controller's answer is
        /// returned, and any failure gives 1.
        /// </summary>
        uint IMemoryCommandServer.MemorySnapshotCreated(int processId)
        {
            uint ret = 0;
            try
            {
                var binding = BindingFactory.CreateBinding();
                var notification = ChannelFactory<IProfilerNotification>.CreateChannel(binding, new EndpointAddress(this.ControllerSvcEndPointUriString));
                ret = notification.MemorySnapshotCreated(processId);
                ((IClientChannel)notification).Close();
                if (ret != 0)
                {
                    DebugConsole.OutputDebugString(string.Format("JTCS: MemorySnapshotCreated event returned {0}", ret));
                }
            }
            catch (EndpointNotFoundException)
            {
                ret = 1;
            }
            catch (Exception ex)
            {
                ret = 1;
                DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
            }
            return ret;
        }
        #endregion

        #region IWorkstationProfilerCommandServer Members

        /// <summary>
        /// Same flow as the tracing Config call, but for the workstation profiler and its own up
        /// event name.
        /// </summary>
        int IWorkstationProfilerCommandServer.ConfigWCFWorkstationProfilerRelay(IWorkstationProfiler profiler, int processId, Guid sessionId, string controllerSvcEndPoint, ref string controllerEndPoint)
        {
            profileeProcessId = processId;
            this.sessionId = sessionId;
            this.profilerGuid = typeof(WorkstationProfilerClass).GUID;
            Process process = Process.GetProcessById(processId);
            process.EnableRaisingEvents = true;
            process.Exited += ProfileeExited;
            int ret = -1;
            try
            {
                workstationProfiler = profiler;
                ControllerSvcEndPointUriString = controllerSvcEndPoint;
                controllerEndPoint = NetworkHelper.GetAvailableEndPoint();
                ControllerEndPointUriString = controllerEndPoint;
                DebugConsole.OutputDebugString(string.Format("JTCS: IWorkstationProfilerCommandServer.ConfigWCFRelay: [controller svc ep] =>\"{0}\"", controllerSvcEndPoint));
                DebugConsole.OutputDebugString(string.Format("JTCS: IWorkstationProfilerCommandServer.ConfigWCFRelay: [controller ep]=>\"{0}\"", controllerEndPoint));

                ret = InitializeHostAndPingTimer();

                FireCommandServerUpEvent("WorkstationProfilerCommandServer", controllerEndPoint);

            }
            catch (Exception ex)
            {
                ret = 1;
                DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
            }

            return ret;
        }

        int IWorkstationProfilerCommandServer.EnableWorkstationProfiler()
        {
            DebugConsole.OutputDebugString("JTCS: IWorkstationProfilerCommandServer.EnableTrace()");
            int ret;
            if (workstationProfiler != null)
                ret = workstationProfiler.Enable();
            else
                ret = -1;
            return ret;
        }

        int IWorkstationProfilerCommandServer.DisableWorkstationProfiler()
        {
            int ret;
            if (workstationProfiler != null)
                ret = workstationProfiler.Disable();
            else
                ret = -1;
            return ret;
        }

        int IWorkstationProfilerCommandServer.InduceGCWorkstationProfiler()
        {
            int ret = -1;
            if (workstationProfiler != null)
                ret = workstationProfiler.InduceGC();
            return ret;
        }

        int IWorkstationProfilerCommandServer.CloseWorkstationProfilerCommandServer()
        {
            return CloseCommandServerHelper();
        }

        #endregion

        /// <summary>
        /// Reached from Process.Exited on the profilee and from the timer poll; both lead to the
        /// same close path.
        /// </summary>
        private void ProfileeExited(object sender, EventArgs e)
        {
            DebugConsole.OutputDebugString("JTCS: WCFCommandServer.ProfileeExited");

            CloseCommandServerHelper();
        }

        /// <summary>
        /// Runs on the background thread: waits for the named event "{SESSION-GUID}-C2I", with the
        /// session id in uppercase braced form, optionally finds the real profilee id through
        /// shared memory, then opens the host and pings. If the event does not exist, OpenExisting
        /// throws, the error is logged and no host is opened.
        /// </summary>
        private void WaitForInit()
        {
            try
            {
                var sessionNamePrefix = appMan.SessionId.ToString("B").ToUpper();
                using (var ev = EventWaitHandle.OpenExisting(sessionNamePrefix + "-C2I"))
                    ev.WaitOne();
                int profileeProcessId;
                if (appMan.ShouldWait)
                {
                    profileeProcessId = WaitForReportedProcess(sessionNamePrefix);
                    // A nonzero id found here replaces the one taken from the activation manager's
                    // LastProcessId.
                    if (profileeProcessId != 0)
                        this.profileeProcessId = profileeProcessId;
                }
                int status = InitializeHostAndPingTimer();
                DebugConsole.OutputDebugString("JTCS: InitializeHostAndPingTimer = " + status);
            }
            catch (Exception ex)
            {
                DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
            }
        }

        /// <summary>
        /// Once a second, reads a list of reported process ids from the memory-mapped file named
        /// after the session, under the "-Mx" mutex, and checks them with FindIfReported until one
        /// matches. Layout: an Int32 count at offset 0, then that many Int32 ids; e.g. a count of 2
        /// puts ids at offsets 4 and 8. The loop ends only when a match is found.
        /// </summary>
        private int WaitForReportedProcess(string sessionNamePrefix)
        {
            int profileeProcessId = 0;
            var mmfName = sessionNamePrefix;
            using (var mmf = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(mmfName))
            using (var accessor = mmf.CreateViewAccessor(0, 64 * 1024, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.ReadWrite))
            {
                var mutexName = sessionNamePrefix + "-Mx";
                using (var mutex = Mutex.OpenExisting(mutexName, MutexRights.FullControl))
                {
                    while (profileeProcessId == 0)
                    {
                        // Sleeping before the first read gives the other side time to write the
                        // first ids.
                        Thread.Sleep(1000);
                        int[] reported = null;
                        var isLocked = false;
                        try
                        {
                            isLocked = mutex.WaitOne();
                            var count = accessor.ReadInt32(0);
                            if (count > 0)
                            {
                                reported = new int[count];
                                for (int i = 0; i < count; i++)
                                {
                                    // leave a few bytes for counter
                                    reported[i] = accessor.ReadInt32((i + 1) * sizeof(Int32));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
                        }
                        finally
                        {
                            // The mutex is released only if WaitOne succeeded, so a failed wait
                            // never releases a mutex this thread does not own.
                            if (isLocked)
                            {
                                mutex.ReleaseMutex();
                            }
                        }
                        // The ids are checked after the mutex is released, so the slow process
                        // queries do not hold it.
                        if (reported != null)
                            profileeProcessId = FindIfReported(reported);
                    }
                }
            }
            return profileeProcessId;
        }

        /// <summary>
        /// For each reported id, reads the process's application user model id into a
        /// 1024-character stack buffer and compares it, after removing NUL characters, with the
        /// activation manager's AppUserModelId. Returns the first matching id, or 0 if none
        /// matches; a process that cannot be opened or queried is logged and skipped.
        /// </summary>
        unsafe private int FindIfReported(int[] reported)
        {
            var appPkg = 0;
            const int localBufLen = 1024;
            var localBuf = stackalloc char[localBufLen];
            for (int i = 0; i < reported.Length; i++)
            {
                try
                {
                    using (var process = Process.GetProcessById(reported[i]))
                    {
                        var localBufferLength = localBufLen;
                        int result = GetApplicationUserModelId(process.Handle, ref localBufferLength, new IntPtr(localBuf));
                        if (result == 0)
                        {
                            // The returned length counts the terminating null, which TrimString
                            // then removes before the comparison.
                            var reportedId = new string(localBuf, 0, localBufferLength);
                            var trimmedId = TrimString(reportedId);
                            if (trimmedId == appMan.AppUserModelId)
                            {
                                appPkg = reported[i];
                                break;
                            }
                        }
                        else
                        {
                            DebugConsole.OutputDebugString(string.Format("JTCS: GetApplicationUserModelId({0}) {1}",
                                reported[i], result));
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
                }
                if (appPkg != 0)
                    break;
            }
            return appPkg;
        }

        /// <summary>
        /// Removes every NUL character, not only trailing ones; null and empty strings are returned
        /// as they are.
        /// </summary>
        string TrimString(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            return s.Replace("\0", string.Empty);
        }

        /// <summary>
        /// Removes the fixed registration from either registry view without reflection.
        /// </summary>
        public static void UnregisterFunction(bool is64Bit)
        {
            UnregisterFunction(ProgId, CLSID_WCFCommandServer, LIBID_CommandServer, is64Bit);
        }

        /// <summary>
        /// Same as registering by type: ids come from the type's attributes and the view follows
        /// the current process's pointer size.
        /// </summary>
        public static void UnregisterFunction(Type t)
        {
            var progId = GetProgId(t);
            var guid = GetTypeGuid(t);
            var libguid = GetTypeLibGuid(t);
            bool is64Bit = IntPtr.Size == 8;
            UnregisterFunction(progId, guid, libguid, is64Bit);
        }

        /// <summary>
        /// Deletes each top-level tree written by registration on its own; ArgumentException for a
        /// missing key and IOException are ignored, so a partial registration can still be removed
        /// and calling this again does not fail.
        /// </summary>
        public static void UnregisterFunction(string progId, string typeGuid, string typeLibGuid, bool register64Bit)
        {
            using (RegistryKey classesRoot = OpenClassesRoot(register64Bit))
            {

                try
                {
                    classesRoot.DeleteSubKeyTree(string.Format(@"TypeLib\{0}", typeLibGuid));
                }
                catch (ArgumentException) { }
                catch (IOException) { }

                foreach (DictionaryEntry entry in ProfilerInterfaces)
                {
                    try
                    {
                        classesRoot.DeleteSubKeyTree(string.Format(@"Interface\{0}", entry.Value));
                    }
                    catch (ArgumentException) { }
                    catch (IOException) { }
                }

                try
                {
                    // This tree also holds the LaunchPermission value written by
                    // SetDcomPermissions.
                    classesRoot.DeleteSubKeyTree(string.Format(@"AppID\{0}", typeGuid));
                }
                catch (ArgumentException) { }
                catch (IOException) { }

                try
                {
                    classesRoot.DeleteSubKeyTree(string.Format(@"CLSID\{0}", typeGuid));
                }
                catch (ArgumentException) { }
                catch (IOException) { }

                try
                {
                    classesRoot.DeleteSubKeyTree(progId);
                }
                catch (ArgumentException) { }
                catch (IOException) { }
            }
        }
    }
}
