/*
 * Names the runtime a profiled target uses: standard CLR or Silverlight.
 */
namespace Telerik.JustTrace.Api.Targets.RuntimeProfiling
{
    public enum ClrVersion
    {
        Standard,
        Silverlight
    }
}
