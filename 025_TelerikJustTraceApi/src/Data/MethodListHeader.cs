using System;
using System.Reflection;
using Telerik.JustTrace.Api.Data.FileSnapshot;

namespace Telerik.JustTrace.Api.Data {
	/// <summary>
	/// This class contains information for checkpoints.
	/// </summary>
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[CompatibleType]
	public class MethodListHeader : ICheckpointHeader{
		/// <summary>
		/// Gets the offset in the stream where the checkpoint data resides.
		/// </summary>
		[DurableMember]
		public long Offset { get; private set; }
		/// <summary>
		/// Gets the length of the checkpoint data.
		/// </summary>
		[DurableMember]
		public long Length { get; private set; }

		/// <summary>
		/// Stored as a UTC Windows file time and converted on read. A value of 0 reads back as
		/// 1601-01-01.
		/// </summary>
		[DurableMember] long timestamp;

		public DateTime Timestamp {
			get { return DateTime.FromFileTimeUtc(timestamp); }
		}

		[DurableMember] long timeCheckpointStarted;

		public DateTime TimeCheckpointStarted {
			get { return DateTime.FromFileTimeUtc(timeCheckpointStarted); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MethodListHeader" /> class.
		/// </summary>
		/// <param name="offset">The offset of the actual data block inthe stream.</param>
		/// <param name="length">The length of the data block.</param>
		/// <param name="timestamp">The timestamp.</param>
		public MethodListHeader(long offset, long length, long timestamp, long timeCheckpointStarted) {
			Offset = offset;
			Length = length;
			this.timestamp = timestamp;
			this.timeCheckpointStarted = timeCheckpointStarted;
		}

		// ReSharper disable UnusedMember.Local
		// ReSharper disable InconsistentNaming
		[FieldKeys]
		enum FieldKeys {
			Offset,
			Length,
			timestamp,
			timeCheckpointStarted
		}
		// ReSharper restore InconsistentNaming


		#region Serialization members

		public static MethodListHeader ReadMethodListHeader(VersionedBinaryReader reader) {
			return CompatibleReader<MethodListHeader>.Read(reader);
		}

		#endregion
	}
}
