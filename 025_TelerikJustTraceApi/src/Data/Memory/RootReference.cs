/*
 * Holds one garbage-collector root: an object id of type T with its root kind and flag.
 * SerializeHelper and DeserializeHelper write and read it as the id followed by one byte each for
 * kind and flag, with the id width following T.
 */
using System;
using Telerik.JustTrace.Api.Data.FileSnapshot;

namespace Telerik.JustTrace.Api.Data.Memory
{
	public class RootReference<T>
	{
		public RootReference()
		{   }
		
		public RootReference(T rootRefId, GcRootKind rootKind, GcRootFlag rootFlag)
		{
			this.RootRefId = rootRefId;
			this.RootKind = rootKind;
			this.RootFlag = rootFlag;
		}
		public T RootRefId
		{
			get;
			set;
		}

		public GcRootKind RootKind
		{
			get;
			set;
		}

		public GcRootFlag RootFlag
		{
			get;
			set;
		}

		public static void SerializeHelper(RootReference<T> rootReference, Telerik.JustTrace.Api.Utilities.BufferedWriter writer)
		{
			// The overload is picked from T, so a uint id is written as 4 bytes and a ulong id as
			// 8; the other branch's cast is never used.
			Action<T> read =
				typeof(T) == typeof(uint) ?
					new Action<uint>(writer.Write) as Action<T>
					:
					new Action<ulong>(writer.Write) as Action<T>
					;

			read(rootReference.RootRefId);

			writer.Write((byte) rootReference.RootKind);
			writer.Write((byte) rootReference.RootFlag);
		}

		public static RootReference<T> DeserializeHelper(MemorySnapshotStreamingContext streamingContext)
		{
			// T of uint reads the 4-byte record; any other T reads the 8-byte ulong record.
			if (typeof(T) == typeof(uint))
			{
				_RootReferenceUInt rootReferenceUInt = CompatibleReader<_RootReferenceUInt>.Read(streamingContext.ObjectGraphReader);
				return new RootReference<uint>(
					rootReferenceUInt.readUInt, 
					(GcRootKind)rootReferenceUInt.rootKind, 
					(GcRootFlag)rootReferenceUInt.rootFlag
				) as RootReference<T>;
			}
			_RootReferenceULong rootReferenceULong = CompatibleReader<_RootReferenceULong>.Read(streamingContext.ObjectGraphReader);
			return new RootReference<ulong>(
				rootReferenceULong.readULong, 
				(GcRootKind)rootReferenceULong.rootKind, 
				(GcRootFlag)rootReferenceULong.rootFlag
			) as RootReference<T>;
		}
	}
}
