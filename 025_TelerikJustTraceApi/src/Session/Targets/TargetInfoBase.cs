namespace Telerik.JustTrace.Api.Session.Targets
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// What a session profiles: a program to start, a running process, a service, an IIS or
    /// Store application, or saved data. The session calls SetupSession before the target is
    /// made and CleanupSession when it closes.
    /// </summary>
    public abstract class TargetInfoBase : ICloneable, INotifyPropertyChanged
    {
        protected TargetInfoBase()
        {
        }

        protected TargetInfoBase(MachineInfo machine)
        {
            this.Machine = machine;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MachineInfo Machine { get; set; }

        public abstract int ProcessId { get; set; }

        public abstract bool IsExisting { get; }

        public abstract TargetType Type { get; }

        /// <summary>
        /// Whether the session starts (or attaches to) a profilee when it opens.
        /// </summary>
        public virtual bool ShouldStartProfilee
        {
            get { return true; }
        }

        public abstract object Clone();

        public void CopyFrom(TargetInfoBase info)
        {
            this.Machine = info.Machine;
        }

        public virtual void SetupSession(ISession session)
        {
        }

        public virtual void CleanupSession(ISession session)
        {
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A process of saved data, as a saved session lists it.
    /// </summary>
    public class OfflineTargetInfo : TargetInfoBase
    {
        public string Caption { get; set; }

        public override int ProcessId { get; set; }

        public string WorkingFolder { get; set; }

        public override bool IsExisting
        {
            get { return false; }
        }

        public override TargetType Type
        {
            get { return TargetType.Unknown; }
        }

        public override bool ShouldStartProfilee
        {
            get { return false; }
        }

        public override object Clone()
        {
            var copy = new OfflineTargetInfo { Caption = this.Caption, ProcessId = this.ProcessId, WorkingFolder = this.WorkingFolder };
            copy.CopyFrom(this);
            return copy;
        }
    }

    /// <summary>
    /// A process of saved data: nothing runs, only its names and session info are known.
    /// </summary>
    public class OfflineTarget : ITarget
    {
        public OfflineTarget(OfflineTargetInfo info)
        {
            this.OfflineInfo = info;
        }

        public event EventHandler<TargetEventArgs> Started;

        public event EventHandler<TargetEventArgs> Stopped;

        public OfflineTargetInfo OfflineInfo { get; private set; }

        public TargetInfoBase TargetInfo
        {
            get { return this.OfflineInfo; }
        }

        public string ProcessName { get; set; }

        public string TitleName { get; set; }

        public ISessionInfo SessionInfo { get; set; }

        public int ProcessId
        {
            get { return this.OfflineInfo.ProcessId; }
        }

        public System.Diagnostics.Process Process
        {
            get { return null; }
        }

        public bool Start()
        {
            return false;
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
