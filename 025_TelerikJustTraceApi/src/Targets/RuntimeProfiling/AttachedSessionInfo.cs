namespace Telerik.JustTrace.Api.Targets.RuntimeProfiling
{
    /// <summary>
    /// The profiler and session (as the profilee's environment holds them) of a process that
    /// has a profiler attached.
    /// </summary>
    public class AttachedSessionInfo
    {
        public AttachedSessionInfo(string profilerId, string sessionId)
        {
            this.ProfilerId = profilerId;
            this.SessionId = sessionId;
        }

        public string ProfilerId { get; private set; }

        public string SessionId { get; private set; }
    }
}
