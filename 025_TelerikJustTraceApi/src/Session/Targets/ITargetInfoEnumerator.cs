/*
 * Lists running processes as existing targets, filtered by combinable flags.
 */
namespace Telerik.JustTrace.Api.Session.Targets
{
    using System;
    using System.Collections.Generic;

    [Flags]
    public enum TargetEnumerationFlags
    {
        None = 0,
        OnlyCurrentSession = 1,
        OmitNet2 = 2,
        OnlyNative = 4
    }

    public interface ITargetInfoEnumerator
    {
        /// <summary>
        /// The flags default to 0, which equals None.
        /// </summary>
        IList<ExistingTargetInfo> GetRunningProcesses(TargetEnumerationFlags flags = 0);
    }
}
