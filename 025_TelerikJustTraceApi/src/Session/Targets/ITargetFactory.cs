/*
 * Creates a target either from target info or from a process id with an isExisting flag; both
 * overloads also take a configuration and a controller service.
 */
namespace Telerik.JustTrace.Api.Session.Targets
{
    using Telerik.JustTrace.Api.Session.Controller;

    public interface ITargetFactory
    {
        ITarget GetTarget(TargetInfoBase targetInfo, SessionConfiguration config, ProfilerControllerService targetProvider);

        ITarget GetTarget(int processId, bool isExisting, SessionConfiguration config, ProfilerControllerService targetProvider);
    }
}
