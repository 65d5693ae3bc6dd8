/*
 * Finds processes that host a CLR, and reads environment variables out of other processes' memory.
 * GetManagedProcesses lists the section objects in the \BaseNamedObjects directory and keeps those
 * named with the CLR IPC block prefix. It then matches the process id at the end of each name
 * against the running processes. GetProcessEnvironmentVariables picks a 64-bit or 32-bit reader,
 * and each reader follows the target's PEB to its process parameters and then to the environment
 * block; EnvironmentBlockToStringsArray reads that block page by page and GetValuesOfEnvVariables
 * searches it. GetAttachedSessionInfo and GetProcessEnvironmentVariable build on this reader,
 * parent lookup goes through WMI, and the static constructor caches the current session id and the
 * OS bitness first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections;
using Telerik.JustTrace.Api.Session.Targets;
using Telerik.JustTrace.Util;
using Microsoft.Win32.SafeHandles;
using Telerik.JustTrace.Api.Interop;
using System.Text;
using System.Management;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Interop.CLR;
using Telerik.JustTrace.Api.Extensions;
using System.Diagnostics;
using Telerik.JustTrace.Api.Session;


namespace Telerik.JustTrace.Api.Targets.RuntimeProfiling
{
    /// <summary>
    /// Helper class for CLR and process queries.
    /// </summary>
    public static class ClrHelper
    {
        /// <summary>
        /// True when this process is 64-bit, or when it is a 32-bit process running under WOW64; it
        /// is set once by the static constructor and exposed through Is64BitWindows.
        /// </summary>
        static readonly bool is64BitWindows;
        /// <summary>
        /// Session of the current process; GetManagedProcesses compares against it when asked for
        /// current-session processes only.
        /// </summary>
        static readonly int currentSessionId;
        
        #region Infrustructure
        static ClrHelper()
        {
            using (var current = Process.GetCurrentProcess())
            {
                currentSessionId = Process.GetCurrentProcess().SessionId;
                // An 8-byte pointer means this process is 64-bit, so the OS must be 64-bit too. A
                // 32-bit process is on 64-bit Windows only when it runs under WOW64.
                if (IntPtr.Size == SizeConstants.UInt64Size)
                {
                    is64BitWindows = true;
                }
                else
                {
                    is64BitWindows = current.IsWow64Process();
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets the installed CLR-s on a machine.
        /// </summary>
        /// <returns>List of installed CLR-s</returns>
        public static string[] GetInstalledClrVersions()
        {
            // Each subkey name under NDP is an installed framework version. When the key is
            // absent, OpenSubKey returns null and the next line throws a NullReferenceException
            // instead of yielding an empty array.
            using (var ndpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP"))
            {
                string[] result = ndpKey.GetSubKeyNames();
                return result;
            }
        }



        /// <summary>
        /// Get Attached to session information.
        /// </summary>
        /// <param name="processId">pid of the profiled process.</param>
        /// <returns>Session info object with profiler name attached.</returns>
        public static AttachedSessionInfo GetAttachedSessionInfo(int processId)
        {
            AttachedSessionInfo result = null;

            try
            {
                // The order of these keys fixes the indexes read below: 0 is the target's process
                // id, 1 the profiler and 2 the session id.
                var vars = new string[]
                    {
                        SessionConfiguration.JustTraceProcessIdKey,
                        SessionConfiguration.JustTraceProfilerKey,
                        SessionConfiguration.ProfilingSessionIdKey,
                    };
                var values = GetProcessEnvironmentVariables(processId, vars);


                // The session counts as attached only when the id stored in the target's own
                // environment equals processId. A child that inherited the block from a profiled
                // parent carries the parent's id and is rejected. For processId 1234 the first
                // value must be exactly "1234"; an absent variable reads as null and fails the
                // test.
                if (values != null &&
                    values.Length == vars.Length &&
                    values[0] == processId.ToString())
                {
                    result = new AttachedSessionInfo(values[1], values[2]);
                }
            }
            catch
            {
                // Any failure while reading the other process yields null, the same result as a
                // process that is not attached.
                result = null;
            }

            return result;
        }


        /// <summary>
        /// Gets the child processes of a specified process ID.
        /// </summary>
        /// <param name="processId">Id of a parent process</param>
        /// <returns></returns>
        public static Process[] GetChildProcesses(int processId)
        {
            List<Process> matchingProcesses = new List<Process>();
            // Every running process costs one WMI query through GetParentProcess, so the run time
            // grows with the process count.
            Process[] allProcesses = Process.GetProcesses();
            for (int i = 0; i < allProcesses.Length; i++)
            {
                // Matching Process objects are returned open and become the caller's to close; the
                // rest are closed here.
                if (GetParentProcess(allProcesses[i].Id) == processId)
                {
                    matchingProcesses.Add(allProcesses[i]);
                }
                else
                {
                    allProcesses[i].Close();
                }
            }
            return matchingProcesses.ToArray();
        }


        #region reflection

        /// <summary>
        /// Gets the child processes.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="nameTemplate">The child process name template.</param>
        /// <returns></returns>
        public static Process[] GetChildProcesses(int processId, string[] nameTemplate)
        {            
            List<Process> matchingProcesses = new List<Process>();
            // Each template goes to GetProcessesByName, which matches the name without its ".exe"
            // extension. A template repeated in the array adds the same processes twice, and both
            // copies survive the parent filter.
            foreach (string template in nameTemplate)
            {   
                matchingProcesses.AddRange(Process.GetProcessesByName(template));
            }

            List<Process> retVal = new List<Process>();
            foreach (Process t in matchingProcesses)
            {
                if (GetParentProcess(t.Id) == processId)
                {
                    retVal.Add(t);
                }
                else
                {
                    t.Close();
                }
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Gets the parent process id of the specified process
        /// </summary>
        /// <param name="processId">pid of the process</param>
        /// <returns>parent process pid</returns>
        public static int GetParentProcess(int processId)
        {
            int parentPid = -1;

            try
            {
                // Binds a WMI Win32_Process object by its handle key, which holds the process id,
                // for example win32_process.handle='1234'. Get() then fetches its properties.
                using (var mo = new ManagementObject("win32_process.handle='" + processId.ToString() + "'"))
                {
                    mo.Get();
                    parentPid = Convert.ToInt32(mo["ParentProcessId"]);
                }
            }
            catch (Exception)
            {
            }

            // Stays -1 when the WMI lookup throws for any reason, such as a process that has
            // already exited. Because -1 never equals a real process id, the callers above then
            // drop that process.
            return parentPid;
        }


        #endregion reflection

        #region other





        /// <summary>
        /// Check if the currently installed CLR versions catches your requirements.
        /// </summary>
        /// <param name="foundClrV4">found CLRV4 true/false.</param>
        /// <returns></returns>
        static bool TryGetFoundClrV4(out bool foundClrV4)
        {
            string[] installedCLRVersions = ClrHelper.GetInstalledClrVersions();
            bool foundClrV2 = installedCLRVersions.Any(
                    clr => clr.StartsWith(ExistingTargetInfo.CLRVersion2));
            foundClrV4 = installedCLRVersions.Any(
                    clr => clr.StartsWith(ExistingTargetInfo.CLRVersion4));

            // Returns true when either prefix is installed. foundClrV4 reports the v4 match alone,
            // so a machine with only CLR 2 yields true with foundClrV4 false.
            if (!foundClrV2 && !foundClrV4)
            {
                return false;
            }
           
            return true;
        }

        #endregion

        #region Get Manageded processes

        /// <summary>
        /// Delegate shape for a native export that takes a process id and returns, through out
        /// parameters, a handle array, a string array and one array length.
        /// </summary>
        private delegate int FuncPtrEnumerateCLRs(uint debuggeePID, out IntPtr ppHandleArrayOut, out IntPtr ppStringArrayOut, out uint pdwArrayLengthOut);

        /// <summary>
        /// Returns list of process that host the debuggee pid clr version.
        /// </summary>
        /// <param name="includeOnlyCurrentSession">If true current session CLR-s only are included.</param>
        /// <param name="includeNet2">Include Net20 and net35</param>
        public static IList<ManagedProcess> GetManagedProcesses(bool includeOnlyCurrentSession, bool includeNet2)
        {
            ILogger logger = LoggerFactory.Get();
            List<ManagedProcess> retVal = new List<ManagedProcess>();
            SafeFileHandle safeHandle = null;
            List<string> memoryObjects = new List<string>();
            try
            {
                // open the named object directory
                NativeMethods.OBJECT_ATTRIBUTES objectAttributes = new NativeMethods.OBJECT_ATTRIBUTES(@"\BaseNamedObjects", 0);
                // Opens the object manager's \BaseNamedObjects directory with DIRECTORY_QUERY
                // access only. A negative NTSTATUS skips the listing and leaves memoryObjects
                // empty, so no process is reported as managed.
                int result = NativeMethods.NtOpenDirectoryObject(out safeHandle, 0x0001 /* DIRECTORY_QUERY */, ref objectAttributes);
                if (result >= 0)
                {
                    // query object listing
                    const int bufferSize = 1024;
                    // The 1 KB buffer holds one entry per call because returnSingleEntry is true.
                    // restartScan is true only on the first call, while context is still 0, and
                    // each call advances context to the next entry.
                    IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
                    uint context = 0;
                    while (true)
                    {
                        uint dummy;
                        result = NativeMethods.NtQueryDirectoryObject(safeHandle, buffer, bufferSize, true, context == 0, ref context, out dummy);
                        // A negative status ends the loop. Running out of entries returns
                        // STATUS_NO_MORE_ENTRIES, whose high bit makes it negative, so this is
                        // also the normal exit.
                        if (result < 0)
                        {
                            Marshal.FreeHGlobal(buffer);
                            break;
                        }

                        // The entry's name and type are turned into managed strings in this
                        // iteration, before the next query reuses the same buffer.
                        NativeMethods.OBJECT_DIRECTORY_INFORMATION answer = (NativeMethods.OBJECT_DIRECTORY_INFORMATION)Marshal.PtrToStructure(buffer, typeof(NativeMethods.OBJECT_DIRECTORY_INFORMATION));
                        if (Convert.ToString(answer.TypeName) == "Section")
                        {
                            string sectionName = answer.Name.ToString();
                            // A section named like Cor_Private_IPCBlock_v4_1234 is taken as a CLR
                            // 4 host whose process id is the trailing number.
                            if (sectionName.StartsWith("Cor_Private_IPCBlock_v4_"))
                            {
                                memoryObjects.Add(sectionName);
                            }

                            // The older prefix also matches every v4 name, so with includeNet2 a
                            // v4 section is added twice. The list is only searched with Contains,
                            // so the duplicate changes no result.
                            if (includeNet2)
                            {
                                if (sectionName.StartsWith("Cor_Private_IPCBlock_"))
                                {
                                    memoryObjects.Add(sectionName);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (safeHandle != null)
                {
                    safeHandle.Dispose();
                }
            }

            // Each Process from this enumeration is either handed to a ManagedProcess, which owns
            // and disposes it, or closed below.
            Process[] procs = Process.GetProcesses();
            foreach (Process proc in procs)
            {
                bool found = false;

                // Skips the Idle (0) and System (4) pseudo-processes.
                if (proc.Id == 0 || proc.Id == 4)
                {
                    continue;
                }

                // With includeOnlyCurrentSession false every session passes. Otherwise only
                // processes in this process's session are checked, and the rest are closed.
                if (includeOnlyCurrentSession == false || proc.SessionId == currentSessionId)
                {
                    try
                    {
                        // For process 1234 the lookup key is Cor_Private_IPCBlock_v4_1234. The v4
                        // name is checked first, so a process that has both sections is reported
                        // once, as CLR 4.
                        if (memoryObjects.Contains(string.Format("Cor_Private_IPCBlock_v4_{0}", proc.Id)))
                        {
                            retVal.Add(new ManagedProcess(proc, new string[] {ExistingTargetInfo.CLRVersion4 }));
                            found = true;
                        }
                        else
                        {
                            if (includeNet2)
                            { 
                                // Reached only without a v4 section; for example,
                                // Cor_Private_IPCBlock_1234 with includeNet2 true gives a CLR 2
                                // entry.
                                if (memoryObjects.Contains(string.Format("Cor_Private_IPCBlock_{0}", proc.Id)))
                                {
                                    retVal.Add(new ManagedProcess(proc, new string[] { ExistingTargetInfo.CLRVersion2 }));
                                    found = true;
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // The error is logged, and the process, left unfound, is closed below.
                        logger.Write(null, ex.ToString(), LogEntryType.Error, 0, 0);
                    }
                }

                // Only processes kept in retVal stay open, and the caller owns them through the
                // returned ManagedProcess objects.
                if (!found)
                {
                    proc.Close();
                }
            }

            return retVal;
        }

        #endregion

        #region Environment variables 

        #region B64B32 process operations

        /// <summary>
        /// Gets a value indicating whether this instance is64 bit windows.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is64 bit windows; otherwise, <c>false</c>.
        /// </value>
        public static bool Is64BitWindows
        {
            get { return is64BitWindows; }
        }


        /// <summary>
        /// Gets process environment variable.
        /// </summary>
        /// <param name="processId">The process id</param>
        /// <param name="varName">The environment variable name.</param>
        /// <returns>Returns null in case of error</returns>
        public static string GetProcessEnvironmentVariable(int processId, string varName)
        {
            string result = null;

            // Scans all processes only to see whether processId still exists, closing every other
            // Process object on the way.
            Process[] ps = Process.GetProcesses();
            Process proc = null;
            foreach (Process p in ps)
            {
                if (p.Id == processId)
                {
                    proc = p;
                }
                else
                {
                    p.Close();
                }
            }

            {
                // process exited?
                if (proc == null)
                {
                    // A missing process yields an empty string, while a failed read below yields
                    // null, so callers can tell the two apart.
                    result = string.Empty;
                }
                else
                {
                    string[] varNames = new string[] {varName};
                    // The batch reader opens the process again by id, and a variable that is
                    // absent comes back as a null value.
                    string[] values = GetProcessEnvironmentVariables(processId, varNames);
                    if (values != null && values.Length == varNames.Length)
                    {
                        result = values[0];
                    }
                }
            }

            return result;
        }

        #endregion

        static string[] EnvironmentBlockToStringsArray(IntPtr hProcess, IntPtr nextPageStart)
        {
            // One page-sized buffer serves every read.
            IntPtr bytes = Marshal.AllocHGlobal(Environment.SystemPageSize);
            // The first read stops at the end of the page that holds the start address, so it
            // never touches the next page, which may be unmapped. With 4096-byte pages and a start
            // at offset 0xA30 (2608) in its page, the first read covers 1488 bytes.
            IntPtr bytesToRead = (IntPtr)(Environment.SystemPageSize - (nextPageStart.ToInt64() % Environment.SystemPageSize));

            try
            {
                unsafe
                {
                    StringBuilder sb = new StringBuilder(Environment.SystemPageSize);
                    bool done = false;

                    // read enough pages of memory to get the uni-code string plus "\0\0"
                    while (true)
                    {
                        IntPtr bytesRead = IntPtr.Zero;
                        // A failed read ends the loop and returns whatever was gathered so far,
                        // which may be a truncated block.
                        bool ret = NativeMethods.ReadProcessMemory(hProcess, nextPageStart, bytes, bytesToRead, out bytesRead);
                        if (ret == false)
                        {
                            break;
                        }

                        char* c = (char*)(void*)bytes;
                        bool found0 = false;
                        // The bytes are read as UTF-16 chars. Single nulls are kept as separators,
                        // and the scan stops at a null that follows a null. For "A=1\0B=2\0\0" the
                        // builder ends as "A=1\0B=2\0".
                        for (int i = 0; i < (int)bytesToRead / sizeof(char); i++)
                        {
                            if (*c == '\0')
                            {
                                if (found0)
                                {
                                    done = true;
                                    break;
                                }
                            }
                            sb.Append(*c);
                            found0 = *c == '\0';
                            c++;
                        }

                        if (done)
                        {
                            break;
                        }

                        // Later reads start at the next page boundary and cover a whole page.
                        nextPageStart = IntPtr.Add(nextPageStart, (int)bytesToRead);
                        bytesToRead = (IntPtr)Environment.SystemPageSize;
                    }

                    // Splitting on nulls with empty entries removed turns "A=1\0B=2\0" into
                    // ["A=1", "B=2"].
                    string[] envblock = sb.ToString().Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    return envblock;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(bytes);
            }
        }

        static string[] GetValuesOfEnvVariables(string[] envBlock, string[] varNames)
        {
            // One slot per requested name, in the same order; names not found stay null.
            string[] result = new string[varNames.Length];

            foreach (string pair in envBlock)
            {
                try
                {
                    // Scanning stops at the first empty or "="-less entry, and any entries after
                    // it are ignored.
                    if (String.IsNullOrEmpty(pair) || !pair.Contains('='))
                    {
                        break;
                    }
                }
                catch (System.Exception)
                {
                    break;
                }

                // Only entries that split into exactly two parts count. "PATH=x" gives PATH and x,
                // but "A=b=c" and entries like "=C:=C:\dir" split into three parts and are
                // skipped.
                string[] pairArray = pair.Split('=');
                if (pairArray != null && pairArray.Length == 2)
                {
                    for (int i = 0; i < varNames.Length; i++)
                    {
                        // Names compare case-insensitively, and if the block holds a name twice,
                        // the later entry wins.
                        if (string.Compare(varNames[i], pairArray[0], true) == 0)
                        {
                            result[i] = pairArray[1];
                        }
                    }
                }
            }

            return result;
        }

        static string[] GetProcessEnvironmentVariables_x64(Process proc, string[] varNames)
        {
            string[] retVal = null;

            // VMRead and QueryInformation are the rights that ReadProcessMemory and
            // NtQueryInformationProcess need. The SafeWaitHandle owns the raw handle, so leaving
            // the using block closes it, including by an early return.
            IntPtr handle = NativeMethods.OpenProcess(
                NativeMethods.ProcessAccessFlags.VMRead | NativeMethods.ProcessAccessFlags.QueryInformation, false, proc.Id);
            using (new SafeWaitHandle(handle, true))
            {
                IntPtr size = new IntPtr(Marshal.SizeOf(typeof(NativeMethods.PROCESS_BASIC_INFORMATION)));
                NativeMethods.PROCESS_BASIC_INFORMATION pbi = new NativeMethods.PROCESS_BASIC_INFORMATION();
                uint retLen = 0;
                IntPtr status = IntPtr.Zero;
                // Basic information gives the address of the target's PEB. From there the code
                // follows the PEB to ProcessParameters and then to the environment block, reading
                // each one from the target's memory.
                status = NativeMethods.NtQueryInformationProcess(handle, NativeMethods.PROCESSINFOCLASS.ProcessBasicInformation, ref pbi, (uint)size, out retLen);

                // Any nonzero NTSTATUS is treated as failure and gives null.
                if (status != IntPtr.Zero)
                {
                    return retVal;
                }

                size = (IntPtr)Marshal.SizeOf(typeof(NativeMethods.PEB_x64));
                // The PEB is read into unmanaged memory first and then copied into a local struct
                // through its address; the size comes from that struct's marshaled size.
                IntPtr peb = Marshal.AllocHGlobal((int)size);
                IntPtr dwReadSize = IntPtr.Zero;
                bool isok = NativeMethods.ReadProcessMemory(handle, pbi.PebBaseAddress, peb, size, out dwReadSize);
                if (!isok)
                {
                    return retVal;
                }

                NativeMethods.PEB_x64 pebData = new NativeMethods.PEB_x64();
                unsafe
                {
                    // ReSharper disable EmptyGeneralCatchClause
                    try
                    {
                        IntPtr dest = new IntPtr(&pebData);
                        NativeMethods.CopyMemory(dest, peb, size);
                    }
                    catch
                    {
                    }
                    // ReSharper restore EmptyGeneralCatchClause
                }

                Marshal.FreeHGlobal(peb);
                size = (IntPtr)Marshal.SizeOf(typeof(NativeMethods.RTL_USER_PROCESS_PARAMETERS_x64));
                peb = Marshal.AllocHGlobal((int)size);
                // ProcessParameters is an address inside the target, so this is a second
                // cross-process read, this time of the RTL_USER_PROCESS_PARAMETERS layout.
                isok = NativeMethods.ReadProcessMemory(handle, pebData.ProcessParameters, peb, size, out dwReadSize);
                if (!isok)
                {
                    Marshal.FreeHGlobal(peb);
                    return retVal;
                }

                NativeMethods.RTL_USER_PROCESS_PARAMETERS_x64 ppmStruct = new NativeMethods.RTL_USER_PROCESS_PARAMETERS_x64();
                unsafe
                {
                    // ReSharper disable EmptyGeneralCatchClause
                    try
                    {
                        IntPtr dest = new IntPtr(&ppmStruct);
                        NativeMethods.CopyMemory(dest, peb, size);
                    }
                    catch
                    {
                    }
                    // ReSharper restore EmptyGeneralCatchClause
                }

                Marshal.FreeHGlobal(peb);

                // env holds the environment block's address in the target, and the same handle is
                // reused to read it.
                string[] envBlock = EnvironmentBlockToStringsArray(handle, ppmStruct.env);
                return GetValuesOfEnvVariables(envBlock, varNames);
            }
        }

        static string[] GetProcessEnvironmentVariables_x86(Process proc, string[] varNames)
        {
            string[] retVal = null;

            IntPtr handle = NativeMethods.OpenProcess(
                NativeMethods.ProcessAccessFlags.VMRead | NativeMethods.ProcessAccessFlags.QueryInformation, false, proc.Id);
            using (new SafeWaitHandle(handle, true))
            {
                uint retLen = 0;
                IntPtr size = IntPtr.Zero;
                IntPtr peb = IntPtr.Zero;
                IntPtr nativePEB = IntPtr.Zero;
                bool isok = false;
                IntPtr dwReadSize = IntPtr.Zero;
                NativeMethods.PEB_x86 pebData = new NativeMethods.PEB_x86();

                // This method serves a 32-bit caller and any WOW64 target. A target not under
                // WOW64 gets its PEB address from basic information, as in the 64-bit reader but
                // with 32-bit layouts.
                if (!proc.IsWow64Process())
                {
                    // 32b o32b
                    size = (IntPtr)Marshal.SizeOf(typeof(NativeMethods.PROCESS_BASIC_INFORMATION));
                    NativeMethods.PROCESS_BASIC_INFORMATION pbi = new NativeMethods.PROCESS_BASIC_INFORMATION();

                    // peb briefly holds the NTSTATUS here, and a nonzero value means failure.
                    peb = NativeMethods.NtQueryInformationProcess(handle, NativeMethods.PROCESSINFOCLASS.ProcessBasicInformation, ref pbi, (uint)size, out retLen);
                    if (peb != IntPtr.Zero)
                    {
                        return retVal;
                    }

                    size = (IntPtr)Marshal.SizeOf(typeof(NativeMethods.PEB_x86));
                    nativePEB = Marshal.AllocHGlobal((int)size);
                    dwReadSize = IntPtr.Zero;
                    isok = NativeMethods.ReadProcessMemory(handle, pbi.PebBaseAddress, nativePEB, size, out dwReadSize);
                    if (!isok)
                    {
                        return retVal;
                    }

                    // This PtrToStructure overload fills an existing object in place, which works
                    // only when PEB_x86 is a class; a struct here would be boxed and rejected.
                    Marshal.PtrToStructure(nativePEB, pebData);
                    Marshal.FreeHGlobal(nativePEB);
                }
                else
                {
                    // b64 o32b
                    IntPtr tmp1;
                    IntPtr tmp2;
                    // For a WOW64 process, ProcessWow64Information returns the address of its
                    // 32-bit PEB, which the read below uses directly.
                    NativeMethods.NtQueryInformationProcessWOW(handle, NativeMethods.PROCESSINFOCLASS.ProcessWow64Information, out tmp1, IntPtr.Size, out retLen);
                    size = (IntPtr)Marshal.SizeOf(typeof(NativeMethods.PEB_x86));
                    tmp2 = (IntPtr)Marshal.AllocHGlobal(size);
                    dwReadSize = IntPtr.Zero;
                    isok = NativeMethods.ReadProcessMemory(handle, tmp1, tmp2, size, out dwReadSize);
                    if (!isok)
                    {
                        return retVal;
                    }

                    Marshal.PtrToStructure(tmp2, pebData);
                    Marshal.FreeHGlobal(tmp2);
                }

                size = (IntPtr)Marshal.SizeOf(typeof(NativeMethods.RTL_USER_PROCESS_PARAMETERS_x86));
                peb = Marshal.AllocHGlobal(size);
                // dwInfoBlockAddress is read as the 32-bit address of the process parameters
                // block.
                isok = NativeMethods.ReadProcessMemory(handle, pebData.dwInfoBlockAddress, peb, size, out dwReadSize);
                if (!isok)
                {
                    Marshal.FreeHGlobal(peb);
                    return retVal;
                }

                NativeMethods.RTL_USER_PROCESS_PARAMETERS_x86 ppmStruct = new NativeMethods.RTL_USER_PROCESS_PARAMETERS_x86();

                unsafe
                {
                    // ReSharper disable EmptyGeneralCatchClause
                    try
                    {
                        IntPtr dest = new IntPtr(&ppmStruct);
                        NativeMethods.CopyMemory(dest, peb, size);
                    }
                    catch
                    {

                    }
                    // ReSharper restore EmptyGeneralCatchClause
                }

                Marshal.FreeHGlobal(peb);

                // env is widened from a 32-bit address to IntPtr before the page-by-page read.
                string[] envBlock = EnvironmentBlockToStringsArray(handle, new IntPtr(ppmStruct.env));
                return GetValuesOfEnvVariables(envBlock, varNames);
            }
        }

        /// <summary>       
        /// Gets the process' environment variables.
        /// </summary>
        /// <param name="processId">
        /// The process id.
        /// </param>
        /// <param name="varNames">
        /// The environment variables names.
        /// </param>
        /// <returns>
        /// Returns a string array holding the variable values, or null if something wrong has happen.
        /// </returns>
        public static string[] GetProcessEnvironmentVariables(int processId, string[] varNames)
        {
            string[] retValue = null;
            try
            {
                // GetProcessById throws when no process has that id; the catch below logs this as
                // a warning and returns null.
                using (Process proc = Process.GetProcessById(processId))
                {
                    // A 64-bit caller reading a native 64-bit target uses the 64-bit layouts.
                    // Every other pairing, meaning a 32-bit caller or a WOW64 target, goes to the
                    // 32-bit reader.
                    if (IntPtr.Size == SizeConstants.UInt64Size && !proc.IsWow64Process())
                    {
                        retValue = GetProcessEnvironmentVariables_x64(proc, varNames); 
                    }
                    else
                    {
                        retValue = GetProcessEnvironmentVariables_x86(proc, varNames);
                    }
                }
            }
            catch (Exception ex)
            {
                ILogger logger = LoggerFactory.Get();
                logger.Write(null, ex.ToString(), LogEntryType.Warning, 0, 0);
            }

            return retValue;
        }
        #endregion
    }
}
