/*
 * Four WCF proxies, each built from a caller-supplied binding and endpoint address, forward
 * profiler control commands to their service contracts. Each call goes through the ClientBase
 * channel and returns the service's int result unchanged; the async forms return the channel's
 * task. No state is kept apart from the channel that ClientBase owns. Transport and service
 * failures come out of the channel as exceptions, not as return values.
 */
namespace Telerik.JustTrace.Api.WCFCommandService
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading.Tasks;

    /// <summary>
    /// WCF client of IMemoryCommandServer; every call goes to the channel.
    /// </summary>
    public class MemoryCommandServerClient : ClientBase<IMemoryCommandServer>, IMemoryCommandServer
    {
        /// <summary>
        /// The binding and address must match the host's endpoint for IMemoryCommandServer, or the
        /// first call fails.
        /// </summary>
        public MemoryCommandServerClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Asks the remote side to close its memory command server. This proxy's own channel stays
        /// open until it is closed through ClientBase.
        /// </summary>
        public int CloseMemoryCommandServer()
        {
            return Channel.CloseMemoryCommandServer();
        }

        /// <summary>
        /// The flag goes to the service as is; the int the service answers is passed back unread.
        /// </summary>
        public int GetMemoryProfilerSnapshot(bool isTerminateProfilee)
        {
            return Channel.GetMemoryProfilerSnapshot(isTerminateProfilee);
        }

        public int InduceGC()
        {
            return Channel.InduceGC();
        }
    }

    /// <summary>
    /// WCF client of ITracingCommandServer; every call goes to the channel.
    /// </summary>
    public class PerformaceCommandServerClient : ClientBase<ITracingCommandServer>, ITracingCommandServer
    {
        /// <summary>
        /// Same pattern as the memory client, for the ITracingCommandServer contract.
        /// </summary>
        public PerformaceCommandServerClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public int ClosePerformaceCommandServer()
        {
            return Channel.ClosePerformaceCommandServer();
        }

        /// <summary>
        /// Enable and disable are separate service operations. Nothing here tracks which one was
        /// sent last.
        /// </summary>
        public int EnableTrace()
        {
            return Channel.EnableTrace();
        }

        public int DisableTrace()
        {
            return Channel.DisableTrace();
        }

        /// <summary>
        /// Takes the same terminate flag as the memory snapshot call, on the tracing contract.
        /// </summary>
        public int GetTracingProfilerSnapshot(bool isTerminateProfilee)
        {
            return Channel.GetTracingProfilerSnapshot(isTerminateProfilee);
        }

        public int InduceGC()
        {
            return Channel.InduceGC();
        }
    }

    /// <summary>
    /// WCF client of ISamplingCommandServer; every call goes to the channel.
    /// </summary>
    public class SamplingCommandServerClient : ClientBase<ISamplingCommandServer>, ISamplingCommandServer
    {
        /// <summary>
        /// Same pattern again, for the ISamplingCommandServer contract.
        /// </summary>
        public SamplingCommandServerClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public int CloseSamplingCommandServer()
        {
            return Channel.CloseSamplingCommandServer();
        }

        public int EnableSampling()
        {
            return Channel.EnableSampling();
        }

        public int DisableSampling()
        {
            return Channel.DisableSampling();
        }

        /// <summary>
        /// Takes no arguments; the service decides what it sends.
        /// </summary>
        public int SendProfiledInformation()
        {
            return Channel.SendProfiledInformation();
        }

        public int GetSamplingProfilerSnapshot(bool isTerminateProfilee)
        {
            return Channel.GetSamplingProfilerSnapshot(isTerminateProfilee);
        }

        public int InduceGC()
        {
            return Channel.InduceGC();
        }
    }

    /// <summary>
    /// WCF client of IWorkstationProfilerCommandServer; every call goes to the channel.
    /// </summary>
    public class WorkstationProfilerCommandServerClient : ClientBase<IWorkstationProfilerCommandServer>, IWorkstationProfilerCommandServer
    {
        /// <summary>
        /// Unlike the other three clients, this one exposes each operation both synchronously and
        /// as a Task.
        /// </summary>
        public WorkstationProfilerCommandServerClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public int CloseWorkstationProfilerCommandServer()
        {
            return Channel.CloseWorkstationProfilerCommandServer();
        }

        /// <summary>
        /// The task comes straight from the channel, so awaiting it surfaces the same exceptions a
        /// synchronous call would throw.
        /// </summary>
        public Task<int> CloseWorkstationProfilerCommandServerAsync()
        {
            return Channel.CloseWorkstationProfilerCommandServerAsync();
        }

        public int EnableWorkstationProfiler()
        {
            return Channel.EnableWorkstationProfiler();
        }

        public Task<int> EnableWorkstationProfilerAsync()
        {
            return Channel.EnableWorkstationProfilerAsync();
        }

        public int DisableWorkstationProfiler()
        {
            return Channel.DisableWorkstationProfiler();
        }

        public Task<int> DisableWorkstationProfilerAsync()
        {
            return Channel.DisableWorkstationProfilerAsync();
        }

        /// <summary>
        /// The contract names this operation InduceGCWorkstationProfiler instead of InduceGC, so it
        /// does not share a member name with the other clients.
        /// </summary>
        public int InduceGCWorkstationProfiler()
        {
            return Channel.InduceGCWorkstationProfiler();
        }

        public Task<int> InduceGCWorkstationProfilerAsync()
        {
            return Channel.InduceGCWorkstationProfilerAsync();
        }
    }
}
