/*
 * Records a thread id, a uint state and a UTC timestamp, and streams them through a
 * MetadataStreamingContext. SerializeHelper writes the id, the FILETIME timestamp and the state to
 * ThreadWriter in FieldKeys order. DeserializeHelper reads an instance back from ThreadReader
 * through CompatibleReader.
 */
using System;
using System.Reflection;
using Telerik.JustTrace.Api.Data.FileSnapshot;

namespace Telerik.JustTrace.Api.Data
{
    [CompatibleType]
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class ThreadInfo
    {
        [FieldKeys]
        private enum FieldKeys
        {
            ThreadId,
            Timestamp,
            State
            // the order of the fields above must not be changed! 
            // If new fields are added, they should be strictly appended at the end of the list
        }

        public ThreadInfo(int threadId, uint state, long timestamp)
        {
            ThreadId = threadId;
            State = state;
            // The constructor takes raw FILETIME ticks. SerializeHelper turns the DateTime back
            // into the same tick count with ToFileTimeUtc.
            Timestamp = DateTime.FromFileTimeUtc(timestamp);
        }

        [DurableMember]
        public int ThreadId { get; private set; }
        
        [DurableMember]
        public DateTime Timestamp { get; private set; }
        
        [DurableMember]
        public uint State { get; private set; }

        internal static void SerializeHelper(ThreadInfo info, MetadataStreamingContext context)
        {
            context.ThreadWriter.Write(info.ThreadId);
            context.ThreadWriter.Write(info.Timestamp.ToFileTimeUtc());
            context.ThreadWriter.Write(info.State);
        }

        internal static ThreadInfo DeserializeHelper(MetadataStreamingContext context)
        {
            return CompatibleReader<ThreadInfo>.Read(context.ThreadReader);
        }
    }
}
