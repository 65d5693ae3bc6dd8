/*
 * Builds a memory snapshot from a CLR profiler text log, with T as the id width (uint or ulong).
 * Class lines become class map entries under remapped class ids. InitializeObjectGraph turns the
 * collected object descriptions and root references into an object graph. It must run before
 * ProcessGCFinishedMessage, which discards the root reference list. ProcessGCFinishedMessage then
 * sorts graph objects into generation ranges, fills per-generation and per-class statistics and
 * derives the type graph.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Telerik.JustTrace.Api.Session.Profilers;
namespace Telerik.JustTrace.Api.Data.Memory
{
	[System.Serializable]
	internal class ClrProfilerLogDataLoader<T> : ArchitectureSpecificDataLoader<T> where T : struct, System.IComparable<T>, System.IEquatable<T>
	{
		/// <summary>
		/// One queued object for InitializeObjectGraph; Children feeds both the per-class child
		/// count and the graph edges.
		/// </summary>
		public class ObjectDescription
		{
			public T ObjId { get; set; }
			public uint ClassId { get; set; }
			public IList<T> Children { get; set; }
			public uint Size { get; set; }
		}

		private readonly ClrProfilerLogFileProcessor fileProcessor;
		private readonly List<ObjectDescription> objectDescriptions = new List<ObjectDescription>();
		private uint objRefObjectCount;
		private uint objRefEdgeCount;
		/// <summary>
		/// Four range lists; a range's own Generation field, not its list index, picks the
		/// statistics bucket it adds to.
		/// </summary>
		private readonly List<GenerationRange<T>>[] gcGenerationRanges;
		private readonly MapRawClassToNewClassId<T> mapRawClassToNewClassId = new MapRawClassToNewClassId<T>();
		/// <summary>
		/// Stays null when Is64Bit does not match T, because the as cast below fails.
		/// </summary>
		public readonly System.Func<uint, T> ConvertToT;
		private List<RootReference<T>> tempRootReferences = new List<RootReference<T>>();

		public override IObjectGraph ObjectGraph
		{
			get
			{
				return this.objectGraph;
			}
		}

		public TypeStats<ulong> TypeStats
		{
			get;
			set;
		}
		public ClrProfilerLogDataLoader(ClrProfilerLogFileProcessor fileProcessor, ClrProfilerLogDataLoader<T> prevDataLoader, bool is64Bit) : base(false,null, 0L, prevDataLoader)
		{
			this.fileProcessor = fileProcessor;
			this.Is64Bit = is64Bit;
			this.gcGenerationRanges = new List<GenerationRange<T>>[4];
			for (int i = 0; i < 4; i++)
			{
				this.gcGenerationRanges[i] = new List<GenerationRange<T>>();
			}
			if (this.Is64Bit)
			{
				// A Func<uint, ulong> converts to Func<uint, T> only when T is ulong; the lambda
				// widens x implicitly.
				this.ConvertToT = (object)new System.Func<uint, ulong>((uint x) => x) as System.Func<uint, T>;
				return;
			}
			this.ConvertToT = (object)new System.Func<uint, uint>((uint x) => x) as System.Func<uint, T>;
		}

		protected ClrProfilerLogDataLoader(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		private bool Is64Bit
		{
			get;
			set;
		}

		public override bool ProcessGCStartedMessage(long offset)
		{
			return true;
		}

		public override bool ProcessGCFinishedMessage(long offset)
		{
			// The list was consumed by InitializeObjectGraph and is set to null here, so this
			// method must follow it.
			this.tempRootReferences.Clear();
			this.tempRootReferences = null;
			Util.ForEach<GcStats>(this.gcGenObjectStats, delegate (GcStats oc)
			{
				oc.Clear();
			});
			foreach (KeyValuePair<T, uint> objectEntry in this.objectGraph.ObjectIdsMap)
			{
				T key = objectEntry.Key;
				uint value = objectEntry.Value;
				for (int i = 0; i < 4; i++)
				{
					foreach (GenerationRange<T> range in this.gcGenerationRanges[i])
					{
						// Half-open test on the id as an address: with Start 0x1000 and Length
						// 0x100, ids 0x1000 to 0x10FF match and 0x1100 does not. An object is
						// counted once per matching range.
						if (this.objectGraph.ConvertToULong(range.Start) <= this.objectGraph.ConvertToULong(key) && this.objectGraph.ConvertToULong(key) < this.objectGraph.ConvertToULong(range.Start) + this.objectGraph.ConvertToULong(range.Length))
						{
							ulong vertexSize = this.objectGraph.GetVertexSize(value);
							uint vertexType = this.objectGraph.GetVertexType(value);
							ulong vertexRetainedSizeForTypeStats = this.objectGraph.GetVertexRetainedSizeForTypeStats(value);
							this.ClassMap.AddClassInstance(vertexType, vertexSize, vertexRetainedSizeForTypeStats, range.Generation);
							this.gcGenObjectStats[range.Generation].GenObjectCounts++;
							this.gcGenObjectStats[range.Generation].GenObjectsSizes += vertexSize;
						}
					}
				}
			}
			// The type graph is built while the object graph still holds the temporary data
			// released next.
			this.typeGraph = this.objectGraph.CreateTypeGraph();
			this.objectGraph.ReleaseTempData();
			return true;
		}

		public override bool ProcessClassMessage(long offset)
		{
			bool result = false;
			string currentLine = this.fileProcessor.CurrentLine;
			string[] fields = currentLine.Split(new char[]
			{
				' '
			});
			// Needs at least four space-separated fields. For "T 5 a b c", the raw id is 5 and the
			// name source is "b c", with fields[2] skipped. Shorter lines return false.
			if (fields.Length > 3)
			{
				// uint.Parse throws on a non-numeric id, and nothing here catches it.
				uint rawClassId = uint.Parse(fields[1]);
				string source = string.Join(" ", fields, 3, fields.Length - 3);
				string typeName;
				try
				{
					typeName = TypeNameParser.ConvertSosTypeToNative(source);
				}
				catch
				{
					// An unparsable name is kept verbatim between pipes, e.g. |b c|, so the class
					// is still registered.
					typeName = '|' + source + '|';
				}
				T key = this.ConvertToT(rawClassId);
				
				uint newClassId = this.mapRawClassToNewClassId.GetNewClassId(key);
				this.classMap.AddClass(newClassId, 0, typeName, ClassInfo.Flags.None, default(uint), false);
				result = true;
			}
			return result;
		}

		public override bool ProcessClassLayoutMessage(long offset)
		{
			return true;
		}

		public override bool ProcessThreadCreatedMessage(long offset)
		{
			return true;
		}

		public override bool ProcessThreadDestroyedMessage(long offset)
		{
			return true;
		}

		public override bool ProcessAssemblyInfoMessage(long offset)
		{
			return true;
		}

		public override bool ProcessObjectSizeMessage(long offset)
		{
			return true;
		}

		public override bool ProcessStringValuesMessage(long offset)
		{
			return true;
		}

		public override bool ProcessStaticFieldsMessage(long offset)
		{
			return true;
		}

		public override void ReadAllocatedObject(ref AllocatedObjectInfo allocatedObjectInfo, BinaryReader reader)
		{
		}

		public override void WriteAllocatedObject(ref AllocatedObjectInfo allocObjInfo, byte[] buffer, Stream allocatedObjects)
		{
		}

		internal unsafe bool InitializeObjectGraph()
		{
			TypeStats<T> typeStats = new TypeStats<T>(this.objRefObjectCount, this.objRefEdgeCount, this.mapRawClassToNewClassId.Raw2NewClassId);
			fixed (ClassDescriptor* ptr = typeStats.ClassDescriptors)
			{
				foreach (ClrProfilerLogDataLoader<T>.ObjectDescription objectDescription in this.objectDescriptions)
				{
					// ClassId is added to the pinned pointer with no bounds check, so it must be
					// below the descriptor array length.
					ClassDescriptor* classDescriptor = ptr + objectDescription.ClassId;
					classDescriptor->ObjectsCount += 1u;
					classDescriptor->Size += objectDescription.Size;
					classDescriptor->ChildrenCount += (uint)objectDescription.Children.Count<T>();
				}
			}
			typeStats.OnAllClassDescriptorsLoaded();
			this.objectGraph = new ObjectGraph<T>(typeStats);
			this.objectDescriptions.ForEach(delegate (ClrProfilerLogDataLoader<T>.ObjectDescription objDescription)
			{
				this.objectGraph.AddObject(objDescription.ObjId, objDescription.ClassId, objDescription.Children);
				this.objectGraph.UpdateObjectSize(objDescription.ObjId, objDescription.Size);

				// Each vertex's unique id is set to its own vertex index.
				uint key = this.objectGraph.ObjectIdsMap[objDescription.ObjId];
				this.objectGraph.SetVertexUniqueId(key, key);
			});
			// Parents are filled only once every object and its children are in the graph.
			this.objectGraph.FillParents();
			this.tempRootReferences.ForEach(delegate (RootReference<T> rootRef)
			{
				// Root references to ids absent from the graph are dropped.
				if (this.objectGraph.ObjectIdsMap.ContainsKey(rootRef.RootRefId))
				{
					this.objectGraph.AddRootReference(rootRef.RootRefId, rootRef.RootKind, rootRef.RootFlag);
				}
			});
			// Dominators are computed last, over the complete graph with its roots; the method
			// always returns true.
			this.objectGraph.FindDominators();
			return true;
		}
	}
}
