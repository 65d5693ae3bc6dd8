/*
 * Represents a process to be profiled that can be started and stopped and raises Started and
 * Stopped events. It exposes the process, its names and id, its target info and its session info.
 */
namespace Telerik.JustTrace.Api.Session.Targets
{
    using System;
    using System.Diagnostics;

    public interface ITarget : IDisposable
    {
        bool Start();

        void Stop();

        event EventHandler<TargetEventArgs> Started;
        event EventHandler<TargetEventArgs> Stopped;

        string TitleName { get; }

        string ProcessName { get; }

        int ProcessId { get; }

        Process Process { get; }

        TargetInfoBase TargetInfo { get; }

        ISessionInfo SessionInfo { get; }
    }
}
