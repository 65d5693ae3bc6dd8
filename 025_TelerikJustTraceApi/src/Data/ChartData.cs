/*
 * Holds one chart point, a value and a timestamp. A nested memento struct is filled by the file
 * snapshot reader and then turned into ChartData through the internal constructor.
 */
using System;

using Telerik.JustTrace.Api.Data.FileSnapshot;


namespace Telerik.JustTrace.Api.Data
{
    [CompatibleTypeMemento(typeof(_ChartData))]
    public class ChartData
    {
        private double _value;
        private DateTime _dateTime;

        public ChartData(double value, DateTime dateTime)
        {
            this.Value = value;
            this.DateTime = dateTime;
        }

        public ChartData()
        {

        }

        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }
        public DateTime DateTime
        {
            get { return _dateTime; }
            set { _dateTime = value; }
        }

        [MementoOf(typeof(ChartData))]
        [System.Reflection.Obfuscation(Exclude=true, ApplyToMembers=true)]
        public struct _ChartData
        {
            [DurableMember] public double value;
            /// <summary>
            /// Stored as a UTC Windows file time; the memento constructor reads it as UTC and
            /// converts it to local time.
            /// </summary>
            [DurableMember] public long datetime;

            [FieldKeys]
            enum FieldKeys
            {
                /// <summary>
                /// Each enum member has the same name as one of the durable fields above.
                /// </summary>
                value,
                datetime
            }
        }

        /// <summary>
        /// Used by the memento converter, which passes it a memento whose durable fields have
        /// already been filled from the stream.
        /// </summary>
        internal ChartData(_ChartData memento)
            : this(memento.value, DateTime.FromFileTimeUtc(memento.datetime).ToLocalTime())
        {
        }
    }
}
