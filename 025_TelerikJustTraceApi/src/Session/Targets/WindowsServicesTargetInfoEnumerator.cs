/*
 * Lists local Windows services as profiling targets by combining service-manager data with the
 * list of running managed processes. GetWindowsServices takes both snapshots under a lock, builds
 * one WindowsServiceTargetInfo per service, and drops services whose info could not be built.
 * CreateTargetInfo fills in managed-process details by matching process ids. Without a match, it
 * falls back to inspecting the service's image file, and those inspection results are cached per
 * path in a static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using Telerik.JustTrace.Api.Targets.RuntimeProfiling;
using Telerik.JustTrace.Api.Utilities;

namespace Telerik.JustTrace.Api.Session.Targets
{
    public class WindowsServicesTargetInfoEnumerator : IWindowsServicesTargetInfoEnumerator, ITargetInfoEnumerator
    {
        /// <summary>
        /// HRESULT of the BadImageFormatException raised for an assembly built for a newer runtime
        /// than the one loaded; IsClrImage treats that case as managed.
        /// </summary>
        private const int COR_E_NEWER_RUNTIME = unchecked((int)0x8013101B);
        readonly LocalTargetInfoEnumerator helperEnumerator = new LocalTargetInfoEnumerator();
        readonly object syncObject = new object();

        public IList<ExistingTargetInfo> GetRunningProcesses(TargetEnumerationFlags flags = 0)
        {
            return helperEnumerator.GetRunningProcesses(flags);
        }

        public List<WindowsServiceTargetInfo> GetWindowsServices()
        {
            var result = new List<WindowsServiceTargetInfo>();
            IEnumerable<ServiceController> services;
            IList<ExistingTargetInfo> managedProcesses;

            // Sometimes, the following two methods returned an access denied exception
            // Therefore, we are using a SYNC OBJECT here - to work around 

            lock (syncObject)
            {
                services = ServiceController.GetServices();
                managedProcesses = GetRunningProcesses(TargetEnumerationFlags.None);
                foreach (var service in services)
                {
                    var targetInfo = CreateTargetInfo(service, managedProcesses);
                    if (targetInfo != null) result.Add(targetInfo);
                    // Each controller is disposed right after its target info has been built.
                    service.Dispose();
                }
            }
            

            return result;
        }

        private WindowsServiceTargetInfo CreateTargetInfo(ServiceController service, IEnumerable<ExistingTargetInfo> managedProcesses)
        {
            try
            {
                var processId = WindowsServiceHelper.GetProcessId(service);
                AttachedSessionInfo attachedSession = null;
                // A process id of zero skips the attached-session lookup, leaving SessionId as
                // Guid.Empty.
                if (processId != 0)
                {
                    attachedSession = ClrHelper.GetAttachedSessionInfo(processId);
                }
                var info = new WindowsServiceTargetInfo
                {
                    Machine = MachineInfo.LocalMachine,
                    ServiceName = service.ServiceName,
                    FriendlyServiceName = service.DisplayName,
                    Status = service.Status,
                    SecurityAccount = WindowsServiceHelper.SecurityAccount(service),
                    ProcessId = processId,
                    SessionId = attachedSession == null ? Guid.Empty : new Guid(attachedSession.SessionId),
                    ImagePath = WindowsServiceHelper.GetImage(service)
                };
                // A managed process with the same id supplies the name, window title, CLR
                // versions, type and current profiler. Without a match, a service whose image is
                // recognized as an assembly is still marked managed, with an unknown CLR version.
                var managedProcess = managedProcesses.FirstOrDefault(p => p.ProcessId == processId);
                if (managedProcess != null)
                {
                    info.ProcessName = managedProcess.ProcessName;
                    info.WindowTitle = managedProcess.WindowTitle;
                    info.ClrVersions = managedProcess.ClrVersions;
                    info.ProcessType = managedProcess.ProcessType;
                    info.CurrentProfiler = managedProcess.CurrentProfiler;
                }
                else if (IsClrImage(info.ImagePath)) info.ClrVersions = new string[] { ExistingTargetInfo.CLRVersionUnknown };
                return info;
            }
            catch
            {
                // Any failure while querying one service yields null, which GetWindowsServices
                // skips, so the rest of the listing continues.
                return null;
            }
        }

        private static readonly Dictionary<string, bool> isClrImageCache = new Dictionary<string, bool>();

        private static bool IsClrImage(string fileName)
        {
            bool result;
            // Results are cached by exact path string, negative ones included. Only the two
            // handled exception types produce a cached result; any other exception propagates
            // uncached and makes CreateTargetInfo return null.
            if (isClrImageCache.TryGetValue(fileName, out result)) return result;
            try
            { 
                System.Reflection.AssemblyName.GetAssemblyName(fileName);
                result = true;
            }
            catch (BadImageFormatException ex) 
            { 
                // A file that is an assembly for a newer runtime still counts as managed; any
                // other bad image, such as a native executable, does not.
                result = GetHresult(ex) == COR_E_NEWER_RUNTIME; 
            }
            catch (System.IO.FileNotFoundException) 
            { 
                result = false; 
            }
            isClrImageCache[fileName] = result;
            return result;
        }

        private static int GetHresult(BadImageFormatException ex)
        {
            // .NET 3.5 does not provide a direct accessor for HResult
            var hresultProperty = typeof(BadImageFormatException).GetProperty("HResult",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            int hresult = (int)hresultProperty.GetValue(ex, null);
            return hresult;
        }
    }
}
