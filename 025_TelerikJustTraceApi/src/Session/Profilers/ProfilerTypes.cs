/*
 * Lists four profiler kinds with explicit values from zero to three.
 */
namespace Telerik.JustTrace.Api.Session.Profilers
{
    public enum ProfilerTypes
    {
        Tracing = 0,
        Sampling = 1,
        Memory = 2,
        Workstation = 3
    }
}
