/*
 * Turns a Windows memory dump into a ProcessSnapshot by driving cdb.exe with the SOS extension
 * over redirected standard input and parsing what it prints. GetSnapshotFromDump reads the dump's
 * user streams to get the SOS path, the CLR versions and the bitness. For each version it starts
 * cdb and sends only !dumpdomain. Every later command is queued from OnCdbOutputDataReceived when
 * it sees a #JTEnd marker, in this order: domains, GC handles, heap statistics, one !dumpmt per
 * method table, then !traverseheap. The output-event thread fills the instance lists, while the
 * caller blocks on cdbExecutionFinished and then combines the traverseheap log with those lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Telerik.JustTrace.Util;
using ClrProfiler;
using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Api.Data.Memory;
using Telerik.JustTrace.Api.Session;

namespace Telerik.JustTrace.Api.Session
{
    /// <summary>
    /// Process-wide close notification: each DumpReader subscribes in its constructor, and
    /// OnCloseJustTrace raises the event, doing nothing when there are no subscribers.
    /// </summary>
    public static class DumpReaderEvents
    { 
        public delegate void EventHandler();

        public static event EventHandler OnCloseJustTraceEvent;

        public static void OnCloseJustTrace()
        {
            if (OnCloseJustTraceEvent != null)
            {
                OnCloseJustTraceEvent();
            }
        }
    }
}

namespace Telerik.JustTrace.Api.Session.Profilers
{
    /// <summary>
    /// The parse state lives in instance fields that GetSnapshotFromDump resets for each CLR
    /// version, and both the calling thread and the cdb output callback read and write them.
    /// </summary>
    public class DumpReader
    {
        /// <summary>
        /// Member names are written verbatim after #JTStart and #JTEnd in .echo commands and read
        /// back with Enum.Parse, so renaming a member changes both sides together; None means no
        /// marker has been parsed yet.
        /// </summary>
        private enum CdbState
        {
            None,
            DumpDomain,
            DumpHeap,
            GcHandles,
            DumpMethodTable,
            TraverseHeap,
            Quit //logical state
        }

        /// <summary>
        /// Names must match the kind column of !gchandles exactly, because RawHandleInfo parses
        /// them with case-sensitive Enum.TryParse.
        /// </summary>
        private enum CdbHandleKind
        {
            UnknownStrong = 0,
            WeakShort,
            WeakLong,
            Strong,
            Pinned,
            RefCounted,
            Dependent,
            AsyncPinned
        }

        /// <summary>
        /// One !dumpdomain assembly entry; ordering and equality use only AssembyId, the id text.
        /// </summary>
        private class RawAssemblyInfo : IComparable<RawAssemblyInfo>, IEquatable<RawAssemblyInfo>
        {
            public readonly string AssembyId;
            public readonly string AssemblyPath;

            public RawAssemblyInfo(string assemblyId, string assemblyPath)
            {
                this.AssembyId = assemblyId;
                this.AssemblyPath = assemblyPath;
            }

            public int CompareTo(RawAssemblyInfo other)
            {
                return this.AssembyId.CompareTo(other.AssembyId);
            }

            public bool Equals(RawAssemblyInfo other)
            {
                return this.AssembyId.Equals(other.AssembyId);
            }
        }

        /// <summary>
        /// Instances created in ProcessDumpDomainState are reused as the cdbModules keys wherever a
        /// module is looked up later.
        /// </summary>
        private class RawModuleInfo : IComparable<RawModuleInfo>, IEquatable<RawModuleInfo>
        {
            public readonly string ModuleId;

            public RawModuleInfo(string moduleId)
            {
                this.ModuleId = moduleId;
            }

            public int CompareTo(RawModuleInfo other)
            {
                return this.ModuleId.CompareTo(other.ModuleId);
            }

            public bool Equals(RawModuleInfo other)
            {
                return this.ModuleId.Equals(other.ModuleId);
            }
        }

        /// <summary>
        /// Pairs a method table id from !dumpheap with the type name printed by !dumpmt;
        /// comparisons use only the id.
        /// </summary>
        private class RawMethodTableInfo : IComparable<RawMethodTableInfo>, IEquatable<RawMethodTableInfo>
        {
            public readonly string MethodTableId;
            public readonly string TypeName;

            public RawMethodTableInfo(string methodTableId, string typeName)
            {
                this.MethodTableId = methodTableId;
                this.TypeName = typeName;
            }

            public int CompareTo(RawMethodTableInfo other)
            {
                return this.MethodTableId.CompareTo(other.MethodTableId);
            }

            public bool Equals(RawMethodTableInfo other)
            {
                return this.MethodTableId.Equals(other.MethodTableId);
            }
        }

        private class RawHandleInfo
        {
            public RawHandleInfo(string kind, string objectAddress)
            {
                this.ObjectAddress = objectAddress;

                // Unrecognized kind text falls back to UnknownStrong, which IsStrong counts as
                // strong, so such handles still become roots.
                if (!Enum.TryParse<CdbHandleKind>(kind, out Kind))
                {
                    Kind = CdbHandleKind.UnknownStrong;
                }
            }

            public readonly string ObjectAddress;
            private readonly CdbHandleKind Kind;

            public bool IsStrong
            {
                get 
                { 
                    // NOTE: this will treat CDB's "RefCounted" kind of handle as strong
                    return this.Kind != CdbHandleKind.WeakLong 
                        && this.Kind != CdbHandleKind.WeakShort;
                }
            }
        }

        /// <summary>
        /// 512 * 1024 * 1024 = 536,870,912 bytes, within int range before widening to long; once
        /// cdb's working set reaches this after a command, cdb is restarted before the next command
        /// is sent.
        /// </summary>
        private const long CdbRestartMemoryThreshold = 512 * 1024 * 1024;

        protected readonly int processId;
        /// <summary>
        /// One buffer per CdbState, so the output of each command is parsed on its own.
        /// </summary>
        private readonly Dictionary<CdbState, StringBuilder> stateOutput;
        /// <summary>
        /// Filled in !dumpdomain order, and that order decides the AssemblyInfo ids.
        /// </summary>
        private readonly List<DumpReader.RawAssemblyInfo> cdbAssemblies;
        /// <summary>
        /// Module to owning assembly; the value is null for a module listed before any assembly
        /// line.
        /// </summary>
        private readonly Dictionary<DumpReader.RawModuleInfo, DumpReader.RawAssemblyInfo> cdbModules;
        /// <summary>
        /// Method table ids from !dumpheap -stat, walked by cdbMtEnumerator to issue one !dumpmt
        /// each.
        /// </summary>
        private readonly List<string> cdbMethodTableList;
        /// <summary>
        /// Method table (id and type name) to its module, or to null when no Module: line matched.
        /// </summary>
        private readonly Dictionary<DumpReader.RawMethodTableInfo, DumpReader.RawModuleInfo> cdbMethodTables;
        /// <summary>
        /// Only the strong handles in this list become roots in the traverseheap log.
        /// </summary>
        private readonly List<DumpReader.RawHandleInfo> cdbGcHandles;

        /// <summary>
        /// Set when the close event arrives before cdbExecutionFinished exists; GetSnapshotFromDump
        /// then skips the remaining CLR versions.
        /// </summary>
        private bool isClickedCloseJustTrace = false;

        // session data
        readonly string workingDirectory;

        // dump data

        string clrProfilerLogfile;

        // cdb data

        StringBuilder cdbOutput;
        Process cdbProc;
        CdbState cdbState;
        string currentClrVersion;
        ProcessStartInfo cdbProcStartupInfo;
        /// <summary>
        /// Set by the TraverseHeap end marker, by cdb exiting on its own, or by the close event;
        /// GetSnapshotFromDump waits on it.
        /// </summary>
        ManualResetEventSlim cdbExecutionFinished;
        /// <summary>
        /// Set only from the Exited handler, which is detached before each planned shutdown.
        /// </summary>
        bool cdbExitedAbnormally;
        /// <summary>
        /// SOS path read from the dump and loaded into every new cdb process.
        /// </summary>
        string sosFilePath;

        /// <summary>
        /// Created when the !dumpheap output is parsed and advanced once per !dumpmt round.
        /// </summary>
        private IEnumerator<string> cdbMtEnumerator;

        public DumpReader(int processId, string workingDirectory)
        {
            this.processId = processId;

            this.workingDirectory = workingDirectory;

            cdbState = CdbState.None;
            stateOutput = new Dictionary<CdbState, StringBuilder>();
            cdbAssemblies = new List<RawAssemblyInfo>();
            cdbModules = new Dictionary<RawModuleInfo, RawAssemblyInfo>();
            cdbMethodTableList = new List<string>();
            cdbMethodTables = new Dictionary<RawMethodTableInfo, RawModuleInfo>();
            cdbGcHandles = new List<RawHandleInfo>();

            DumpReaderEvents.OnCloseJustTraceEvent += OnCloseJustTrace;
        }

        /// <summary>
        /// If a run is waiting, setting the handle makes Wait return before cdb finishes; otherwise
        /// the flag makes the version loop skip its work.
        /// </summary>
        private void OnCloseJustTrace()
        {
            if (this.cdbExecutionFinished != null)
            {
                this.cdbExecutionFinished.Set();
            }
            else
            {
                this.isClickedCloseJustTrace = true;
            }
        }

        /// <summary>
        /// Reads only the dump's user streams; the SOS path and the versions are discarded.
        /// </summary>
        public bool Is64BitDumpFile(string dumpfile)
        {
            bool is64Bit;
            List<string> versions;
            string sosPath;
            MemoryDump dump = new MemoryDump();
            var result = dump.GetUserStreams(dumpfile, this.workingDirectory, out sosPath, out versions, out is64Bit);

            if (result)
            {
                return is64Bit;
            }
            else
            {
                throw new Exception("GetUserStreams from dump failed.");
            }
        }

        /// <summary>
        /// Returns the snapshot built for the last CLR version processed, or null when every
        /// version is skipped after a close request. Throws when the dump streams cannot be read,
        /// when cdb.exe is missing or has the wrong bitness, when cdb fails to start, or when the
        /// run times out or cdb exits.
        /// </summary>
        public ProcessSnapshot GetSnapshotFromDump(string dumpfile, DateTime timestamp, TimeSpan timeout, string debuggingToolsForWindowsFolder)
        {
            ILogger logger = LoggerFactory.Get();
            ProcessSnapshot result = null;

            // Transcript of every cdb line, written to the log only when no snapshot was produced.
            cdbOutput = new StringBuilder();

            try
            {
                bool is64Bit;
                List<string> versions;
                MemoryDump dump = new MemoryDump();
                var res = dump.GetUserStreams(dumpfile, this.workingDirectory, out sosFilePath, out versions, out is64Bit);

                if (!res)
                {
                    throw new Exception("GetUserStreams from dump failed.");
                }

                if (!IsValidCdb(debuggingToolsForWindowsFolder, is64Bit))
                {
                    throw new InvalidDebuggingToolsDirectoryException(debuggingToolsForWindowsFolder, is64Bit);
                }

                foreach (var version in versions)
                {
                    currentClrVersion = version;
                    // Example: dump C:\d\app.dmp, version v4 and working directory C:\w give
                    // C:\w\app.v4.log.
                    clrProfilerLogfile = string.Format(@"{2}\{0}.{1}.log", Path.GetFileNameWithoutExtension(dumpfile), version, this.workingDirectory);

                    // Runs before the close check, so a skipped version still rebuilds the start
                    // info.
                    InitCdbProcStartInfo(dumpfile, debuggingToolsForWindowsFolder);

                    if (isClickedCloseJustTrace)
                    {
                        continue;
                    }

                    // Reset per version so that lists from a previous CLR do not mix into this
                    // run.
                    cdbState = CdbState.None;
                    stateOutput.Clear();
                    cdbAssemblies.Clear();
                    cdbModules.Clear();
                    cdbMethodTableList.Clear();
                    cdbMethodTables.Clear();
                    cdbGcHandles.Clear();

                    cdbExitedAbnormally = false;
                    // A new handle for each version; the output callback and the Exited handler
                    // set it.
                    cdbExecutionFinished = new ManualResetEventSlim();

                    // Also loads SOS and runs !EEVersion before any marker is sent.
                    if (!RestartDebuggerProcess())
                    {
                        throw new Exception("Cannot start cdb.exe");
                    }

                    // App domains
                    cdbProc.StandardInput.WriteLine(".echo #JTStart " + CdbState.DumpDomain);
                    // Only this first command is sent from here; each later one is queued by
                    // OnCdbOutputDataReceived after the previous #JTEnd, so this thread only
                    // waits.
                    cdbProc.StandardInput.WriteLine("!dumpdomain");
                    cdbProc.StandardInput.WriteLine(".echo #JTEnd " + CdbState.DumpDomain);

                    // Wait also returns true when the close event sets the handle.
                    bool executionFinished = cdbExecutionFinished.Wait(timeout);
                    cdbExecutionFinished.Dispose();

                    // cdbExitedAbnormally catches a cdb exit, which also sets the handle and would
                    // otherwise look like success.
                    if (!executionFinished || cdbExitedAbnormally)
                    {
                        throw new TimeoutException("cdb.exe didn't finish");
                    }

                    // Runs on this thread after the command chain has detached cdb, using the
                    // lists the callbacks filled.
                    result = ProcessClrProfilerTraverseHeapFile(this.clrProfilerLogfile, timestamp, is64Bit);
                }
            }
            finally
            {
                // Also reached when an exception propagates, so every failure logs the cdb
                // transcript.
                if (result == null)
                {
                    logger.Write(null, "CDB Output:", LogEntryType.Error);
                    logger.Write(null, cdbOutput.ToString(), LogEntryType.Error);
                }
            }

            return result;
        }

        /// <summary>
        /// -z opens the dump file in cdb; output is redirected so OnCdbOutputDataReceived receives
        /// it.
        /// </summary>
        private void InitCdbProcStartInfo(string dumpfile, string debuggingToolsForWindowsFolder)
        {
            string cdbExecutablePath = Path.Combine(debuggingToolsForWindowsFolder, "cdb.exe");
            cdbProcStartupInfo = new ProcessStartInfo(cdbExecutablePath)
            {
                Arguments = string.Format("-z \"{0}\"", dumpfile),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = this.workingDirectory
            };

            // Prepends the working directory: with working directory W, a PATH of C:\a becomes
            // W;C:\a, and an unset or empty PATH becomes just W.
            string currenPathEnvVar = cdbProcStartupInfo.EnvironmentVariables["PATH"];
            string combinedEnvVar = this.workingDirectory;

            if (!string.IsNullOrEmpty(currenPathEnvVar))
            {
                combinedEnvVar += ";" + currenPathEnvVar;
            }

            cdbProcStartupInfo.EnvironmentVariables["PATH"] = combinedEnvVar;
        }

        /// <summary>
        /// Returns true only when cdb.exe exists in the folder and its PE optional header magic
        /// matches the requested bitness; a missing file, an unreadable header or any exception
        /// gives false.
        /// </summary>
        public static bool IsValidCdb(string folder, bool is64Bit)
        {
            try
            {
                if (folder != null)
                {
                    // Invalid path characters are removed rather than rejected, so Path.Combine
                    // does not throw on them.
                    folder =
                        Path.GetInvalidPathChars()
                            .Aggregate(folder, (current, c) => current.Replace(c.ToString(), string.Empty));
                }

                // A null or blank folder leaves just cdb.exe, which File.Exists resolves against
                // the current directory.
                string cdbDirectory = Path.Combine(string.IsNullOrWhiteSpace(folder) ? string.Empty : folder, "cdb.exe");
                if (File.Exists(cdbDirectory))
                {
                    var arch = GetPEArchitecture(cdbDirectory);

                    // optional header magic: 0x20B is PE32+, 0x10B is PE32
                    return is64Bit ? arch == 0x20B : arch == 0x10B;
                }
            }
            catch
            {
                // unable to validate
            }

            return false;
        }

        /// <summary>
        /// Returns the optional header magic, or 0 when either signature does not match or reading
        /// fails.
        /// </summary>
        private static ushort GetPEArchitecture(string filepath)
        {
            ushort architecture = 0;
            try
            {
                using (FileStream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        if (reader.ReadUInt16() == 23117) //check the MZ signature
                        {
                            // After the 2-byte MZ read the stream is at offset 2, so 0x3A more
                            // lands at 0x3C; the value read there is an absolute offset, hence
                            // SeekOrigin.Begin next.
                            stream.Seek(0x3A, SeekOrigin.Current); //seek to e_lfanew.
                            stream.Seek(reader.ReadUInt32(), SeekOrigin.Begin); //seek to the start of the NT header.

                            if (reader.ReadUInt32() == 17744) //check the PE\0\0 signature.
                            {
                                // After the 4-byte signature, skipping the 20-byte file header
                                // puts the stream on the optional header's first field.
                                stream.Seek(20, SeekOrigin.Current); //seek past the file header,
                                architecture = reader.ReadUInt16(); //read the magic number of the optional header.
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return architecture;
        }

        /// <summary>
        /// Any existing cdb is quit and disposed first, so only one process is attached; the parsed
        /// lists survive a restart because they live in this object.
        /// </summary>
        private bool RestartDebuggerProcess()
        {
            this.DisposeDebuggerProcess();

            cdbProc = new Process();
            cdbProc.StartInfo = cdbProcStartupInfo;

            // Handlers are attached before Start so that no output line or exit is missed.
            cdbProc.OutputDataReceived += this.OnCdbOutputDataReceived;
            cdbProc.EnableRaisingEvents = true;
            cdbProc.Exited += this.OnCdbTerminated;
            var res = cdbProc.Start();

            if (!res)
            {
                return false;
            }

            // Each restart is a fresh cdb, so SOS is loaded again here before any marker command
            // is sent.
            cdbProc.BeginOutputReadLine();

            // Prepare env
            cdbProc.StandardInput.WriteLine(".load " + this.sosFilePath);
            cdbProc.StandardInput.WriteLine("!EEVersion");

            return true;
        }

        /// <summary>
        /// Fires only while attached; DisposeDebuggerProcess detaches it before sending quit, so
        /// planned exits do not count as abnormal.
        /// </summary>
        private void OnCdbTerminated(object sender, EventArgs e)
        {
            cdbExitedAbnormally = true;
            cdbExecutionFinished.Set();
        }

        private void DisposeDebuggerProcess()
        {
            if (cdbProc == null)
            {
                return;
            }

            // Output is detached before quitting, so the Quit markers are never processed.
            cdbProc.OutputDataReceived -= this.OnCdbOutputDataReceived;
            cdbProc.CancelOutputRead();

            cdbProc.Exited -= this.OnCdbTerminated;
            if (!cdbProc.HasExited)
            {
                this.EnqueueQuitCommand();
            }

            cdbProc.Dispose();
            cdbProc = null;
        }

        /// <summary>
        /// Runs on the output-reading thread for each line. It appends the line to the transcript
        /// and switches cdbState on #JTStart. On #JTEnd it parses that state's buffer and queues
        /// the next command. Finally it files the line under the current state.
        /// </summary>
        private void OnCdbOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            var outputLine = e.Data;
            // Null arrives at the end of the stream; empty lines are dropped as well.
            if (string.IsNullOrEmpty(outputLine))
            {
                return;
            }

            cdbOutput.AppendLine(outputLine);

            int startIndex;
            // IndexOf rather than StartsWith finds the marker even after any prefix cdb prints on
            // the line.
            if ((startIndex = outputLine.IndexOf("#JTStart ")) >= 0) // command output start
            {
                var beginLog = CdbState.None;
                try
                {
                    var part = outputLine.Substring(startIndex + "#JTStart ".Length);
                    // The text after the marker must be exactly a CdbState name, e.g. "#JTStart
                    // DumpHeap" selects DumpHeap; any other text throws, the exception is
                    // swallowed, and the state is left unchanged.
                    beginLog = (CdbState)Enum.Parse(typeof(CdbState), part);
                }
                catch
                {
                    // no action
                }

                if (beginLog != CdbState.None)
                {
                    cdbState = beginLog;
                }
            }
            else if ((startIndex = outputLine.IndexOf("#JTEnd ")) >= 0) // command output end
            {
                var endLog = CdbState.None;
                try
                {
                    var part = outputLine.Substring(startIndex + "#JTEnd ".Length);
                    endLog = (CdbState)Enum.Parse(typeof(CdbState), part);
                }
                catch { }

                // The end marker does not reset cdbState, so the end line and any later output
                // stay in the same buffer until the next #JTStart.
                if (endLog != CdbState.None)
                {
                    // Refresh is needed because Process caches WorkingSet64 from its previous
                    // read.
                    cdbProc.Refresh();

                    // Checked between commands, so a restart happens before the next command is
                    // written to the new process.
                    if (cdbProc.WorkingSet64 >= CdbRestartMemoryThreshold)
                    {
                        this.RestartDebuggerProcess();
                    }

                    // Parsing comes before enqueueing because the next command depends on the
                    // results; e.g. EnqueueDumpMethodTableCommand needs the cdbMtEnumerator set by
                    // the DumpHeap parse.
                    this.ProcessState(endLog);
                    this.EnqueueNextCommand(endLog);
                }
            }

            // adding CDB output to the output container was separated
            // because for "!DumpMt" 2 commands are issued and output is mixed.
            // The solution is to keep separate StringBuilders, one for each CDB state

            StringBuilder sb;
            // The start line itself is filed here after the switch, so each state buffer begins
            // with its own #JTStart line.
            if (!stateOutput.TryGetValue(this.cdbState, out sb))
            {
                sb = new StringBuilder();
                stateOutput.Add(this.cdbState, sb);
            }

            sb.AppendLine(outputLine);
        }

        private void ProcessState(CdbState endState)
        {
            switch (endState)
            {
                case CdbState.DumpDomain:
                    this.ProcessDumpDomainState();
                    break;
                case CdbState.GcHandles:
                    this.ProcessGcHandlesState();
                    break;
                case CdbState.DumpHeap:
                    this.ProcessDumpHeapState();
                    break;
                case CdbState.DumpMethodTable:
                    this.ProcessDumpMethodTableState();
                    break;
            }
        }

        /// <summary>
        /// Walks the !dumpdomain output. An Assembly: line becomes the current assembly, and each
        /// following line whose first token parses as hex is taken as one of its modules. For
        /// "Assembly: 0a1b [C:\x\a.dll]", AssembyId is 0a1b and AssemblyPath is C:\x\a.dll.
        /// </summary>
        private void ProcessDumpDomainState()
        {
            var output = stateOutput[CdbState.DumpDomain];

            try
            {
                using (var stringReader = new StringReader(output.ToString()))
                {
                    // The optional (Dynamic) group lets dynamic assembly lines match too, taking
                    // whatever is inside the brackets as the path.
                    var assemblyPattern = @"Assembly:(\s)+(?<AssemblyId>(\w)+)(\s)+(?<Dynamic>\(Dynamic\)(\s)+)*\[(?<AssemblyPath>(.)*)\]";
                    Regex assemblyRegex = new Regex(assemblyPattern);

                    var modulePattern = @"(?<ModuleId>(\w)+)(\s)+(?<ModulePath>(.)*)";
                    Regex moduleRegex = new Regex(modulePattern);

                    bool isModule = false;
                    bool isFound = false;
                    RawAssemblyInfo ai = null;

                    string line;

                    while ((line = stringReader.ReadLine()) != null)
                    {
                        var match = assemblyRegex.Match(line);
                        if (match.Success)
                        {
                            isFound = true;
                            isModule = false;
                        }
                        else
                        {
                            // Try to match module line
                            match = moduleRegex.Match(line);
                            if (match.Success)
                            {
                                ulong result;
                                // Lines whose first matched word is not hex are ignored, so label
                                // lines are not taken as modules.
                                isFound = isModule = ulong.TryParse(match.Groups["ModuleId"].Value, System.Globalization.NumberStyles.HexNumber, null, out result);
                            }
                            else
                            {
                                isFound = isModule = false;
                            }
                        }

                        if (isFound)
                        {
                            if (isModule)
                            {
                                var mi = new RawModuleInfo(match.Groups["ModuleId"].Value);
                                // ai is null when a module appears before any assembly line; the
                                // later lookup skips such modules.
                                this.cdbModules.Add(mi, ai);
                            }
                            else
                            {
                                ai = new RawAssemblyInfo(match.Groups["AssemblyId"].Value, match.Groups["AssemblyPath"].Value);
                                this.cdbAssemblies.Add(ai);
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Collects the kind and object address from each row, which are tokens two and three after
        /// splitting on spaces; a row like "h Pinned 02a41238 X" gives kind Pinned and address
        /// 02a41238.
        /// </summary>
        private void ProcessGcHandlesState()
        {
            var output = stateOutput[CdbState.GcHandles];

            // The buffer begins with the #JTStart line, because the state switches before that
            // line is filed.
            using (var stringReader = new StringReader(output.ToString()))
            {
                // skip first line because it is output header
                stringReader.ReadLine();

                // skip statistics.
                stringReader.ReadLine();

                // Rows end at the first blank line or at a row with fewer than four tokens, so
                // trailing summary output is not read as handles.
                for (string line = stringReader.ReadLine(); line != null && !string.IsNullOrWhiteSpace(line); line = stringReader.ReadLine())
                {
                    var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 4)
                    {
                        break;
                    }

                    RawHandleInfo gcHandle = new RawHandleInfo(parts[1], parts[2]);
                    this.cdbGcHandles.Add(gcHandle);
                }
            }
        }

        /// <summary>
        /// Keeps the first token of every row shaped like id, count, size, name, then creates the
        /// enumerator that drives the !dumpmt rounds; EnqueueDumpMethodTableCommand relies on this
        /// running first.
        /// </summary>
        private void ProcessDumpHeapState()
        {
            var output = stateOutput[CdbState.DumpHeap];
            try
            {
                using (var stringReader = new StringReader(output.ToString()))
                {
                    //Example
                    //00999bdc        5        80 MemoryTestApp.Hierarchy
                    var pattern = @"(?<MethodTableId>(\w)+)(\s)+(?<Count>([0-9])+)(\s)+(?<TotalSize>([0-9])+)(\s)+(?<TypeName>(.)*)";
                    Regex regex = new Regex(pattern);

                    string line;

                    while ((line = stringReader.ReadLine()) != null)
                    {
                        var match = regex.Match(line);
                        if (match.Success)
                        {
                            this.cdbMethodTableList.Add(match.Groups["MethodTableId"].Value);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }

            this.cdbMtEnumerator = this.cdbMethodTableList.GetEnumerator();
        }

        /// <summary>
        /// Each round's buffer holds one !dumpmt. The #JTMethodTableIdDetail line sets the id, and
        /// the first Module: line selects the matching module. The first Name: line records the
        /// entry and ends the scan.
        /// </summary>
        private void ProcessDumpMethodTableState()
        {
            var output = stateOutput[CdbState.DumpMethodTable];

            try
            {
                using (var stringReader = new StringReader(output.ToString()))
                {
                    var methodTablePattern = @"(.)*(\s)*#JTMethodTableIdDetail(\s)+(?<MethodTableID>(.)+)";
                    Regex methodTableRegex = new Regex(methodTablePattern);

                    var modulePattern = @"Module:(\s)+(?<ModuleID>(.)+)";
                    Regex moduleRegex = new Regex(modulePattern);

                    var namePattern = @"Name:(\s)+(?<Name>(.)+)";
                    Regex nameRegex = new Regex(namePattern);

                    RawModuleInfo currentModule = null;
                    string currentMtin = null;

                    string line;

                    while ((line = stringReader.ReadLine()) != null)
                    {
                        var match = methodTableRegex.Match(line);
                        if (match.Success)
                        {
                            currentMtin = match.Groups["MethodTableID"].Value;
                            continue;
                        }

                        match = moduleRegex.Match(line);
                        if (match.Success)
                        {
                            // Find the module
                            foreach (var item in this.cdbModules.Keys)
                            {
                                // This linear scan returns the very key stored by
                                // ProcessDumpDomainState, and that key is what
                                // cdbModules.TryGetValue later receives; with no match,
                                // currentModule stays null.
                                if (item.ModuleId == match.Groups["ModuleID"].Value)
                                {
                                    currentModule = item;
                                    break;
                                }
                            }

                            continue;
                        }

                        match = nameRegex.Match(line);
                        if (match.Success)
                        {
                            // Insert to the list
                            var location = new RawMethodTableInfo(currentMtin, match.Groups["Name"].Value);
                            // A Name: line seen before any Module: match stores a null module, and
                            // such a type ends up with assembly id 0.
                            this.cdbMethodTables.Add(location, currentModule);

                            break;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }

            // Remove the output no- longer needed
            this.stateOutput.Remove(CdbState.DumpMethodTable);
        }

        /// <summary>
        /// The chain is fixed: DumpDomain, then GcHandles, then DumpHeap, then one DumpMethodTable
        /// per id, then TraverseHeap, then finish. A DumpHeap end and each DumpMethodTable end both
        /// ask for the next method table, which falls through to TraverseHeap when none remain.
        /// </summary>
        private void EnqueueNextCommand(CdbState endState)
        {
            switch (endState)
            {
                case CdbState.DumpDomain:
                    this.EnqueueGcHandlesCommand();
                    break;
                case CdbState.GcHandles:
                    this.EnqueueDumpHeapCommand();
                    break;
                case CdbState.DumpHeap:
                case CdbState.DumpMethodTable:
                    this.EnqueueDumpMethodTableCommand();
                    break;
                case CdbState.TraverseHeap:
                    // cdb is quit and detached before the handle is set, so no further callbacks
                    // change the lists while the waiting thread reads them.
                    this.DisposeDebuggerProcess();
                    cdbExecutionFinished.Set();
                    break;
            }
        }

        private void EnqueueDumpHeapCommand()
        {
            cdbProc.StandardInput.WriteLine(".echo #JTStart " + CdbState.DumpHeap);
            // !dumpheap -stat -strings displays the object type instead of the method table id
            // diagnostic session relays on method table id and doesn't work when the option is used
            cdbProc.StandardInput.WriteLine("!dumpheap -stat");
            cdbProc.StandardInput.WriteLine(".echo #JTEnd " + CdbState.DumpHeap);
        }

        private void EnqueueGcHandlesCommand()
        {
            cdbProc.StandardInput.WriteLine(".echo #JTStart " + CdbState.GcHandles);
            cdbProc.StandardInput.WriteLine("!gchandles");
            cdbProc.StandardInput.WriteLine(".echo #JTEnd " + CdbState.GcHandles);
        }

        /// <summary>
        /// With an empty list the first MoveNext fails and the run goes straight to !traverseheap.
        /// </summary>
        private void EnqueueDumpMethodTableCommand()
        {
            if (cdbMtEnumerator.MoveNext())
            {
                cdbProc.StandardInput.WriteLine(".echo #JTStart " + CdbState.DumpMethodTable);

                var mtin = cdbMtEnumerator.Current;

                // Separating the method table ID in an individual command
                // is required because the ID allows delimiters other than space (e.g. '.')
                // and such delimiters are removed from the .dumpmt command
                cdbProc.StandardInput.WriteLine(".echo #JTMethodTableIdDetail " + mtin);
                cdbProc.StandardInput.WriteLine("!dumpmt " + mtin);

                cdbProc.StandardInput.WriteLine(".echo #JTEnd " + CdbState.DumpMethodTable);
            }
            else
            {
                this.EnqueueTraverseHeapCommand();
            }
        }

        private void EnqueueTraverseHeapCommand()
        {
            // A fresh cdb is started for the traverse, which sets cdbState to TraverseHeap on its
            // own start marker.
            this.RestartDebuggerProcess();
            cdbProc.StandardInput.WriteLine(".echo #JTStart " + CdbState.TraverseHeap);

            // Only the file name is passed, in single quotes; cdb runs with workingDirectory as
            // its working directory, the same folder that prefixes clrProfilerLogfile.
            cdbProc.StandardInput.WriteLine("!traverseheap '" + Path.GetFileName(clrProfilerLogfile) + "'");

            cdbProc.StandardInput.WriteLine(".echo #JTEnd " + CdbState.TraverseHeap); 
        }

        /// <summary>
        /// Sent after the output handler is detached, so these markers are not parsed.
        /// </summary>
        private void EnqueueQuitCommand()
        {
            cdbProc.StandardInput.WriteLine(".echo #JTStart " + CdbState.Quit);
            cdbProc.StandardInput.WriteLine("q");
            cdbProc.StandardInput.WriteLine(".echo #JTEnd " + CdbState.Quit);
        }

        /// <summary>
        /// Adds GC-handle roots to the traverseheap log and loads it with
        /// ClrProfilerLogFileProcessor. It then registers the assemblies and assigns each class an
        /// assembly by matching type names from !dumpmt.
        /// </summary>
        private ProcessSnapshot ProcessClrProfilerTraverseHeapFile(string clrProfilerLogfile, DateTime timestamp, bool is64Bit)
        {
            // concat GC handle ObjectAddress, skipping "weak" handles
            var strongHandleAddresses =
                string.Join(" ",
                    cdbGcHandles.Where(handle => handle.IsStrong)
                        .Select(handle => "0x" + handle.ObjectAddress)
                        .ToArray());

            // Example: handles Strong 02a4, WeakShort 02b0 and Pinned 02c8 append the line "r
            // 0x02a4 0x02c8"; with no strong handles the file is left unchanged.
            if (!string.IsNullOrWhiteSpace(strongHandleAddresses))
            {
                // append the roots line as the last line of the file
                using (var sw = new StreamWriter(File.Open(clrProfilerLogfile, FileMode.Append)))
                {
                    sw.WriteLine(@"r " + strongHandleAddresses);
                }
            }

            var clrProfilerLogFileProcessor = new ClrProfilerLogFileProcessor(clrProfilerLogfile, is64Bit);
            var logData = clrProfilerLogFileProcessor.ProcessLog();

            Dictionary<RawAssemblyInfo, AssemblyInfo> assemblyMap = new Dictionary<RawAssemblyInfo, AssemblyInfo>();

            // Ids are handed out from 0 in cdbAssemblies order; the ushort wraps after 65535.
            ushort assemblyId = 0;
            foreach (var item in this.cdbAssemblies)
            {
                string name = null;
                try
                {
                    // Reads the assembly file's metadata; a missing or non-assembly file throws
                    // and the file name is used instead, e.g. C:\x\a.dll gives a.
                    var aname = System.Reflection.AssemblyName.GetAssemblyName(item.AssemblyPath);
                    name = aname.Name.Clone() as string;
                }
                catch
                {
                    // Ignored since assmebly name will be set to its file name
                }

                if (string.IsNullOrEmpty(name))
                {
                    name = Path.GetFileNameWithoutExtension(item.AssemblyPath);
                }

                var assembly = new AssemblyInfo(assemblyId++, name, item.AssemblyPath);
                assemblyMap[item] = assembly;
                logData.AssemblyMap.AddAssembly(assembly);
            }

            Dictionary<string, ushort> typeToAssemblyMap = new Dictionary<string, ushort>();

            foreach (var item in this.cdbMethodTables)
            {
                ushort aid = 0;
                RawAssemblyInfo rai;
                AssemblyInfo ai;
                // rai is the same instance stored in cdbAssemblies, which is the key used to fill
                // assemblyMap; aid stays 0, the id also given to the first assembly, when the
                // module or its assembly is unknown.
                if (item.Value != null && cdbModules.TryGetValue(item.Value, out rai) && rai != null && assemblyMap.TryGetValue(rai, out ai))
                {
                    aid = ai.AssemblyId;
                }

                var itemTypeName = item.Key.TypeName;
                // The first method table seen for a type name decides its assembly; later ones
                // with the same name are ignored.
                if (!typeToAssemblyMap.ContainsKey(itemTypeName))
                {
                    typeToAssemblyMap.Add(itemTypeName, aid);
                }
            }

            // Only classes whose FullName equals a !dumpmt name get an assembly id; the others
            // keep what the log processor set.
            foreach (var item in logData.ClassMap.ClassInfos)
            {
                ushort assemblyid;
                if (typeToAssemblyMap.TryGetValue(item.FullName, out assemblyid))
                {
                    item.AssemblyId = assemblyid;
                }
            }

            assemblyMap.Clear();
            assemblyMap = null;

            var snapshot = new ProcessSnapshot(processId, timestamp, new ProcessMetadata(processId), logData, null);
            return snapshot;
        }
    }

    /// <summary>
    /// The message names the bitness as x64 or x86 along with the rejected directory, and both are
    /// also exposed as properties.
    /// </summary>
    public class InvalidDebuggingToolsDirectoryException : Exception
    {
        public InvalidDebuggingToolsDirectoryException(string directory, bool is64Bit)
            : base(string.Format("Invalid Debugging Tools for Windows directory ({0}): {1}.", is64Bit ? "x64" : "x86", directory))
        {
            this.Directory = directory;
            this.Is64Bit = is64Bit;
        }

        public string Directory { get; private set; }

        public bool Is64Bit { get; private set; }
    }
}
