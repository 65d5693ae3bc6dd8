/*
 * Builds an IController from a session configuration and a server address.
 */
namespace Telerik.JustTrace.Api.Session.Controller
{
    using System;

    public interface IProfilerControllerFactory
    {
        IController CreateController(SessionConfiguration config, Uri serverAddress);
    }
}
