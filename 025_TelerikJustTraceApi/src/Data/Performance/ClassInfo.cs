/*
 * Holds a profiled class's id, module, name, metadata token and flags, and splits the name into
 * namespace and class name on first use. The Durable attributes and FieldKeys mark members for the
 * compatible reader behind DeserializeHelper. SerializeHelper writes the same fields by hand. The
 * constructor leaves Flags at 0.
 */
using System;
using System.IO;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Telerik.JustTrace.Api.Extensions;

namespace Telerik.JustTrace.Api.Data.Performance
{
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
	[CompatibleType]
	public class ClassInfo : IClassInfo
	{
		private string className;
		private string nameSpace;

		[FieldKeys]
		private enum FieldKeys
		{
			Id,
			ModuleId,
			Name,
			Token,
			Flags,
		}

		public ClassInfo(uint classId, string className, uint moduleId, uint token)
		{
			ModuleId = moduleId;
			Id = classId;
			Name = className;
			Token = token;
		}

		[DurableMember]
		public uint ModuleId { get; private set; }

		[DurableMember]
		public uint Id { get; private set; }

		[DurableStringMember(Kind = DurableStringKind.NullTerminated)]
		public string Name { get; private set; }

		[DurableMember]
		public uint Token { get; private set; }

		[DurableMember]
		public uint Flags { get; private set; }

		public string ClassName
		{
			get
			{
				SetNames();
				return className;
			}
		}

		public string NameSpace
		{
			get
			{
				SetNames();
				return nameSpace;
			}
		}

		/// <summary>
		/// Runs only while both cached parts are null, so the name is split once and then reused.
		/// An empty or null Name leaves both parts null. When Flags is 1, the whole Name becomes
		/// the class name with an empty namespace. Otherwise ParseHelper splits it.
		/// </summary>
		private void SetNames()
		{
			if (!string.IsNullOrEmpty(Name) && className == null && nameSpace == null)
			{
				if (Flags == 1u)
				{
					nameSpace = "";
					className = Name;
				}
				else
				{
					ParseHelper.ParseClassName(Name, out nameSpace, out className);
				}
			}
		}

		/// <summary>
		/// Writes the fields in FieldKeys order, Id, ModuleId, Name, Token, Flags, with Name
		/// written as a null-terminated string.
		/// </summary>
		internal void SerializeHelper(BinaryWriter writer)
		{
			writer.Write(Id);
			writer.Write(ModuleId);
			writer.WriteNullTerminatedString(Name);
			writer.Write(Token);
			writer.Write(Flags);
		}

		internal static ClassInfo DeserializeHelper(VersionedBinaryReader reader)
		{
			return CompatibleReader<ClassInfo>.Read(reader);
		}
	}
}
