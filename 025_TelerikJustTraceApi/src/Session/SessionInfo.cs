using System;
using System.Linq;
using System.Xml.Linq;
using Telerik.JustTrace.Api.Data.Performance;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Session.Targets;

namespace Telerik.JustTrace.Api.Session
{
    /// <summary>
    /// Represents persisted information about a session.
    /// </summary>
    public class SessionInfo : ISessionInfo
    {
        /// <summary>
        /// Access the schema version number
        /// </summary>
        public int Version
        { 
            get; set;
        }
        /// <summary>
        /// Gets all older/legacy versions.
        /// </summary>
        public string LegacyVersion
        {
            get; set;
        }

        /// <summary>
        /// Gets the name of the process that the session is attached to.
        /// </summary>
        public string ProcessName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the id of the process that the session is attached to.
        /// </summary>
        public int ProcessId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the title of the process.
        /// </summary>
        public string TitleName 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets the id of the session.
        /// </summary>
        public Guid SessionId 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets the GUID of the profiler to which the session is attached.
        /// </summary>
        public Guid ProfilerGuid 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets when the session started.
        /// </summary>
        public DateTime StartTime 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets when the session ended.
        /// </summary>
        public DateTime? EndTime
        {
            get;
            set;
        }

        public SessionInfo()
        {
            // Schema version written by this code; ReadFromXml replaces it with the version stored
            // in the XML.
            Version = 19;
        }

        /// <summary>
        /// Returns the session information in XML format.
        /// </summary>
        /// <returns>An XML representation of the session information.</returns>
        public XElement GetAsXml()
        {
            return GetAsXml(null);
        }

        /// <summary>
        /// Returns the session information in XML format.
        /// </summary>
        /// <returns>An XML representation of the session information.</returns>
        public XElement GetAsXml(ITarget target)
        {
            // A session still running has no end time, so the current time is written.
            DateTime endTime = (EndTime != null) ? EndTime.Value : DateTime.Now;
            XElement xml = new XElement("Config",
                new XElement("VersionNumber", Version),
                new XElement("SessionId", SessionId.ToString("B")),
                new XElement("ProfilerGuid", ProfilerGuid.ToString("B")),
                new XElement("ProcessId", (target != null) ? target.ProcessId : ProcessId),
                new XElement("ProcessName", (target != null) ? target.ProcessName : ProcessName),
                new XElement("TitleName", (target != null) ? target.TitleName : TitleName),
                new XElement("StartTime", StartTime.Ticks.ToString()),
                new XElement("EndTime", endTime.Ticks.ToString()));

            return xml;
        }

        /// <summary>
        /// Creates a SessionInfo instance from an XML string.
        /// </summary>
        /// <param name="xml">The XML string representing a SessionInfo.</param>
        /// <returns>The session info instance.</returns>
        public static SessionInfo ReadFromXml(XElement xml)
        {
            Guid profGuid = new Guid(xml.Element("ProfilerGuid").Value);
            string processName = xml.Element("ProcessName").Value;
            // TitleName is optional; when it is missing or empty the process name is used as the
            // title.
            string titleName = xml.Element("TitleName") != null ? xml.Element("TitleName").Value : string.Empty;
            int id = -1;
            // An unparsable id or time becomes 0 through TryParse instead of throwing.
            int.TryParse(xml.Element("ProcessId").Value, out id);
            long timeStart = 0;
            long.TryParse(xml.Element("StartTime").Value, out timeStart);
            long timeEnd = 0;

            XElement endElement = xml.Element("EndTime");
            if (endElement != null)
            {
                long.TryParse(xml.Element("EndTime").Value, out timeEnd);
            }

            XElement versionNumberElement = xml.Element("VersionNumber");
            int versionNumber;
            string legacyVersion = null;

            // Newer files store an integer VersionNumber; older ones have only a Version string,
            // handled below.
            if (versionNumberElement != null)
            {
                versionNumber = int.Parse(versionNumberElement.Value);
            }
            else
            {
                XElement element = xml.Element("Version");
                legacyVersion = element.Value;

                // These profiler and version pairs are treated as the listed combined legacy
                // string before it is mapped to a number.
                if ((legacyVersion == "1.2.2.6" && profGuid != ProfilerFactory.MemoryProfilerGuid)
                    || (legacyVersion == "1.2.3.1" && profGuid == ProfilerFactory.MemoryProfilerGuid))                    
                {
                    legacyVersion = "1.2.2.6 1.2.2.6 1.2.3.1 ";
                }

                if (legacyVersion.Length == 7) //Old memory profiler only
                {
                    return null;
                }

                versionNumber = Data.FileSnapshot.LegacyCompatibilitySchemaConverter.GetVersionNumber(legacyVersion);
            }

            SessionInfo info = new SessionInfo()
            {
                Version = versionNumber,
                LegacyVersion = legacyVersion,
                SessionId = new Guid(xml.Element("SessionId").Value),
                ProfilerGuid = profGuid,
                ProcessName = processName,
                ProcessId = id,
                TitleName = (string.IsNullOrEmpty(titleName)) ? processName : titleName,
                StartTime = new DateTime(timeStart),
                EndTime = new DateTime(timeEnd)
            };

            return info;
        }
	}
}
