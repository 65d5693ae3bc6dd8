/*
 * Base class for performance profilers that build a ProcessSnapshot for a time window from the
 * per-thread files in the process working directory. GetSnapshot scans the numbered thread folders
 * and builds loaders bounded by start and end. It keeps only threads with a non-empty call tree,
 * and in sampling mode also drops single-child trees rooted at one particular function id. It
 * updates the snapshot's metadata once every thread has been handled. Subclasses supply
 * ProfilerType, which drives the loaders and the sampling filter, and IsAttachable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;

using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Api.Session.Targets;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Session.Profilers
{
    public abstract partial class PerformanceProfilerBase : IProfiler, IDisposable
    {
        private readonly ProfilerTypes profilerType;

        private readonly Guid profilerGuid;

        /// <summary>
        /// Protected so subclasses can read the session settings; GetSnapshot passes it to
        /// MetadataUtil.
        /// </summary>
        protected SessionConfiguration config;

        private readonly ProfiledTarget target;
                
        public abstract ProfilerTypes ProfilerType
        {
            get;
        }

        public abstract bool IsAttachable
        {
            get;
        }
        
        protected PerformanceProfilerBase(ProfiledTarget target, ProfilerTypes profilerType, SessionConfiguration config)
        {
            this.target = target;
            this.profilerType = profilerType;
            this.config = config;
            this.profilerGuid = config.ProfilerGuid;
        }
        
        public string ProcessWorkingDir
        {
            get
            {
                return target.ProcessWorkingDir;
            }
        }

        public int ProcessId
        {
            get
            {
                return target.Target.ProcessId;
            }
        }

        public virtual ProcessSnapshot GetSnapshot(DateTime start, DateTime end)
        {
            // A start equal to end is accepted; only a start later than end throws.
            if (start > end)
            {
                throw new ArgumentException("Invalid time period specified. End is before start.", "end");
            }

            // Timestamped at end, the close of the window; every thread snapshot uses the same
            // time.
            var processSnapshot = new ProcessSnapshot(ProcessId, end);

            string path = this.ProcessWorkingDir;
            var threadIDs = new List<int>();
            var root = new DirectoryInfo(path);
            // Only subfolders with integer names count as thread ids; other folders are ignored.
            root.GetDirectories().ToList().ForEach(d =>
                                                   {
                                                       int threadId;
                                                       if (int.TryParse(d.Name, out threadId))
                                                       {
                                                           threadIDs.Add(threadId);
                                                       }
                                                   });

            // Decided from the abstract ProfilerType, not from the constructor's profilerType that
            // Type returns.
            var isSamplingMode = this.ProfilerType.Equals(ProfilerTypes.Sampling);

            foreach (var id in threadIDs)
            {
                var threadWorkingDir = Path.Combine(root.FullName, id.ToString());
                try
                {
                    // The version is read inside the try, so a failure here marks only this thread
                    // as failed.
                    int version = this.target.Target.GetProfilerVersion();
                    var threadContextState = ThreadContextState.Get(threadWorkingDir, version);
                    var methodListLoader = MethodListFileLoader.FromLiveData(threadWorkingDir, start, end, version);

                    var callTreeFileLoader = CallTreeFileLoader.Create(this.ProfilerType, start, end, threadWorkingDir, null, version);
                    var threadSnapshot = new ThreadSnapshot(processSnapshot, id, this.ProfilerType, end, threadContextState, callTreeFileLoader, methodListLoader, null);
                    if (threadSnapshot.Tree != null && threadSnapshot.Tree.Children.Count != 0)
                    {
                        // A sampling tree with exactly one child is dropped when that child's node
                        // has FunctionId 3. A tree with two or more children always keeps the
                        // thread.
                        if (isSamplingMode && threadSnapshot.Tree.Children.Count == 1)
                        {
                            // Filter threads that only executed unwanted methods in sampling mode
                            var firstNode = threadSnapshot.Tree.Children[0].Node;
                            if (firstNode != null && firstNode.FunctionId == 3u)
                            {
                                threadSnapshot.Dispose();
                                continue;
                            }
                        }

                        processSnapshot.Add(threadSnapshot);
                    }
                    else
                    {
                        threadSnapshot.Dispose();
                    }
                }
                catch (FileNotFoundException e)
                {
                    var logger = LoggerFactory.Get();
                    logger.Write(null, string.Format("PerformanceProfilerBase.GetSnapshot: Skipped Thread id {0};{1}Exception: {2}", id, Environment.NewLine, e.ToString()), LogEntryType.Warning, 0, 0);
                }
                catch (Exception ex)
                {
                    var logger = LoggerFactory.Get();
                    logger.Write(null, string.Format("PerformanceProfilerBase.GetSnapshot: Failed thread id {0};{1}Exception: {2}", id, Environment.NewLine, ex.ToString()), LogEntryType.Critical, 0, 0);
                    // The failed id stays recorded on the snapshot while the loop moves to the
                    // next thread.
                    processSnapshot.AddFailedThreadId(id);
                }
            }
   
            // Runs after the thread loop even when no thread was kept; the utility is disposed
            // before the snapshot is returned.
            using (var metadataUtil = new MetadataUtil(this.config, processSnapshot.Metadata, this.target.Target.GetProfilerVersion()))
            {
                metadataUtil.Update();
            }

            return processSnapshot;
        }

        public void Dispose()
        {
            // no resources to free up here            
        }

        /// <summary>
        /// Returns the value given to the constructor, which is independent of the abstract
        /// ProfilerType.
        /// </summary>
        public ProfilerTypes Type
        {
            get
            {
                return profilerType;
            }
        }

        public Guid ProfilerGuid
        {
            get { return profilerGuid; }
        }
       
    }
}
