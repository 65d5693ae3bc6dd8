/*
 * Builds memory snapshots for one profiled process in one of two ways, chosen by config. With
 * UseDebuggingToolsForWindowsWhenAttach it writes a dump and reads a single snapshot from it, and
 * reports no pending snapshots. Otherwise FileProcessor turns the process's data files into
 * loaders, and each loader becomes one ProcessSnapshot. Those snapshots share one ProcessMetadata,
 * updated once before any is built. Each snapshot is then filled with per-thread call trees read
 * from the numbered thread folders under the process working directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Api.Data.Memory;
using Telerik.JustTrace.Api.Session.Targets;

namespace Telerik.JustTrace.Api.Session.Profilers
{
    public partial class MemoryProfiler : IProfiler, IDisposable
    {
        private readonly Guid profilerGuid;

        private readonly SessionConfiguration config;

        private readonly ProfiledTarget target;

        /// <summary>
        /// Kept for the object's lifetime and exposed through FileProcessor; both the pending check
        /// and data-file processing go through this one instance.
        /// </summary>
        private readonly FileProcessor fileProcessor;

        public MemoryProfiler(ProfiledTarget target, SessionConfiguration config)
        {
            this.target = target;
            this.config = config;
            this.profilerGuid = config.ProfilerGuid;
            this.fileProcessor = new FileProcessor();
        }

        /// <summary>
        /// Read from the target on every access, not cached.
        /// </summary>
        private int processId
        {
            get
            {
                return target.Target.ProcessId;
            }
        }

        public ProfilerTypes Type
        {
            get
            {
                return ProfilerTypes.Memory;
            }
        }

        public Guid ProfilerGuid
        {
            get { return profilerGuid; }
        }

        public bool IsAttachable
        {
            get { return true; }
        }

        public bool HasPendingSnapshots()
        {
            // In dump mode snapshots are made on demand by GetSnapshot, so the session's
            // pending-snapshot collection never fires for this profiler.
            if (this.config.UseDebuggingToolsForWindowsWhenAttach)
            {                
                return false;
            }

            return this.fileProcessor.HasPendingSnapshots(this.target);
        }

        public virtual IEnumerable<ProcessSnapshot> GetSnapshot()
        {
            IEnumerable<ProcessSnapshot> processSnapshotEnumeration;

            if (this.config.UseDebuggingToolsForWindowsWhenAttach)
            {
                var creator = new DumpCreator(this.processId, this.config);
                // A value of -1 milliseconds is the one .NET uses for an infinite timeout; it is
                // applied both to writing the dump and to reading the snapshot from it.
                var timeout = TimeSpan.FromMilliseconds(-1);
                var filepath = creator.CreateDump(timeout);
                // The snapshot is stamped with local time taken after the dump has been written.
                var snapshot = creator.GetSnapshotFromDump(filepath, DateTime.Now, timeout, this.config.DebuggingToolsForWindowsFolder);

                processSnapshotEnumeration = new List<ProcessSnapshot> { snapshot };
            }
            else
            {
                processSnapshotEnumeration = this.GetSnapshotFromCollectedData();
            }

            return processSnapshotEnumeration;
        }

        internal IEnumerable<ProcessSnapshot> GetSnapshotFromCollectedData()
        {
            // The version comes from the target's session info, or from the fixed fallback in
            // GetProfilerVersion. It is passed to the metadata utility and to every loader.
            var right = this.target.Target.GetProfilerVersion();
            IList<DataLoaderBase> collection = this.fileProcessor.ProcessDataFiles(this.target);
            var processMetadata = new ProcessMetadata(processId);
            // The metadata is updated and the utility disposed before any snapshot is built, so
            // all snapshots see the same metadata state.
            using (var util = new MetadataUtil(this.config, processMetadata, right))
            {
                util.Update();
            }

            var snapshots = new List<ProcessSnapshot>();
            foreach (var  dataLoader in collection)
            {
                // Each loader yields its own snapshot. For example, two data loaders produce two
                // snapshots, each reading the same thread folders against its own loader and
                // timestamp.
                var processSnapshot = new ProcessSnapshot(processId, dataLoader.Timestamp, processMetadata, dataLoader, null);
                ProcessCallTreeFileLoaders(processSnapshot, right);
                snapshots.Add(processSnapshot);
            }
            return snapshots;
        }

        private void ProcessCallTreeFileLoaders(ProcessSnapshot processSnapshot, int version)
        {
            // Thread folders are scanned again for each process snapshot. Subfolders whose names
            // parse as integers are thread ids: "4120" is read, "logs" is skipped.
            string path = target.ProcessWorkingDir;
            List<int> threadIDs = new List<int>();
            var root = new System.IO.DirectoryInfo(path);
            root.GetDirectories().ToList().ForEach(d =>
            {
                int threadId;
                if (int.TryParse(d.Name, out threadId))
                {
                    threadIDs.Add(threadId);
                }
            });
            
            foreach (var id in threadIDs)
            {
                var threadWorkingDir = System.IO.Path.Combine(root.FullName, id.ToString());
                try
                {
                    var threadContextState = ThreadContextState.Get(threadWorkingDir, version);                    
                    // Allocated-object data is tied to the process snapshot's data loader and is
                    // shared with the call-tree loader built below.
                    var allocatedObjectsLoader = AllocatedObjectsFileLoader.FromLiveData(processSnapshot.DataLoader, threadWorkingDir, version);
                    // The method list has no start bound (null) and ends at the snapshot
                    // timestamp.
                    var methodListLoader = MethodListFileLoader.FromLiveData(threadWorkingDir, null, processSnapshot.Timestamp, version);

                    var callTreeFileLoader = CallTreeFileLoader.Create(ProfilerTypes.Memory, null, processSnapshot.Timestamp, threadWorkingDir, allocatedObjectsLoader, version);
                    var threadSnapshot = new ThreadSnapshot(processSnapshot, id, 
                                                                ProfilerTypes.Memory, 
                                                                processSnapshot.Timestamp,
                                                                threadContextState,
                                                                callTreeFileLoader,
                                                                methodListLoader,
                                                                allocatedObjectsLoader);
                    // A thread whose tree is missing or has no children is disposed instead of
                    // added.
                    if (threadSnapshot.Tree != null && threadSnapshot.Tree.Children.Count != 0)
                    {
                        processSnapshot.Add(threadSnapshot);
                    }
                    else
                    {
                        threadSnapshot.Dispose();
                    }
                }
                catch (System.IO.FileNotFoundException e)
                {
                    // A missing file counts as a skipped thread: it is logged as a warning and not
                    // recorded as failed.
                    var logger = Telerik.JustTrace.Util.LoggerFactory.Get();
                    logger.Write(null, string.Format("MemoryProfiler.GetSnapshotFromCollectedData: Skipped Thread id {0};{1}Exception: {2}", id, Environment.NewLine, e.ToString()), Telerik.JustTrace.Util.LogEntryType.Warning, 0, 0);
                }
                catch (Exception ex)
                {
                    // Any other error is logged as critical and the thread id is recorded on the
                    // snapshot as failed; the loop goes on with the next id.
                    var logger = Telerik.JustTrace.Util.LoggerFactory.Get();
                    logger.Write(null, string.Format("MemoryProfiler.GetSnapshotFromCollectedData: Failed thread id {0};{1}Exception: {2}", id, Environment.NewLine, ex.ToString()),  Telerik.JustTrace.Util.LogEntryType.Critical, 0, 0);
                    processSnapshot.AddFailedThreadId(id);
                }
            }
        }

        public FileProcessor FileProcessor
        {
            get { return fileProcessor; }
        }

        /// <summary>
        /// Explicit interface implementation with an empty body, reachable only through an
        /// IDisposable reference.
        /// </summary>
        void IDisposable.Dispose()
        {            
        }
    }
}
