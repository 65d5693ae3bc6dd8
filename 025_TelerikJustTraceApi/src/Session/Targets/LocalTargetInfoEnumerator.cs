/*
 * Lists local processes that can be offered as profiling targets, each as an ExistingTargetInfo.
 * Flags pass through to ClrHelper to limit enumeration to the current session or to leave out .NET
 * 2 runtimes. OnlyNative inverts the result to every running process that was not found as
 * managed. Each candidate goes through CreateTargetInfo, which drops exited processes, the current
 * process and names on the skip list. It also drops processes with a single CLR 2.0 runtime unless
 * a session is attached. The managed process list is disposed before returning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Telerik.JustTrace.Api.Extensions;
using Telerik.JustTrace.Api.Targets.RuntimeProfiling;

namespace Telerik.JustTrace.Api.Session.Targets
{
    public class LocalTargetInfoEnumerator : ITargetInfoEnumerator
    {
        /// <summary>
        /// Fetched on first use and then reused to exclude the enumerating process itself.
        /// </summary>
        private static Process currentProcess;
        /// <summary>
        /// Serializes the ClrHelper enumeration across calls on this instance; the filtering runs
        /// outside the lock.
        /// </summary>
        private readonly object syncObject = new object();
        
        /// <summary>
        /// Processes that are for sure not interesting for us to profile. 
        /// </summary>
        private static readonly List<string> processesToSkip = new List<string>
                                                                   {
                                                                       "JustTraceCommandServer"
                                                                   };

        public IList<ExistingTargetInfo> GetRunningProcesses(TargetEnumerationFlags flags = TargetEnumerationFlags.None)
        {            
            var targetInfos = new List<ExistingTargetInfo>();
            IList<ManagedProcess> managedProcesses;

            lock (this.syncObject)
            {               
                managedProcesses = ClrHelper.GetManagedProcesses(flags.HasFlag(TargetEnumerationFlags.OnlyCurrentSession), includeNet2: !flags.HasFlag(TargetEnumerationFlags.OmitNet2));
            }

            if (!flags.HasFlag(TargetEnumerationFlags.OnlyNative))
            {
                foreach (var managed in managedProcesses)
                {
                    var targetInfo = CreateTargetInfo(managed);

                    if (targetInfo != null)
                    {
                        targetInfos.Add(targetInfo);
                    }
                }
            }
            else
            {
                var processes = Process.GetProcesses();
                var pids = new HashSet<int>(managedProcesses.Select(p => p.Id));
                foreach (var process in processes)
                {
                    if (pids.Contains(process.Id))
                    {
                        continue;
                    }

                    // Native candidates carry an empty CLR version list, which IsClrVersionCorrect
                    // accepts.
                    var targetInfo = CreateTargetInfo(new ManagedProcess(process, new string[0]));

                    if (targetInfo != null)
                    {
                        targetInfos.Add(targetInfo);
                    }

                    // Disposed once its info is built; the info holds only values copied from the
                    // process.
                    process.Dispose();
                }
            }
          
            // free up resources
            foreach (var managed in managedProcesses)
            {
                // Done in both branches, after all target infos are built from these processes.
                managed.Dispose();
            }

            return targetInfos;
        }

        private static string GetProcessBitness(Process process)
        {
            try
            {
                // The result is x64 only on 64-bit Windows for a process not running under WoW64;
                // otherwise it is x86.
                return ClrHelper.Is64BitWindows && !process.IsWow64Process() ? "x64" : "x86";
            }
            catch (InvalidOperationException)
            {
                // Null makes CreateTargetInfo(Process) skip this process.
                return null;
            }
        }

        private static ExistingTargetInfo CreateTargetInfo(ManagedProcess process)
        {
            try
            {
                if (process.Process.HasExited)
                {
                    return null;
                }

                if (currentProcess == null)
                {
                    currentProcess = Process.GetCurrentProcess();
                }

                // ProcessName carries no extension, and List.Contains compares strings ordinally,
                // so a skip-list entry must match exactly.
                if (process.Process.Id == currentProcess.Id || processesToSkip.Contains(process.Process.ProcessName))
                {
                    return null;
                }

                var session = ClrHelper.GetAttachedSessionInfo(process.Id);

                // An attached session makes the process eligible whatever its CLR version.
                bool isAppSupportedForProfiling = session != null || IsClrVersionCorrect(process);

                if (!isAppSupportedForProfiling)
                {
                    return null;
                }

                var targetInfo = CreateTargetInfo(process.Process);

                if (targetInfo == null)
                {
                    return null;
                }

                // The runtime versions are copied into a fresh array rather than sharing the
                // ManagedProcess's array.
                targetInfo.ClrVersions = new string[process.ClrVersions.Length];
                Array.Copy(process.ClrVersions, targetInfo.ClrVersions, targetInfo.ClrVersions.Length);

                return targetInfo;
            }
            catch
            {
                // Any exception drops this process from the result instead of failing the whole
                // enumeration.
                return null;
            }
        }

        /// <summary>
        /// Doesn't check if the process is CLR 2.0 Application.
        /// </summary>
        /// <param name="process">Process that is not null</param>
        /// <returns><c>ExistingTargetInfo</c> or null</returns>
        public static ExistingTargetInfo CreateTargetInfo(Process process)
        {
            var processBitness = GetProcessBitness(process);
            if (processBitness == null)
            {
                return null;
            }

            // Without an attached session, CurrentProfiler is empty and SessionId is Guid.Empty.
            var session = ClrHelper.GetAttachedSessionInfo(process.Id);

            return new ExistingTargetInfo
                       {
                           Machine = MachineInfo.LocalMachine,
                           ProcessId = process.Id,
                           ProcessName = process.ProcessName,
                           ProcessOwner = process.Owner(),
                           WindowTitle = process.MainWindowTitle,
                           ProcessType = processBitness,
                           CurrentProfiler = session == null ? string.Empty : session.ProfilerId,
                           SessionId = session == null ? Guid.Empty : new Guid(session.SessionId)
                       };
        }

        private static bool IsClrVersionCorrect(ManagedProcess process)
        {
            // Returns true unless the process reports exactly one runtime that starts with v2.0.
            // ["v2.0.50727"] gives false; ["v2.0.50727", "v4.0.30319"] and an empty list give
            // true.
            return (process.ClrVersions.Length != 1) || !process.ClrVersions[0].StartsWith("v2.0");
        }
    }
}
