using System;
using System.Linq;
using System.Xml.Serialization;
using Telerik.JustTrace.Api.Session;

namespace Telerik.JustTrace.Api.Session.Targets
{
    /// <summary>
    /// Represents information about an existing target process.
    /// </summary>
    public class ExistingTargetInfo : TargetInfoBase, IEquatable<ExistingTargetInfo>
    {
        private int processId;
        private string processName;
        private string currentProfiler;
        private string processType;
        private string owner;
        private string[] clrVersions;


        public static readonly string CLRVersion2 = "v2";
        public static readonly string CLRVersion4 = "v4";
        /// <summary>
        /// ClrVersionsSummary value for a process whose CLR version is unknown; CopyFrom does not
        /// copy the versions in that case.
        /// </summary>
        public static readonly string CLRVersionUnknown = "Managed";

        /// <summary>
        /// Initializes a new instance of the <see cref="ExistingTargetInfo"/> class.
        /// </summary>
        public ExistingTargetInfo()
        { }

        /// <summary>
        /// Machine is passed to the base class; equality depends on it together with the process
        /// id.
        /// </summary>
        public ExistingTargetInfo(MachineInfo machineInfo) : base(machineInfo) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExistingTargetInfo"/> class.
        /// </summary>
        protected ExistingTargetInfo(ExistingTargetInfo info)
        {
            CopyFrom(info);
        }

        /// <summary>
        /// Copies the information from another object.
        /// </summary>
        /// <param name="info">The object to copy.</param>
        public void CopyFrom(ExistingTargetInfo info)
        {
            base.CopyFrom(info);

            this.ProcessName = info.ProcessName;
            this.WindowTitle = info.WindowTitle;
            this.ProcessOwner = info.ProcessOwner;
            // Versions from an unknown source do not overwrite versions already known here.
            if (info.ClrVersionsSummary != CLRVersionUnknown)
            {
                this.ClrVersions = info.ClrVersions;
            }
            this.ProcessType = info.ProcessType;
            this.CurrentProfiler = info.CurrentProfiler;
            this.SessionId = info.SessionId;
        }

        #region TargetInfoBase Members

        /// <summary>
        /// Creates a copy of the target process info.
        /// </summary>
        /// <returns>The copy.</returns>
        public override object Clone()
        {
            return new ExistingTargetInfo(this);
        }

        /// <summary>
        /// Gets whether the target process already exists in the system.
        /// In this case the return value is true.
        /// </summary>
        public override bool IsExisting
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the target process type.
        /// In this case the return value is TargetType.Unknown,
        /// because a live process can be either AspNet or Regular.
        /// </summary>
        public override TargetType Type
        {
            get { return TargetType.Unknown; }
        }

        #endregion

        /// <summary>
        /// Gets the process ID.
        /// </summary>
        [XmlIgnore]
        public override int ProcessId
        {
            get { return processId; }
            set
            {
                if (value != this.processId)
                {
                    this.processId = value;
                    NotifyPropertyChanged("ProcessId");
                }
            }
        }


        /// <summary>
        /// Gets the process name.
        /// </summary>
        public string ProcessName
        {
            get { return processName; }
            set
            {
                if (value != this.processName)
                {
                    this.processName = value;
                    NotifyPropertyChanged("ProcessName");
                }
            }
        }

        /// <summary>
        /// Gets and determines the ownership of the process. The format is USERNAME;DOMAIN_NAME
        /// </summary>
        [XmlIgnore]
        public string ProcessOwner
        {
            get { return owner; }
            set
            {
                if (value != this.owner)
                {
                    this.owner = value;
                    NotifyPropertyChanged("ProcessOwner");
                }
            }
        }

        /// <summary>
        /// Gets the title of the process.
        /// </summary>
        public string WindowTitle { get; set; }

        /// <summary>
        /// Gets the CLR version of the target process.
        /// </summary>
        public string[] ClrVersions
        {
            get { return clrVersions; }
            set
            {
                // Always raises change events, even when the value is the same, since arrays are
                // compared by reference; the summary is raised too because it is derived.
                clrVersions = value;
                NotifyPropertyChanged("ClrVersions");
                NotifyPropertyChanged("ClrVersionsSummary");
            }
        }

        /// <summary>
        /// Gets the type of the process, returned by Process. The return value can be Regular or ASP.NET.
        /// </summary>
        public string ProcessType
        {
            get { return processType; }
            set
            {
                if (value != this.processType)
                {
                    this.processType = value;
                    NotifyPropertyChanged("ProcessType");
                }
            }
        }

        /// <summary>
        /// Gives Guid.Empty when CurrentProfiler is null or not a valid GUID.
        /// </summary>
        public Guid CurrentProfilerGuid
        {
            get
            {
                Guid apiGuid;
                if (!Guid.TryParse(currentProfiler, out apiGuid))
                {
                    return Guid.Empty;
                }

                return apiGuid;
            }
        }

        /// <summary>
        /// Gets the profiler GUID. If the process is not attached to any profiler, the value is empty GUID.
        /// </summary>
        public string CurrentProfiler 
        {
            get { return currentProfiler; }
            set
            {
                if (value != this.currentProfiler)
                {
                    this.currentProfiler = value;
                    NotifyPropertyChanged("CurrentProfiler");
                }
            }
        }

        /// <summary>
        /// Gets or sets the profile session ID.
        /// </summary>
        [XmlIgnore]
        public Guid SessionId { get; set; }

        public string ClrVersionsSummary 
        {
            get
            {
                if (ClrVersions == null)
                {
                    return string.Empty;
                }

                // For example {"v2", "v4"} becomes "v2, v4"; null versions give an empty string.
                return string.Join(", ", ClrVersions);
            }
        }

        #region IEquatable<ExistingTargetInfo> Members

        public bool Equals(ExistingTargetInfo other)
        {
            // Two targets are equal when they share a process id and machine; name, title and the
            // other fields are ignored.
            return this.ProcessId == other.ProcessId && this.Machine.Equals(other.Machine);
        }

        #endregion
    }
}
