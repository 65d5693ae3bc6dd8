/*
 * Activates a Windows Store app target for a session and returns its process id through an out
 * parameter.
 */
namespace Telerik.JustTrace.Api.Session.Targets
{
    public interface IApplicationActivationManager
    {
        void ActivateApplication(WindowsStoreAppTargetInfo targetInfo, SessionConfiguration config, out uint processId);
    }
}
