/*
 * Declares a WCF service contract with one operation that launches an app by appUserModelId,
 * passing a session id and a controller endpoint URI string.
 */
namespace Telerik.JustTrace.Api.Session.Controller
{
    using System;
    using System.ServiceModel;

    [ServiceContract]
    public interface ILauncherService
    {
        [OperationContract]
        int Launch(string appUserModelId, Guid sessionId, string controllerSvcEndPointUriString);
    }
}
