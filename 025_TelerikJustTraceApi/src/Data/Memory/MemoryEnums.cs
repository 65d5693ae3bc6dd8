namespace Telerik.JustTrace.Api.Data.Memory
{
    using System;

    /// <summary>
    /// Tag byte that starts each record of the memory profiler's data file.
    /// </summary>
    public enum MemoryProfilerMessageType : byte
    {
        MT_Unknown = 0,
        MT_GCStarted,
        MT_GCFinished,
        MT_ObjectRefs,
        MT_ClassInfo,
        MT_ClassLayout,
        MT_ThreadCreated,
        MT_ThreadDestroyed,
        MT_RootRefs,
        MT_AssemblyInfo,
        MT_GenerationBounds,
        MT_ObjectSize,
        MT_StringValues,
        MT_StaticField
    }

    /// <summary>
    /// What kind of GC root holds an object (the values the CLR profiling API reports).
    /// </summary>
    public enum GcRootKind : byte
    {
        Other = 0,
        Stack = 1,
        Finalizer = 2,
        Handle = 3
    }

    [Flags]
    public enum GcRootFlag : byte
    {
        None = 0,
        Pinning = 1,
        WeaklyReachable = 2,
        Interior = 4,
        RefCounted = 8
    }

    /// <summary>
    /// How a reference from one object to another was found.
    /// </summary>
    public enum ReferenceKind
    {
        Unknown,
        InstanceField,
        StaticField,
        ArrayElement
    }

    /// <summary>
    /// Layout record that follows an object's references in the data file.
    /// </summary>
    public enum TypeLayoutKind : byte
    {
        NoLayout = 0,
        Class = 1,
        ValueType = 2,
        Array = 3
    }
}
