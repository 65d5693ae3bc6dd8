/*
 * Identifies a machine by host name and port; equality compares both, with the host compared
 * case-sensitively.
 */
using System;

namespace Telerik.JustTrace.Api.Session.Targets
{
    public class MachineInfo : IEquatable<MachineInfo>
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public bool Equals(MachineInfo other)
        {
            return this.Port == other.Port && string.Compare(this.Host, other.Host) == 0;
        }

        public static MachineInfo LocalMachine
        {
            // Returns a new instance on each call, with Port left at 0.
            get { return new MachineInfo { Host = Environment.MachineName }; }
        }
    }
}
