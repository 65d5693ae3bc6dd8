/*
 * Records per-method profiling totals (own time, hit count, total time) keyed by function id. A
 * packed memento struct mirrors the class's fields as durable members, and a static reader defers
 * to CompatibleReader.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Telerik.JustTrace.Api.Data.FileSnapshot;

namespace Telerik.JustTrace.Api.Data {

	[Serializable]
	[CompatibleTypeMemento(typeof(MethodListEntry._MethodListEntry))]
	public class MethodListEntry : ICloneable {
		public readonly uint FunctionId;
		public long OwnTime;
		public uint HitCount;
		public long TotalTime;

		/// <summary>
		/// Only the id is set; own time, hit count and total time start at zero.
		/// </summary>
		public MethodListEntry(uint functionId) {
			FunctionId = functionId;
		}

		internal MethodListEntry(uint functionId, long ownTime, uint hitCount, long totalTime) {
			FunctionId = functionId;
			OwnTime = ownTime;
			HitCount = hitCount;
			TotalTime = totalTime;
		}

		internal MethodListEntry(_MethodListEntry memento)
			: this(memento.FunctionId, memento.OwnTime, memento.HitCount, memento.TotalTime) {
		}


		public object Clone() {
			return new MethodListEntry(FunctionId, OwnTime, HitCount, TotalTime);
		}

		#region Serialization members

		public static MethodListEntry ReadMethodListEntry(VersionedBinaryReader reader) {
			return CompatibleReader<MethodListEntry>.Read(reader);
		}

		/// <summary>
		/// Sequential layout with Pack=1 removes padding: uint 4 + long 8 + uint 4 + long 8 gives
		/// 24 bytes, where natural alignment would give 32.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		[Obfuscation(Exclude = true, ApplyToMembers = true)]
		[MementoOf(typeof(MethodListEntry))]
		public struct _MethodListEntry {
			[DurableMember] public uint FunctionId;
			[DurableMember] public long OwnTime;
			[DurableMember] public uint HitCount;
			[DurableMember] public long TotalTime;

			#region Internal members

			// ReSharper disable UnusedMember.Local
			[FieldKeys]
			enum FieldKeys {
				FunctionId,
				OwnTime,
				HitCount,
				TotalTime
			}
			// ReSharper restore UnusedMember.Local

			#endregion
		}

		#endregion
	}
}
