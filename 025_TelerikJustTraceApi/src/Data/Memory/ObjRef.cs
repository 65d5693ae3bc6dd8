/*
 * A per-object record in a memory snapshot, saved and loaded by field key. SerializeHelper writes
 * the durable fields in FieldKeys order, leaving out OldSize. DeserializeHelper reads through
 * CompatibleReader, whose coercion rule maps an OldSize value into Size. OffsetCurrentParent and
 * ParentsCount are not written.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Utilities;
namespace Telerik.JustTrace.Api.Data.Memory
{
	[CompatibleType, Obfuscation(Exclude = true, ApplyToMembers = true)]
	public struct ObjRef
	{
		[FieldKeys]
		private enum FieldKeys
		{
			ClassId,
			OldSize,
			OffsetChildren,
			OffsetParents,
			UniqueId,
			Age,
			Disposed,
			Size
		}
		[DurableMember]
		internal uint ClassId;
		/// <summary>
		/// Offeset of Children
		/// </summary>
		[DurableMember]
		internal uint OffsetChildren;

		/// <summary>
		/// Offset of parent
		/// </summary>
		[DurableMember]
		internal uint OffsetParents;
		/// <summary>
		/// Offeset of current Parent index
		/// </summary>
		internal uint OffsetCurrentParent;

		internal uint ParentsCount;
		[DurableMember]
		internal ulong UniqueId;

		[DurableMember]
		internal ushort Age;

		[DurableMember]
		internal bool Disposed;

		[DurableMember]
		internal ulong Size;

		internal void SerializeHelper(BufferedWriter bw)
		{
			bw.Write(this.ClassId);
			bw.Write(this.OffsetChildren);
			bw.Write(this.OffsetParents);
			bw.Write(this.UniqueId);
			bw.Write(this.Age);
			bw.Write(this.Disposed);
			bw.Write(this.Size);
		}

		internal static ObjRef DeserializeHelper(VersionedBinaryReader reader)
		{
			return CompatibleReader<ObjRef>.Read(reader);
		}

		[CoercionRuleProvider]
		private static void GetCoercionRules(CoercionContext<ObjRef> coercion)
		{
			// When the data has OldSize, Size is taken from the uint at index 1, which is
			// OldSize's value in FieldKeys.
			if (coercion.HasField(FieldKeys.OldSize))
			{
				coercion.Override<ulong>((ObjRef x) => x.Size, delegate (AssignmentContext<ObjRef> ctx)
				{
					ctx.Object.Size = ctx.Values.GetValue<uint>(1);
				});
			}
		}
	}
}
