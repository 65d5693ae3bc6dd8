/*
 * Holds the MachineInfo passed to its constructor and has no members beyond that constructor.
 */
namespace Telerik.JustTrace.Api.Session.Targets
{
    public class RemoteTargetInfoEnumerator
    {
        private readonly MachineInfo machineInfo;

        public RemoteTargetInfoEnumerator(MachineInfo machineInfo)
        {
            this.machineInfo = machineInfo;
        }
    }
}
