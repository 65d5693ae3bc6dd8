/*
 * Extends the process enumerator with a list of Windows services as targets.
 */
namespace Telerik.JustTrace.Api.Session.Targets
{
    using System.Collections.Generic;

    public interface IWindowsServicesTargetInfoEnumerator : ITargetInfoEnumerator
    {
        List<WindowsServiceTargetInfo> GetWindowsServices();
    }
}
