/*
 * Tests saving and loading offline memory-profiler sessions with xUnit, giving each test instance
 * its own temporary folder that the constructor creates and Dispose deletes. A helper builds
 * session XML from SessionInfo plus a Targets element. Tests zip that XML for LoadSession, read it
 * directly with ReadFromXml, or edit it to check legacy version mapping. Others check how
 * ApplyStartEndTime merges time spans and how the saved-file extension depends on the profiler
 * guid.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ionic.Zip;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Data.SavedSession;
using Telerik.JustTrace.Api.Session;
using Telerik.JustTrace.Api.Session.Profilers;
using Telerik.JustTrace.Api.Session.Targets;
using Xunit;

namespace Profiler.Tests.Part025
{
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// The "N" format GUID gives every test instance a distinct folder, so repeated or parallel
        /// runs never share files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "jt-session-" + Guid.NewGuid().ToString("N"));

        public SessionTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            // The recursive delete also removes the working folders that LoadSession unpacks under
            // root.
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>
        /// Offline configuration with a local-machine target, used wherever no live process is
        /// profiled.
        /// </summary>
        private static MemoryProfilerSession OfflineSession()
        {
            var config = new SessionConfiguration { ProfilerGuid = ProfilerFactory.MemoryProfilerGuid, IsOffline = true };
            return new MemoryProfilerSession(new OfflineTargetInfo { Machine = MachineInfo.LocalMachine }, config);
        }

        /// <summary>
        /// Writes session.xml into root, overwriting any earlier copy, and returns its path; the
        /// extra Targets element carries the TitleName the loader turns into the target caption.
        /// </summary>
        private string WriteSessionXml(Guid sessionId, string titleName)
        {
            var info = new SessionInfo { SessionId = sessionId, ProfilerGuid = ProfilerFactory.MemoryProfilerGuid, ProcessId = 12, ProcessName = "app", StartTime = new DateTime(2021, 1, 1), EndTime = new DateTime(2021, 1, 2) };
            var xml = info.GetAsXml();
            xml.Add(new XElement("Targets", new XElement("Target", new XAttribute("ProcessId", "12"), new XAttribute("ProcessName", "app"), new XAttribute("TitleName", titleName))));
            string file = Path.Combine(root, "session.xml");
            // Encoding.Unicode.GetBytes yields UTF-16 little-endian bytes without a byte order
            // mark.
            File.WriteAllBytes(file, Encoding.Unicode.GetBytes(xml.ToString()));
            return file;
        }

        [Fact]
        public void LoadSessionUnpacksIntoTheTargetsWorkingFolder()
        {
            var sessionId = Guid.NewGuid();
            // The title is empty here, and the caption assertion below expects "app", so the
            // loader falls back to the process name.
            WriteSessionXml(sessionId, "");
            string zipFile = Path.Combine(root, "saved.jtm");
            using (var zip = new ZipFile())
            {
                // An empty directory path puts session.xml at the archive root, next to data.dat.
                zip.AddFile(Path.Combine(root, "session.xml"), "");
                zip.AddEntry("data.dat", "payload");
                zip.Save(zipFile);
            }

            var session = OfflineSession();
            string work = Path.Combine(root, "work");
            Directory.CreateDirectory(work);
            SavedSessionUtility.LoadSession(session, work, zipFile);

            var target = session.TargetProcesses.Single();
            Assert.Equal(sessionId, session.Id);
            Assert.Equal(12, target.Target.ProcessId);
            Assert.Equal("app", ((OfflineTarget)target.Target).OfflineInfo.Caption);
            Assert.IsType<MemoryProfiler>(target.DefaultProfiler);
            // The expected folder name joins the process id and the braced "B" form of the session
            // id, giving "12_{...}" under the working folder.
            Assert.Equal(Path.Combine(work, "12_" + sessionId.ToString("B")), target.ProcessWorkingDir);
            Assert.Equal("payload", File.ReadAllText(Path.Combine(target.ProcessWorkingDir, "data.dat")));
            // Open on a session loaded from a file is expected to return false.
            Assert.False(session.Open());
        }

        [Fact]
        public void ReadFromXmlTakesTheTitleAndRejectsBrokenFiles()
        {
            var session = OfflineSession();
            session.ReadFromXml(WriteSessionXml(Guid.NewGuid(), "Main Window"), root);
            Assert.Equal("Main Window", ((OfflineTarget)session.TargetProcesses.Single().Target).OfflineInfo.Caption);
            Assert.Equal(new DateTime(2021, 1, 1), session.StartTime);

            File.WriteAllText(Path.Combine(root, "bad.xml"), "<Config/>");
            // A root element lacking the session fields must raise SnapshotLoadingFailedException
            // rather than produce a partial session.
            Assert.Throws<SnapshotLoadingFailedException>(() => OfflineSession().ReadFromXml(Path.Combine(root, "bad.xml"), root));
        }

        [Fact]
        public void ApplyStartEndTimeOnlyWidensTheSpan()
        {
            var session = OfflineSession();
            // Trace: this sets 10:00–10:30; the next call moves the start to 9:50 but keeps the
            // end, since 10:20 is earlier; the third ignores 9:55 as later than 9:50, and its null
            // end leaves 10:30.
            session.ApplyStartEndTime(new DateTime(2021, 1, 1, 10, 0, 0), new DateTime(2021, 1, 1, 10, 30, 0));
            session.ApplyStartEndTime(new DateTime(2021, 1, 1, 9, 50, 0), new DateTime(2021, 1, 1, 10, 20, 0));
            session.ApplyStartEndTime(new DateTime(2021, 1, 1, 9, 55, 0), null);
            Assert.Equal(new DateTime(2021, 1, 1, 9, 50, 0), session.StartTime);
            Assert.Equal(new DateTime(2021, 1, 1, 10, 30, 0), session.EndTime);
        }

        [Fact]
        public void SessionInfoXmlRoundTripsAndMapsLegacyVersions()
        {
            var info = new SessionInfo { SessionId = Guid.NewGuid(), ProfilerGuid = ProfilerFactory.TracingProfilerGuid, ProcessId = 3, ProcessName = "p", TitleName = "", StartTime = new DateTime(2020, 5, 5), EndTime = new DateTime(2020, 5, 6) };
            var read = SessionInfo.ReadFromXml(info.GetAsXml());
            // 19 is the version the current writer emits, and LegacyVersion stays null while a
            // VersionNumber element is present.
            Assert.Equal(19, read.Version);
            Assert.Null(read.LegacyVersion);
            Assert.Equal(info.SessionId, read.SessionId);
            Assert.Equal("p", read.TitleName);
            Assert.Equal(info.EndTime, read.EndTime);

            var legacy = info.GetAsXml();
            // Swapping VersionNumber for a dotted Version string makes the reader treat the XML as
            // legacy, mapping it to LastSchemalessVersion with a negative Version.
            legacy.Element("VersionNumber").Remove();
            legacy.Add(new XElement("Version", "1.2.2.6"));
            read = SessionInfo.ReadFromXml(legacy);
            Assert.Equal(LegacyCompatibilitySchemaConverter.LastSchemalessVersion, read.LegacyVersion);
            Assert.True(read.Version < 0);

            legacy.Element("ProfilerGuid").Value = ProfilerFactory.MemoryProfilerGuid.ToString("B");
            Assert.Null(SessionInfo.ReadFromXml(legacy)); // old memory profiler format
        }

        [Fact]
        public void SessionExtensionFollowsTheProfiler()
        {
            Assert.Equal("jtm", SavedSessionUtility.GetSessionExtension(ProfilerFactory.MemoryProfilerGuid));
            Assert.Equal("jts", SavedSessionUtility.GetSessionExtension(ProfilerFactory.SamplingProfilerGuid));
            Assert.Equal("jtt", SavedSessionUtility.GetSessionExtension(ProfilerFactory.TracingProfilerGuid));
            // Assert.Throws matches the exact type, so a plain Exception is required, not a
            // subclass.
            Assert.Throws<Exception>(() => SavedSessionUtility.GetSessionExtension(ProfilerFactory.WorkstationProfilerGuid));
            // SaveSession is expected to return null for a freshly created offline session.
            Assert.Null(SavedSessionUtility.SaveSession(root, OfflineSession()));
        }
    }
}
