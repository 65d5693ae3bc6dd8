/*
 * Sends control commands to a profiled process; each command returns an int result.
 */
namespace Telerik.JustTrace.Api.Session.Controller
{
    public interface IController
    {
        int EnableProfiler();

        int DisableProfiler();

        int GetSnapshot(bool isTerminateProfilee);

        int InduceGC();

        int TerminateProcess();
    }
}
