/*
 * Attaches to one session and later detaches from it.
 */
namespace Telerik.JustTrace.Api.Session
{
    public interface ISessionControlShim
    {
        void Attach(ISession session);

        void Detach();
    }
}
