/*
 * Distinguishes Windows Store targets, value 1, from unknown ones, value 0.
 */
namespace Telerik.JustTrace.Api.Session.Targets
{
    public enum TargetType
    {
        Unknown = 0,
        WindowsStore = 1
    }
}
