// STAND-IN (see Program.cs): the native profiler's side of the command server, all four kinds.
// Each call is counted and written as "[profiler] ..." to stderr and to profiler.log in the
// process's working folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Telerik.JustTrace.CommandServer.Interop;

namespace ProfileeStandIn
{
    public class StandInProfiler : IPerformanceProfiler, ISamplingProfiler, IMemoryProfiler, IWorkstationProfiler
    {
        private readonly HeapSnapshotWriter writer;
        private readonly string logFile;
        private readonly Dictionary<string, int> counts = new Dictionary<string, int>();

        public StandInProfiler(HeapSnapshotWriter writer, string processWorkingDir)
        {
            this.writer = writer;
            this.logFile = Path.Combine(processWorkingDir, "profiler.log");
        }

        public bool Enabled { get; private set; }

        public void Log(string line)
        {
            lock (this.counts)
            {
                Console.Error.WriteLine("[profiler] " + line);
                File.AppendAllText(this.logFile, line + Environment.NewLine);
            }
        }

        private int Answer(string call, int result)
        {
            int count;
            lock (this.counts)
            {
                this.counts.TryGetValue(call, out count);
                this.counts[call] = ++count;
            }

            this.Log(string.Format("{0} #{1} -> {2} (profiling {3})", call, count, result, this.Enabled ? "on" : "off"));
            return result;
        }

        private int Enable(string call, bool enable)
        {
            this.Enabled = enable;
            return this.Answer(call, 0);
        }

        public int EnableTrace()
        {
            return this.Enable("EnableTrace", true);
        }

        public int DisableTrace()
        {
            return this.Enable("DisableTrace", false);
        }

        public int EnableSampling()
        {
            return this.Enable("EnableSampling", true);
        }

        public int DisableSampling()
        {
            return this.Enable("DisableSampling", false);
        }

        int IWorkstationProfiler.Enable()
        {
            return this.Enable("Enable", true);
        }

        int IWorkstationProfiler.Disable()
        {
            return this.Enable("Disable", false);
        }

        public int SendProfiledInformation()
        {
            return this.Answer("SendProfiledInformation", 0);
        }

        public int InduceGC()
        {
            GC.Collect();
            return this.Answer("InduceGC", 0);
        }

        /// <summary>
        /// Appends one snapshot of the kept objects; when asked to end the profilee, exits just
        /// after the answer has gone back.
        /// </summary>
        public int GetSnapshot(bool isTerminateProfilee)
        {
            var objects = this.writer.WriteSnapshot();
            var ret = this.Answer(string.Format("GetSnapshot({0}): {1} objects", isTerminateProfilee, objects), 0);
            if (isTerminateProfilee)
            {
                new Thread(() =>
                {
                    Thread.Sleep(500);
                    this.Log("terminated by GetSnapshot(true)");
                    Environment.Exit(0);
                }) { IsBackground = true }.Start();
            }

            return ret;
        }
    }
}
