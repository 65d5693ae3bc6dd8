// STAND-IN: a profiled program with the native profiler inside it. Started by the profiling
// session with the profiler's environment, it does what the native profiler does: creates the
// command server (in its own process, as COM would create it for the profiler), configures the
// relay for the profiler named by COR_PROFILER, answers the relayed commands, and writes the memory
// snapshot files that the session reads. Runs until the command server closes.
// Options: --objects <n> (size of the object tree it keeps, default 50), --self-snapshot <ms>
// (writes one snapshot unasked after <ms> and reports it, as a profilee's own GetSnapshot call does).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Targets;
using Telerik.JustTrace.CommandServer;
using Telerik.JustTrace.CommandServer.Interop;

namespace ProfileeStandIn
{
    public static class Program
    {
        private const string AutoResetEventKey = "Telerik.JustTrace.CommandServer.AutoResetEventKey";

        public static int Main(string[] args)
        {
            int objects = 50;
            int selfSnapshotMs = -1;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--objects")
                {
                    objects = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--self-snapshot")
                {
                    selfSnapshotMs = int.Parse(args[i + 1]);
                }
            }

            var profilerGuid = new Guid(Environment.GetEnvironmentVariable("COR_PROFILER"));
            var sessionId = new Guid(Environment.GetEnvironmentVariable(SessionConfiguration.ProfilingSessionIdKey));
            var svcEndPoint = Environment.GetEnvironmentVariable(LocalNewApplicationTarget.ControllerEndPointKey);
            var workingDirectory = Environment.GetEnvironmentVariable(LocalNewApplicationTarget.WorkingDirectoryKey);
            int pid = Process.GetCurrentProcess().Id;
            Environment.SetEnvironmentVariable(SessionConfiguration.JustTraceProcessIdKey, pid.ToString());

            var processWorkingDir = Path.Combine(workingDirectory, pid + "_" + sessionId.ToString("B"));
            var profiler = new StandInProfiler(new HeapSnapshotWriter(processWorkingDir, Heap.Build(objects)), processWorkingDir);

            var closed = new AutoResetEvent(false);
            AppDomain.CurrentDomain.SetData(AutoResetEventKey, closed);
            var server = new WCFCommandServer();
            string endPoint = null;
            int ret;
            if (profilerGuid == typeof(MemoryProfilerClass).GUID)
            {
                ret = ((IMemoryCommandServer)server).ConfigWCFMemoryProfilerRelay(profiler, pid, sessionId, svcEndPoint, ref endPoint);
            }
            else if (profilerGuid == typeof(SamplingProfilerClass).GUID)
            {
                ret = ((ISamplingCommandServer)server).ConfigWCFSamplingProfilerRelay(profiler, pid, sessionId, svcEndPoint, ref endPoint);
            }
            else if (profilerGuid == typeof(PerformanceProfilerClass).GUID)
            {
                ret = ((ITracingCommandServer)server).ConfigWCFTracingProfilerRelay(profiler, pid, sessionId, svcEndPoint, ref endPoint);
            }
            else
            {
                ret = ((IWorkstationProfilerCommandServer)server).ConfigWCFWorkstationProfilerRelay(profiler, pid, sessionId, svcEndPoint, ref endPoint);
            }

            profiler.Log(string.Format("pid {0}, relay configured ({1}) at {2}", pid, ret, endPoint));

            if (selfSnapshotMs >= 0)
            {
                Thread.Sleep(selfSnapshotMs);
                profiler.GetSnapshot(false);
                profiler.Log("self snapshot reported: " + ((IMemoryCommandServer)server).MemorySnapshotCreated(pid));
            }

            closed.WaitOne();
            profiler.Log("command server closed, exiting");
            return 0;
        }
    }
}
