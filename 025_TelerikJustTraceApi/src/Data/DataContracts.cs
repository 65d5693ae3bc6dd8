/*
 * Declares the enums and interfaces shared by the profiling API's data layer: snapshot identity,
 * process metadata lookups, call tree and method list loaders, and callbacks for analysing call
 * tree nodes. None of it holds behaviour.
 */
namespace Telerik.JustTrace.Api.Data
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Telerik.JustTrace.Api.Data.Performance;
    using Telerik.JustTrace.Api.Session;

    /// <summary>
    /// Kinds of profiling data a snapshot holds; memory and sampling data may come together.
    /// </summary>
    [Flags]
    public enum SnapshotType
    {
        /// <summary>
        /// The values are distinct bits so that kinds can be combined; Sampling | Memory is 6 and
        /// tests true for both.
        /// </summary>
        Tracing = 1,
        Sampling = 2,
        Memory = 4
    }

    /// <summary>
    /// A snapshot of a session, a process or a thread.
    /// </summary>
    public interface ISnapshot : IDisposable
    {
        Guid Id { get; }

        DateTime Timestamp { get; }
    }

    /// <summary>
    /// Metadata of a profiled process, by id.
    /// </summary>
    public interface IProcessMetadata
    {
        int ProcessId { get; }

        ConcurrentDictionary<uint, AppDomainInfo> AppDomains { get; }

        /// <summary>
        /// This is a two-level map: the outer key is a uint and the inner key a ulong, so a lookup
        /// needs both keys.
        /// </summary>
        ConcurrentDictionary<uint, ConcurrentDictionary<ulong, Performance.AssemblyInfo>> Assemblies { get; }

        ConcurrentDictionary<ulong, Performance.ClassInfo> Classes { get; }

        ConcurrentDictionary<ulong, FunctionInfo> Functions { get; }

        ConcurrentDictionary<uint, ModuleInfo> Modules { get; }

        Performance.AssemblyInfo GetAssemblyById(uint assemblyId);

        string GenerateFunctionName(ulong functionId);
    }

    /// <summary>
    /// Reads the call tree of one thread snapshot.
    /// </summary>
    public interface ICallTreeLoader : IDisposable
    {
        /// <summary>
        /// Unlike the other members, this one is settable. GetMethodInstances still takes its
        /// thread snapshot as an argument.
        /// </summary>
        ThreadSnapshot ThreadSnapshot { get; set; }

        long TimeElapsed { get; }

        long TimeSuspended { get; }

        CallTree GetRoot();

        IList<CallTree> GetChildren(CallTreeNodeHandleBase handle);

        CallTree GetParent(CallTreeNodeHandleBase handle);

        IEnumerable<CallStack> GetMethodInstances(ThreadSnapshot threadSnapshot, uint functionId, bool removeDuplicateHashes);
    }

    public interface IMethodListLoader : IDisposable
    {
        IList<MethodListEntry> GetMethodList();
    }

    public interface IAllocatedObjectsLoader : IDisposable
    {
    }

    public interface IPerformanceCallTreeNodeHandle
    {
        CallTreeNode.PerformanceCallTreeNode Node { get; }

        HeaderInfo HeaderInfo { get; }

        IPerformanceCallTreeNodeHandle CachedParent { get; set; }
    }

    public interface IPerformanceCallTreeLoader : ICallTreeLoader
    {
        /// <summary>
        /// Yields handles rather than CallTree objects, so callers get the node and header info
        /// that IPerformanceCallTreeNodeHandle exposes.
        /// </summary>
        IEnumerable<IPerformanceCallTreeNodeHandle> EnumerateAllCallTreeNodes();
    }

    /// <summary>
    /// Receives every call tree node of a thread during ThreadSnapshot.StartAnalysis.
    /// </summary>
    public interface IPerformanceAnalysisSubscriber
    {
        void StartAnalysisForThreadCallback(ThreadSnapshot threadSnapshot);

        void AnalyzeHandleCallback(IPerformanceCallTreeNodeHandle handle, ThreadSnapshot threadSnapshot);

        void EndAnalysisForThreadCallback(ThreadSnapshot threadSnapshot);
    }

    public interface ICheckpointHeader
    {
        DateTime Timestamp { get; }

        DateTime TimeCheckpointStarted { get; }
    }

    [Flags]
    public enum ThreadContextStateFlags : uint
    {
        /// <summary>
        /// None is the only member, so 0 is the only named state.
        /// </summary>
        None = 0
    }

    public enum FunctionKind : uint
    {
        /// <summary>
        /// The values are 0, 1 and 2 and the enum has no Flags attribute, so each function has one
        /// kind rather than a combination.
        /// </summary>
        Regular = 0,
        Native = 1,
        NativeUnresolved = 2
    }

    [Flags]
    public enum AssemblyFlags : uint
    {
        None = 0,
        /// <summary>
        /// Test the bit with (flags &amp; AssemblyFlags.NonUserCode) != 0; None means the bit is
        /// clear.
        /// </summary>
        NonUserCode = 1
    }
}

namespace Telerik.JustTrace.Api.Data.Performance
{
    public interface IClassInfo
    {
    }
}
