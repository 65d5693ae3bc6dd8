/*
 * Holds one thread's recorded context (ids, status, flags, an optional name and two timestamps
 * kept as raw FILETIME ticks) and moves it to and from binary form. Reading goes through
 * CompatibleReader, either from a caller's VersionedBinaryReader or from the thread.dat file in a
 * thread working directory. Writing goes through Serialize, which emits the fields in the same
 * order the FieldKeys enum lists them.
 */
#region using directives

using System;
using System.IO;
using System.Reflection;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Extensions;

#endregion

namespace Telerik.JustTrace.Api.Data
{
    [CompatibleType]
    [Obfuscation( Exclude = true, ApplyToMembers = true )]
    public class ThreadContextState
    {
        /// <summary>
        /// Lists the durable layout in order: Serialize writes threadId, both timestamps,
        /// logicalThreadId, status, Flags and Name in exactly this sequence, so a reordering here
        /// would no longer match the bytes.
        /// </summary>
        [FieldKeys]
        private enum FieldKeys
        {
            threadId,
            createdTimestamp,
            updatedTimestamp,
            logicalThreadId,
            status
            // The order of the fields above must not be changed! 
            // If new fields are added, they should be strictly appended at the end of the list
            ,
            Flags
            ,
            Name
        }

        public ThreadContextState( long threadId, long createdTimestamp, long updatedTimestamp, int logicalThreadId, int status, ThreadContextStateFlags flags, string name )
        {
            this.threadId = threadId;
            this.createdTimestamp = createdTimestamp;
            this.updatedTimestamp = updatedTimestamp;
            this.logicalThreadId = logicalThreadId;
            this.status = status;
            this.Flags = flags;
            // Empty names are stored as null, so Name is never an empty string: passing "" leaves
            // Name null.
            this.Name = string.IsNullOrEmpty( name ) ? null : name;
        }

        public long ThreadId
        {
            get { return threadId; }
        }

        public int LogicalThreadId
        {
            get { return logicalThreadId; }
        }

        public int Status
        {
            get { return status; }
        }

        /// <summary>
        /// Both timestamps are kept as UTC FILETIME ticks (100-ns units since 1601) and converted
        /// on every read. Serialize turns them back into the same tick count with ToFileTimeUtc.
        /// </summary>
        public DateTime CreatedTimestamp
        {
            get { return DateTime.FromFileTimeUtc( createdTimestamp ); }
        }

        public DateTime UpdatedTimestamp
        {
            get { return DateTime.FromFileTimeUtc( updatedTimestamp ); }
        }

        [DurableMember]
        public ThreadContextStateFlags Flags { get; private set; }

        [DurableStringMember( Kind = DurableStringKind.NullTerminated )]
        public string Name { get; private set; }

        // Durable fields
        [DurableMember]
        private long threadId;

        [DurableMember]
        private long createdTimestamp;

        [DurableMember]
        private long updatedTimestamp;

        [DurableMember]
        private int logicalThreadId;

        [DurableMember]
        private int status;

        public static ThreadContextState Get( VersionedBinaryReader reader )
        {
            return CompatibleReader<ThreadContextState>.Read( reader );
        }

        public static ThreadContextState Get( string threadWorkingDir, int version )
        {
            string path = Path.Combine( threadWorkingDir, "thread.dat" );

            // FileShare.ReadWrite lets the file be opened while another handle still has it open
            // for writing. The reader uses UTF-16 and the caller's version, and both stream and
            // reader are disposed once Get returns.
            using ( var stm = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536 ) )
            using ( var reader = new VersionedBinaryReader( stm, System.Text.Encoding.Unicode, version ) )
                return Get( reader );
        }

        internal void Serialize( BinaryWriter writer )
        {
            writer.Write( this.ThreadId );
            writer.Write( this.CreatedTimestamp.ToFileTimeUtc() );
            writer.Write( this.UpdatedTimestamp.ToFileTimeUtc() );
            writer.Write( this.LogicalThreadId );
            writer.Write( this.Status );
            // Flags go out as a 32-bit unsigned value, then the name as a null-terminated string,
            // matching the Kind declared on Name.
            writer.Write( ( uint )this.Flags );
            writer.WriteNullTerminatedString( this.Name );
        }
    }
}
