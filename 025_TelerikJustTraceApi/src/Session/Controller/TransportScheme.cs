/*
 * Enumerates four transport schemes: HTTP, IPC, TCP and MSMQ.
 */
namespace Telerik.JustTrace.Api.Session.Controller
{
    public enum TransportScheme
    {
        Http,
        Ipc,
        Tcp,
        Msmq
    }
}
