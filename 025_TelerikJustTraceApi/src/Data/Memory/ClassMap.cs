/*
 * Keeps the class descriptions of a snapshot keyed by class id, alongside per-class summaries that
 * accumulate instance sizes and generations. Loaders add classes and instances through the
 * internal methods; readers look classes up by id and walk field layouts through base classes.
 * Class entries and summaries live in separate dictionaries, so a summary can exist for an id with
 * no ClassInfo, and the reverse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Telerik.JustTrace.Api.Data.Memory
{
	public sealed class ClassMap : ICloneable
	{
		/// <summary>
		/// Stored as the raw name when AddClass receives null, distinct from the "&lt;Unknown&gt;"
		/// that GetClassName returns for a missing id.
		/// </summary>
		private static readonly string EmptyClassName = "|#UNKNOWN#|";

		private Dictionary<uint, ClassInfo> classes;
		private Dictionary<uint, ClassSummary> classSummaries;
		
		public ClassMap()
		{
			this.classes = new Dictionary<uint, ClassInfo>();
			this.classSummaries = new Dictionary<uint, ClassSummary>();
		}
		
		public ICollection<uint> ClassIds
		{
			get
			{
				return this.classes.Keys;
			}
		}
		
		public IEnumerable<ClassInfo> ClassInfos
		{
			get 
			{
				return this.classes.Values;
			}
		}
		
		public int ClassesCount
		{
			get
			{
				return this.classes.Count;
			}
		}
		
		/// <summary>
		/// Replaces any entry with the same ClassId, so the last call wins.
		/// </summary>
		internal void AddClass(ClassInfo classInfo)
		{
			this.classes[classInfo.ClassId] = classInfo;
		}

		internal void AddClass(uint classId, ushort assemblyId, string name, ClassInfo.Flags implementedInterfacesFlags, uint token, bool isDeserialized = false)
		{
			string safeName = name ?? EmptyClassName;

			// Deserialized records always overwrite; live records keep the first entry for an id
			// and only fill in its AssemblyId when it still holds ushort.MaxValue.
			if (isDeserialized == true)
			{
				this.classes[classId] = new ClassInfo(classId, assemblyId, safeName, implementedInterfacesFlags, token);
			}
			else
			{
				ClassInfo existiongClassInfo;
				if (false == this.classes.TryGetValue(classId, out existiongClassInfo))
				{
					this.classes[classId] = new ClassInfo(classId, assemblyId, safeName, implementedInterfacesFlags, token);
				}
				else
				{
					if (existiongClassInfo.AssemblyId == ushort.MaxValue)
					{
						existiongClassInfo.AssemblyId = assemblyId;
					}
				}
			}
		}

		internal void AddClassInstance(uint classId, ulong instanceSize, ulong uniqueRetainedSize, byte generation)
		{
			// Creates an empty summary on the first instance of a class, then adds each instance's
			// size, retained size and generation to that same object.
			if (this.classSummaries != null)
			{
				ClassSummary classSummary;
				if (!this.classSummaries.TryGetValue(classId, out classSummary))
				{
					this.classSummaries.Add(classId, new ClassSummary());
					classSummary = this.classSummaries[classId];
				}

				classSummary.AddClassInstance(instanceSize, uniqueRetainedSize, generation);
			}
		}

		internal void AddClassSummary(uint classId, ClassSummary classSummary)
		{
			if (this.classSummaries == null)
			{
				this.classSummaries = new Dictionary<uint, ClassSummary>();
			}

			// The first summary registered for an id is kept; later ones are ignored.
			if (!this.classSummaries.ContainsKey(classId))
			{
				this.classSummaries.Add(classId, classSummary);
			}
		}

		public bool GetClassSummary(uint classId, out ClassSummary classSummary)
		{
			classSummary = null;
			return (this.classSummaries != null && this.classSummaries.TryGetValue(classId, out classSummary) == true);
		}

		public string GetClassName(uint classId)
		{
			string className = "<Unknown>";
			ClassInfo classInfo;
			if (this.GetClassInfo(classId, out classInfo))
			{
                className = classInfo.Name;
			}
			return className;
		}

		public bool GetClassInfo(uint classId, out ClassInfo classInfo)
		{
			return (this.classes.TryGetValue(classId, out classInfo));
		}

		public ClassInfo GetClassInfo(uint classId)
		{
			ClassInfo classInfo;
			this.classes.TryGetValue(classId, out classInfo);
			return classInfo;
		}

		public void Clear()
		{
			this.classes.Clear();
			this.classSummaries.Clear();
		}

		/// <summary>
		/// The copy holds the same ClassInfo objects in a new dictionary and starts with no class
		/// summaries.
		/// </summary>
		public object Clone()
		{
			ClassMap copy = new ClassMap();
			copy.classes = new Dictionary<uint, ClassInfo>(this.classes);

			return copy;
		}

		/// <summary>
		/// Maps a flat reference index onto a field by walking base classes first. Each class that
		/// has a layout but does not contain the index subtracts its field count. For example, take
		/// a base with 2 fields, a derived class with 3 and index 3: the base leaves 1 and returns
		/// null, so the derived class returns its Fields[1]. With no layout the method returns null
		/// at once, without visiting bases or changing the index.
		/// </summary>
		public ClassField FindReferenceInClassInfo(ClassInfo classInfo, ref int referenceIndex)
		{
			if (classInfo.Layout == null)
			{
				return null;
			}
			
			ClassField field = null;
			
			uint baseClassId = classInfo.Layout.BaseClassId;
			ClassInfo baseClassInfo;
			// uint.MaxValue marks a class with no base; a base id missing from the map is also
			// skipped.
			if ((baseClassId != uint.MaxValue) && this.GetClassInfo(baseClassId, out baseClassInfo))
			{
				field =	this.FindReferenceInClassInfo(baseClassInfo, ref referenceIndex);
			}
			if (field == null)
			{
                ClassField[] classFields = classInfo.Layout.Fields;
                if (referenceIndex < classFields.Length)
                {
                    field = classFields[referenceIndex];
                }
                else
                {
                    referenceIndex = referenceIndex - classFields.Length;
                }
			}
			return field;
		}
	}
}
