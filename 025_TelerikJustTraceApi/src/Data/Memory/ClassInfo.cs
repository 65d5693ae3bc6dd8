/*
 * Describes one profiled class by id, assembly id, raw type name, optional field layout, flag bits
 * and metadata token. The name properties reparse RawName through TypeNameParser on every access
 * and build their text from the returned entries, so each read costs a parse and NameSpace costs
 * three. SerializeHelper writes the members in a fixed order with a presence byte ahead of the
 * layout. DeserializeHelper reads a record back through CompatibleReader from the class-map
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using Profilers = Telerik.JustTrace.Api.Session.Profilers;
namespace Telerik.JustTrace.Api.Data.Memory
{
	[CompatibleType]
	[ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
	[System.Diagnostics.DebuggerDisplay("{FullName}")]
	public class ClassInfo : Performance.IClassInfo
	{
		/// <summary>
		/// Lists the members in the same order SerializeHelper writes them: id, assembly, name,
		/// layout, flags, token.
		/// </summary>
		[FileSnapshot.FieldKeys]
		private enum FieldKeys
		{
			ClassId,
			AssemblyId,
			RawName,
			Layout,
			MemoryFlags,
			Token
		}

		/// <summary>
		/// Bit values stored in MemoryFlags; for example a MemoryFlags of 3 makes both
		/// IsINotifyPropertyChangedImplemented and IsDelegateClassInherited true.
		/// </summary>
		[Flags]
		public enum Flags
		{
			None = 0,
			INotifyPropertyChanged = 1,
			DelegateClassInherited = 2
		}
		internal ClassInfo(uint classId, ushort assemblyId, string rawName, ClassInfo.Flags memoryFlags, uint token)
		{
			this.ClassId = classId;
			this.AssemblyId = assemblyId;
			this.RawName = rawName;
			this.MemoryFlags = (uint)memoryFlags;
			this.Token = token;
		}
        
		public string Name
		{
			get
			{
				// Only the first parsed entry decides the result: a namespace entry is joined to
				// ClassName with a dot, and any other kind is returned alone.
				if (this.FullTypeName[0].Usage == Profilers.TypeNameContentType.NameSpace)
				{
					return this.FullTypeName[0].Content + "." + this.ClassName;
				}
				return this.FullTypeName[0].Content;
			}
		}

		public string ClassName
		{
			get
			{
				StringBuilder sb = new StringBuilder();
                List<Profilers.TypeNameEntry> typeNameEntry = this.FullTypeName;
                int count = typeNameEntry.Count;
                // Concatenates every entry that is not a namespace; when a namespace entry is met,
                // the extra increment also skips the entry right after it.
                for (int i = 0; i < count; i++)
                {
                    Profilers.TypeNameEntry typeName = typeNameEntry[i];
                    if (typeName.Usage != Profilers.TypeNameContentType.NameSpace)
                    {
                        sb.Append(typeName.Content);
                    }
                    else
                    {
                        i++;
                    }
                }
				return sb.ToString();
			}
		}

        public string FullName
        {
			get
			{
                return string.Join("", this.FullTypeName.Select(x => x.Content).ToArray());
			}
		}
        
        public string NameSpace 
		{
			get
			{
				// Drops ClassName plus one separator character from the end of FullName; e.g.
				// FullName "A.B.C" with ClassName "C" keeps 5 - 2 = 3 characters, "A.B". A
				// negative count makes Take return nothing, giving an empty string.
				return new string(this.FullName.Take(this.FullName.Length - (this.ClassName.Length + 1)).ToArray());
			}
		}

		public List<Profilers.TypeNameEntry> FullTypeName
		{
			get
			{
				return Profilers.TypeNameParser.Parse(this.RawName);
			}
		}

		[DurableMember]
		public uint ClassId
		{
			get;
			private set;
		}

		[DurableMember]
		public ushort AssemblyId
		{
			get;
			set;
		}

		[DurableMember(IsOptional = true)]
		public ClassLayoutInfo Layout
		{
			get;
			internal set;
		}

		[DurableStringMember(Kind = DurableStringKind.NullTerminated)]
		public string RawName
		{
			get;
			set;
		}

		[DurableMember]
		public uint MemoryFlags
		{
			get;
			internal set;
		}

		[DurableMember]
		public uint Token
		{
			get;
			internal set;
		}

		public bool IsINotifyPropertyChangedImplemented
		{
			get
			{
				return (0 != (this.MemoryFlags & (uint)Flags.INotifyPropertyChanged));
			}
		}

		public bool IsDelegateClassInherited
		{
			get
			{
				return (0 != (this.MemoryFlags & (uint)Flags.DelegateClassInherited));
			}
		}

		internal static void SerializeHelper(ClassInfo classInfo, Utilities.BufferedWriter writer)
		{
			writer.Write(classInfo.ClassId);
			writer.Write(classInfo.AssemblyId);
			writer.WriteNullTerminated(classInfo.RawName);

			// A presence byte precedes the optional layout so a reader knows whether layout data
			// follows; RawName goes out as UTF-16 with a terminator, and null is written as empty.
			bool hasLayout = (classInfo.Layout != null);
			writer.Write(hasLayout);
			if (hasLayout)
			{
				ClassLayoutInfo.SerializeHelper(classInfo.Layout, writer);
			}

			writer.Write(classInfo.MemoryFlags);
			writer.Write(classInfo.Token);
		}

		internal static ClassInfo DeserializeHelper(MemorySnapshotStreamingContext streamingContext)
		{
			return CompatibleReader<ClassInfo>.Read(streamingContext.ClassMapReader);
		}
	}
}
