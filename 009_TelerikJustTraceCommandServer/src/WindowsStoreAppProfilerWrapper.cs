using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using Telerik.JustTrace.CommandServer.Interop;

namespace Telerik.JustTrace.CommandServer
{
    /// <summary>
    /// Stands in every profiler slot when a Windows Store app is profiled: the profiler inside the
    /// app cannot be called through COM, so each command goes through the run's named objects (the
    /// ones the profiling session creates). The command is written into the "{S}" mapping while
    /// "{S}-Mx" is held, "{S}-A2C" is set, and the profiler's answer is read once it sets "{S}-C2A".
    /// The command and answer sit in the last eight bytes of the mapping; the reported process ids
    /// fill it from the start.
    /// </summary>
    internal class WindowsStoreAppProfilerWrapper : IPerformanceProfiler, ISamplingProfiler, IMemoryProfiler, IWorkstationProfiler
    {
        private const int MappingSize = 64 * 1024;
        private const int CommandOffset = MappingSize - 8;
        private const int ResultOffset = MappingSize - 4;
        private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(30);

        private enum Command
        {
            EnableTrace = 1,
            DisableTrace,
            EnableSampling,
            DisableSampling,
            SendProfiledInformation,
            GetSnapshot,
            GetSnapshotAndTerminate,
            InduceGC,
            EnableWorkstationProfiler,
            DisableWorkstationProfiler,
        }

        private readonly string sessionNamePrefix;
        private readonly object sync = new object();

        public WindowsStoreAppProfilerWrapper(Guid sessionId)
        {
            this.sessionNamePrefix = sessionId.ToString("B").ToUpper();
        }

        /// <summary>
        /// Returns the profiler's answer, or -1 when the objects are missing or no answer comes.
        /// </summary>
        private int Send(Command command)
        {
            lock (this.sync)
            {
                try
                {
                    using (var mmf = MemoryMappedFile.OpenExisting(this.sessionNamePrefix))
                    using (var accessor = mmf.CreateViewAccessor(0, MappingSize, MemoryMappedFileAccess.ReadWrite))
                    using (var mutex = Mutex.OpenExisting(this.sessionNamePrefix + "-Mx"))
                    using (var api2Core = EventWaitHandle.OpenExisting(this.sessionNamePrefix + "-A2C"))
                    using (var core2Api = EventWaitHandle.OpenExisting(this.sessionNamePrefix + "-C2A"))
                    {
                        core2Api.Reset();
                        mutex.WaitOne();
                        try
                        {
                            accessor.Write(CommandOffset, (int)command);
                            accessor.Write(ResultOffset, -1);
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }

                        api2Core.Set();
                        if (!core2Api.WaitOne(ReplyTimeout))
                        {
                            DebugConsole.OutputDebugString("JTCS: no answer to " + command);
                            return -1;
                        }

                        mutex.WaitOne();
                        try
                        {
                            return accessor.ReadInt32(ResultOffset);
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugConsole.OutputDebugString("JTCS: " + ex.ToString());
                    return -1;
                }
            }
        }

        public int EnableTrace()
        {
            return this.Send(Command.EnableTrace);
        }

        public int DisableTrace()
        {
            return this.Send(Command.DisableTrace);
        }

        public int InduceGC()
        {
            return this.Send(Command.InduceGC);
        }

        public int EnableSampling()
        {
            return this.Send(Command.EnableSampling);
        }

        public int DisableSampling()
        {
            return this.Send(Command.DisableSampling);
        }

        public int SendProfiledInformation()
        {
            return this.Send(Command.SendProfiledInformation);
        }

        public int GetSnapshot(bool isTerminateProfilee)
        {
            return this.Send(isTerminateProfilee ? Command.GetSnapshotAndTerminate : Command.GetSnapshot);
        }

        int IWorkstationProfiler.Enable()
        {
            return this.Send(Command.EnableWorkstationProfiler);
        }

        int IWorkstationProfiler.Disable()
        {
            return this.Send(Command.DisableWorkstationProfiler);
        }
    }
}
