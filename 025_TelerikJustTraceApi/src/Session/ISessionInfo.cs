/*
 * Describes a session's version, process id and names, session and profiler ids, and start and end
 * times, and can be written out as XML.
 */
namespace Telerik.JustTrace.Api.Session
{
    using System;
    using System.Xml.Linq;

    using Telerik.JustTrace.Api.Session.Targets;

    public interface ISessionInfo
    {
        int Version { get; }
        int ProcessId { get; }
        string ProcessName { get; }
        string TitleName { get; }
        /// <summary>
        /// SessionId is the only settable property.
        /// </summary>
        Guid SessionId { get; set; }
        Guid ProfilerGuid { get; }
        DateTime StartTime { get; }
        DateTime? EndTime { get; }

        XElement GetAsXml();
        XElement GetAsXml(ITarget target);
    }
}
