/*
 * Resolves a target's profiler version: the attached session's Version, or the fixed value 0x13
 * when SessionInfo is null.
 */
namespace Telerik.JustTrace.Api.Session.Targets
{
    public static class ITargetExtensions
    {
        public static int GetProfilerVersion(this ITarget target)
        {
            if (target.SessionInfo != null)
            {
                return target.SessionInfo.Version;
            }
            else
            {
                return 0x13;
            }
        }
    }
}
