/*
 * Defines a profiling session that opens and closes, tracks its target processes and reports
 * property changes. It raises events when a target is reported, the session opens, is closing or
 * has closed, and a snapshot starts or is created. It lets callers enable or disable profiling,
 * force garbage collection and take snapshots. It also reads and writes its data as XML.
 */
namespace Telerik.JustTrace.Api.Session
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using Telerik.JustTrace.Api.Data;
    using Telerik.JustTrace.Api.Session.Profilers;
    using Telerik.JustTrace.Api.Session.Targets;

    public interface ISession : INotifyPropertyChanged, IDisposable
    {
        IList<ProfiledTarget> TargetProcesses { get; }

        bool IsTargetReported { get; }

        TargetInfoBase TargetInfo { get; }

        SessionConfiguration Config { get; }

        Guid Id { get; }

        DateTime StartTime { get; }

        DateTime? EndTime { get; }

        event EventHandler<ProfiledTargetReportedEventArgs> TargetReported;

        event EventHandler<SessionOpenedEventArgs> Opened;

        event EventHandler<SessionClosingEventArgs> Closing;

        event EventHandler<SessionClosedEventArgs> Closed;

        event EventHandler<SnapshotCreatedEventArgs> SnapshotCreated;

        event EventHandler<SnapshotStartedEventArgs> SnapshotStarted;

        bool Open();

        void Close();

        /// <summary>
        /// There are two snapshot overloads: one takes options and a process id, the other a window
        /// between a start and an end time.
        /// </summary>
        ISnapshot GetSnapshot(GetSnapshotOptions options, int processId);

        ISnapshot GetSnapshot(DateTime start, DateTime end);

        ISessionInfo GetSessionInfo();

        int InduceGC();

        int Enable();

        int Disable();

        string GetAsXml(ITarget target);
        void ReadFromXml(string xmlFileName, string workingFolder);
        void CheckSessionExited();
        /// <summary>
        /// Enable also has an overload that takes a process id; Disable has none.
        /// </summary>
        int Enable(int processId);
    }
}
