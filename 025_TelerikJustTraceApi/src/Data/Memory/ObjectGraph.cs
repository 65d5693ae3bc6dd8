/*
 * Builds and queries an in-memory graph of heap objects. Objects are added per class into
 * preallocated slots, child references are stored as raw ids and later resolved into vertex
 * indices, and parent lists are derived from them. Each vertex's children and parents sit in flat
 * arrays as contiguous runs bounded by consecutive vertices' offsets, and each class's objects
 * form one contiguous vertex range. A Semi-NCA pass over a super root linked to every root
 * reference yields immediate dominators, from which a dominator tree and retained sizes follow.
 * Population runs AddObject, then FillParents, then FindDominators, and raw-id lookups stop
 * working after ReleaseTempData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Telerik.JustTrace.Api.Utilities;
using Telerik.JustTrace.Api.Data.FileSnapshot;
using RootReference = Telerik.JustTrace.Api.Data.Memory.RootReference<uint>;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Telerik.JustTrace.Api.Data.Memory
{
	public class ObjectGraph<T> : IObjectGraph where T : struct, IComparable<T>, IEquatable<T>
	{
		/// <summary>
		/// Bit width of one small reference-layout mask; also used as the 32-bit shift that splits
		/// and rebuilds 64-bit raw ids.
		/// </summary>
		public const int MaxFieldsInSmallList = 32;
		readonly TypeStats<T> typeStats;
		/// <summary>
		/// One entry per vertex, indexed by the new vertex index; holds class, size, ids and the
		/// edge-array offsets that bound the vertex's child and parent runs.
		/// </summary>
		readonly ObjRef[] objRefs;        
		/// <summary>
		/// Flat child lists: before FillParents each slot holds the low dword of a raw child id,
		/// afterwards the child's vertex index, or UInt32.MaxValue if the child was never added.
		/// </summary>
		readonly uint[] childrenEdges;
		/// <summary>
		/// Scratch storage for the high dword of raw child ids until FillParents resets every slot
		/// and refills it with parent vertex indices.
		/// </summary>
		readonly uint[] parentsEdges;
		Dictionary<T, uint> raw2NewObjectId; //key is original object Id number (may be combined id)
		/// <summary>
		/// These three delegates split a raw id into 32-bit halves and join them back, so edges can
		/// be stored in two uint arrays whatever the width of T.
		/// </summary>
		protected readonly Func<T, uint> getLowDWord;
		protected readonly Func<T, uint> getHighDWord;
		protected readonly Func<uint, uint, T> reconstructOriginalId;
		public readonly Func<T, ulong> ConvertToULong;

		ulong totalSize;
		DominatorTree dominatorTree;
		ulong[] retentionSizes;

		/// <summary>
		/// Set when the graph was read from a snapshot; GetNewClassId then takes class ids as
		/// already remapped.
		/// </summary>
		bool isOffline;
		/// <summary>
		/// Tracks whether rootRefs has been sorted for the binary search in GetStrongRoot.
		/// </summary>
		bool isSorted;

		// Temporary structure used by rcompress
		List<uint> rcompressStack;

		/// <summary>
		/// Per-vertex 32-bit mask, indexed by vertex id, whose set bits mark which fields hold
		/// references, in the same order as the vertex's child list.
		/// </summary>
		internal List<uint> referenceLayoutBitsSmall = new List<uint>();
		/// <summary>
		/// Byte-array masks for objects whose layout does not fit in 32 bits; checked before the
		/// small list.
		/// </summary>
		internal Dictionary<uint, byte[]> referenceLayoutBitsBig = new Dictionary<uint, byte[]>();

		// Array Instance Info when we gather it
		internal Dictionary<uint, ArrayInstanceInfo> arrayInstancesInfo = new Dictionary<uint, ArrayInstanceInfo>();

		/// <summary>
		/// Returns the bit position of the index-th set bit (0-based) among the lowest
		/// bytesToTest*8 bits. Index is decremented once for each set bit passed, so a miss returns
		/// -1 and leaves index reduced by the number of set bits seen; callers scanning several
		/// bytes rely on that. Example: bucket 0b1010 with index 1 skips bit 1 (index becomes 0)
		/// and returns 3.
		/// </summary>
		private int FindSetBitIndex(ref int index, uint bucket, int bytesToTest)
		{
			uint mask = 1;
			int bitsToTest = bytesToTest * 8;
			int fieldIndex = 0;
			while (fieldIndex < bitsToTest)
			{
				if ((bucket & mask) != 0)
				{
					if (index == 0)
					{
						return fieldIndex;
					}
					index--;
				}

				fieldIndex++;
				mask <<= 1;
			}

			return -1;
		}

		/// <summary>
		/// Maps a child reference back to the field, or array element, that holds it. The child's
		/// position in the filtered child list is matched to the same-numbered set bit in the
		/// object's layout mask; only the first occurrence of the child is considered.
		/// </summary>
		public bool GetReferenceFieldId(uint objectId, uint referredObject, out int? fieldIndex, out int? arrayIndex)
		{
			fieldIndex = null;
			arrayIndex = null;
			var referredChildren = GetVertexChildren(objectId);
			var index = referredChildren.IndexOf(referredObject);
			if (index == -1)
			{
				// No such child reference 
				return false;
			}

			// With a big mask, index carries over from byte to byte, so the n-th set bit overall
			// is found, and its position is offset by 8 bits per byte already scanned.
			byte[] bits;
			if (referenceLayoutBitsBig.TryGetValue(objectId, out bits))
			{
				// Scan the field bits bitmask in search for the matched index
				for (var byteIndex = 0; byteIndex < bits.Length; byteIndex++)
				{
					var bucket = bits[byteIndex];

					var result = FindSetBitIndex(ref index, bucket, 1);
					if (result != -1)
					{
						fieldIndex = result + byteIndex * 8;
						break;
					}
				}
			}
			else if (objectId < referenceLayoutBitsSmall.Count)
			{
				// Objects without a big mask use their 32-bit small mask, if one was recorded for
				// this vertex.
				var bucket = referenceLayoutBitsSmall[(int)objectId];

				var result = FindSetBitIndex(ref index, bucket, 4);
				if (result != -1)
				{
					fieldIndex = result;
				}
			}

			if (fieldIndex == null)
			{
				// Child is not reffered by our reference bits - strange
				return false;
			}

			// Determine if this is an array reference
			ArrayInstanceInfo arrayInfo;
			// For arrays, the bit position is an element index rather than a field index.
			if (arrayInstancesInfo.TryGetValue(objectId, out arrayInfo))
			{
				arrayIndex = fieldIndex;
				fieldIndex = null;
			}

			return true;
		}

		/// <summary>
		/// Looks up static-field metadata attached to one element of an array object; returns null
		/// when the array, its static-field map or the element is absent.
		/// </summary>
		public StaticFieldInfo GetStaticFieldInfo(uint hostArrayObjectId, int elementIndex)
		{
			ArrayInstanceInfo arrayInfo;
			if (arrayInstancesInfo.TryGetValue(hostArrayObjectId, out arrayInfo))
			{
				var staticFields = arrayInfo.GetStaticFields(false);
				if (staticFields != null)
				{
					StaticFieldInfo info;
					if (staticFields.TryGetValue(elementIndex, out info))
					{
						return info;
					}
				}
			}
			return null;
		}

		public ArrayInstanceInfo GetArrayInfo(uint arrayObjectId)
		{
			ArrayInstanceInfo info;
			this.arrayInstancesInfo.TryGetValue(arrayObjectId, out info);
			return info;
		}

		/// <summary>
		/// Vertex ids that appear in any root reference; used for quick rejects in GetStrongRoot
		/// and as the root set for SNCA.
		/// </summary>
		readonly HashSet<uint> rootIds = new HashSet<uint>();
		readonly List<RootReference> rootRefs = new List<RootReference>();
		Dictionary<uint, string> stringValues = new Dictionary<uint, string>();
		/// <summary>
		/// UInt32.MaxValue means the string class id is not yet known; GetVertexIsString fills it
		/// in lazily.
		/// </summary>
		uint stringClassId = uint.MaxValue;

		private readonly HashSet<uint> disposedObjects = new HashSet<uint>();
		public HashSet<uint> DisposedObjects
		{
			get { return disposedObjects; }
		}

		public ObjectGraph(TypeStats<T> typeStats)
		{
			this.typeStats = typeStats;
			// Array sizes come from the precounted totals in typeStats, so AddObject must not add
			// more objects or edges than were counted.
			this.objRefs = new ObjRef[typeStats.GraphNodeCount];
			this.childrenEdges = new uint[typeStats.GraphEdgeCount];
			this.parentsEdges = new uint[typeStats.GraphEdgeCount];
			this.raw2NewObjectId = new Dictionary<T, uint>((int) typeStats.GraphNodeCount);
			// Only uint and ulong work for T here: for any other type the as-casts yield null
			// delegates. Example for ulong: raw id 0x0000000500000007 splits into low 7 and high
			// 5, and reconstruction gives (5 << 32) | 7 again.
			if (typeof(T) == typeof(UInt32))
			{
				getLowDWord = (object)new Func<uint, uint>(objId => (uint) objId) as Func<T, uint>;
				getHighDWord = (object)new Func<uint, uint>(objId => 0u) as Func<T, uint>;
				reconstructOriginalId = (object)new Func<uint, uint, uint>((lo, hi) => lo) as Func<uint, uint, T>;
				ConvertToULong = (object)new Func<uint, ulong>(objId => objId) as Func<T, ulong>;
			}
			else
			{
				getLowDWord = (object)new Func<ulong, uint>(objId => (uint) (objId & 0xffffffff)) as Func<T, uint>;
				getHighDWord = (object)new Func<ulong, uint>(objId => (uint) (objId >> ObjectGraph<T>.MaxFieldsInSmallList)) as Func<T, uint>;
				reconstructOriginalId = (object)new Func<uint, uint, ulong>((lo, hi) => ((ulong) hi << MaxFieldsInSmallList) | lo) as Func<uint, uint, T>;
				ConvertToULong = (object)new Func<ulong, ulong>(objId => objId) as Func<T, ulong>;
			}
		}

		public TypeStats<T> TypeStats
		{
			get { return typeStats; }
		}

		/// <summary>
		/// Writes, in order: type stats, all ObjRefs, child edges, parent edges, root references,
		/// small layout masks, big layout masks (key, length, bytes), array infos and string
		/// values. Each collection is preceded by its count, and DeserializeHelper must read the
		/// same order.
		/// </summary>
		internal static void SerializeHelper(ObjectGraph<T> objectGraph, BufferedWriter bw)
		{
			objectGraph.typeStats.SerializeHelper(bw);
			for (uint i = 0; i < objectGraph.objRefs.Length; i++)
				objectGraph.objRefs[i].SerializeHelper(bw);
			for (uint i = 0; i < objectGraph.childrenEdges.Length; i++)
				bw.Write(objectGraph.childrenEdges[i]);
			for (uint i = 0; i < objectGraph.parentsEdges.Length; i++)
				bw.Write(objectGraph.parentsEdges[i]);
			// RootReferences
			bw.Write(objectGraph.RootReferences.Count);
			objectGraph.RootReferences.ForEach(rootRef => RootReference.SerializeHelper(rootRef, bw));

			// Write ReferenceLayout
			bw.Write(objectGraph.referenceLayoutBitsSmall.Count);
			foreach (var id in objectGraph.referenceLayoutBitsSmall)
			{
				bw.Write(id);
			}

			// Write Big ReferenceLayout
			bw.Write(objectGraph.referenceLayoutBitsBig.Count);
			foreach (var pair in objectGraph.referenceLayoutBitsBig)
			{
				bw.Write(pair.Key);
				bw.Write(pair.Value.Length);
				bw.Write(pair.Value, 0, pair.Value.Length);
			}

			// Write ArrayInfo
			bw.Write(objectGraph.arrayInstancesInfo.Count);
			foreach (var pair in objectGraph.arrayInstancesInfo)
			{
				bw.Write(pair.Key);
				pair.Value.Serialize(bw);
			}

			// Write String Values
			bw.Write(objectGraph.stringValues.Count);
			foreach (var pair in objectGraph.stringValues)
			{
				bw.Write(pair.Key);
				bw.Write(pair.Value);
			}
		}

		/// <summary>
		/// Rebuilds the fixed-size arrays directly and then reads the trailing sections through
		/// CompatibleReader; it recomputes total size and the disposed set from the ObjRefs, and
		/// builds dominators before returning.
		/// </summary>
		internal static ObjectGraph<T> DeserializeHelper(MemorySnapshotStreamingContext streamingContext)
		{
			var br = streamingContext.ObjectGraphReader;
			var typeStats = TypeStats<T>.DeserializeHelper(br);
			var objectGraph = new ObjectGraph<T>(typeStats);
			// Marks class ids as already remapped for GetNewClassId.
			objectGraph.isOffline = true;
			for (uint i = 0; i < objectGraph.objRefs.Length; i++)
			{
				objectGraph.objRefs[i] = ObjRef.DeserializeHelper(br);
				if (0L == objectGraph.objRefs[i].UniqueId) // we didn't write unique id - file written by earlier version of the agent
					objectGraph.objRefs[i].UniqueId = i;

				// Total size is not stored in the stream, so it is summed again from the
				// per-object sizes.
				objectGraph.totalSize += objectGraph.objRefs[i].Size;
				if (objectGraph.objRefs[i].Disposed)
				{
					objectGraph.disposedObjects.Add(i);
				}
			}
			for (uint i = 0; i < objectGraph.childrenEdges.Length; i++)
				objectGraph.childrenEdges[i] = br.ReadUInt32();
			for (uint i = 0; i < objectGraph.parentsEdges.Length; i++)
				objectGraph.parentsEdges[i] = br.ReadUInt32();
			// RootReferences
			int rootCount = br.ReadInt32();
			for (int i = 0; i < rootCount; i++)
			{
				var rootReference = RootReference.DeserializeHelper(streamingContext);
				objectGraph.AddRootReference(rootReference);
			}

			// Object Graph 
			var extensions = CompatibleReader<_ObjectGraph>.Read(br);
			objectGraph.referenceLayoutBitsSmall.AddRange(extensions.referenceLayoutBitsSmall);
			objectGraph.referenceLayoutBitsBig = extensions.referenceLayoutBitsBig;
			if (extensions.arrayInstancesInfo != null)
				objectGraph.arrayInstancesInfo = extensions.arrayInstancesInfo;
			if (extensions.stringValues != null)
				objectGraph.stringValues = extensions.stringValues;

			// Dominators and retained sizes are computed eagerly so the loaded graph can be
			// queried at once.
			objectGraph.FindDominators();
			return objectGraph;
		}

		private class RootRefComparer : IComparer<RootReference>
		{
			/// <summary>
			/// Orders roots by RootRefId so that all entries of one object are adjacent for the
			/// binary search.
			/// </summary>
			public int Compare(RootReference x, RootReference y)
			{
				return (int)(x.RootRefId - y.RootRefId);
			}
		}

		public uint VerticesCount
		{
			get { return (uint) objRefs.Length; }
		}

		public bool ContainsObjectTrackingData
		{
			// True when vertex 0 carries a nonzero unique id; during deserialization the index
			// fallback still leaves vertex 0 at id 0.
			get { return (VerticesCount > 0) && (GetVertexUniqueId(0) != 0); }
		}

		public List<uint> DominatorRoots
		{
			get
			{
				if (dominatorTree == null)
					FindDominators();
				return dominatorTree.DominatorRoots;
			}
		}

		public Dictionary<T, uint> ObjectIdsMap
		{
			get { return raw2NewObjectId; }
		}

		public List<RootReference> RootReferences
		{
			get { return rootRefs; }
		}

		public ulong TotalSize
		{
			get { return totalSize; }
		}

		public uint GetVertexType(uint vertexIdx)
		{
			return objRefs[vertexIdx].ClassId;
		}

		public bool GetVertexIsString(uint vertexIdx)
		{
			var type = GetVertexType(vertexIdx);
			// The string class is inferred from the type of the first object that has a recorded
			// string value; until any string value exists, every vertex reports false.
			if (stringClassId == UInt32.MaxValue)
			{
				if (stringValues.Count > 0)
				{
					stringClassId = GetVertexType(stringValues.First().Key);
				}
				else
				{
					// Can't determine string class Id
					return false;
				}

			}

			return type == stringClassId;
		}

		public ulong GetVertexSize(uint vertexIdx)
		{
			return objRefs[vertexIdx].Size;
		}

		public ulong GetVertexUniqueId(uint vertexIdx)
		{
			return objRefs[vertexIdx].UniqueId;
		}

		public void SetVertexUniqueId(uint vertexIdx, ulong uniqueId)
		{
			objRefs[vertexIdx].UniqueId = uniqueId;
		}

		public ushort GetVertexAge(uint vertexIdx)
		{
			return objRefs[vertexIdx].Age;
		}

		public void SetVertexAge(uint vertexIdx, ushort age)
		{
			objRefs[vertexIdx].Age = age;
		}

		public bool GetVertexDisposed(uint vertexIdx)
		{
			return objRefs[vertexIdx].Disposed;
		}

		public void SetVertexDisposed(uint vertexIdx, bool disposed)
		{
			objRefs[vertexIdx].Disposed = disposed;
			if (disposed)
			{
				disposedObjects.Add(vertexIdx);
			}
		}

		public List<uint> GetVertexParents(uint vertexIdx)
		{
			var parents = new List<uint>();
			var start = objRefs[vertexIdx].OffsetParents;
			// A vertex's parents run from its own OffsetParents to the next vertex's, or to the
			// end of the array for the last vertex; unresolved slots holding UInt32.MaxValue are
			// skipped.
			var end = vertexIdx + 1 < objRefs.Length ? objRefs[vertexIdx + 1].OffsetParents : (uint)parentsEdges.Length;
			for (uint i = start; i < end; i++)
				if (parentsEdges[i] != UInt32.MaxValue)
					parents.Add(parentsEdges[i]);
			return parents;
		}

		public List<uint> GetVertexChildren(uint vertexIdx)
		{
			var children = new List<uint>();
			var start = objRefs[vertexIdx].OffsetChildren;
			var end = vertexIdx + 1 < objRefs.Length ? objRefs[vertexIdx + 1].OffsetChildren : (uint)childrenEdges.Length;
			for (uint i = start; i < end; i++)
				if (childrenEdges[i] != UInt32.MaxValue)
					children.Add(childrenEdges[i]);
			return children;
		}

		/// <summary>
		/// Because a class's objects are contiguous and their child runs are adjacent, the children
		/// of the whole class form one run, from the first object's offset to the offset of the
		/// first object after the class; the result holds the children's class ids, without
		/// duplicates.
		/// </summary>
		private HashSet<uint> GetClassChildren(uint classId)
		{
			var result = new HashSet<uint>();
			if (classId >= typeStats.ClassDescriptors.Length)
				return result;
			var start = typeStats.ClassDescriptors[classId].ObjectsStartIndex;
			var end = classId + 1 < typeStats.ClassDescriptors.Length ? typeStats.ClassDescriptors[classId + 1].ObjectsStartIndex : (uint)objRefs.Length;
			if (start >= end)
				return result;
			var childrenStart = objRefs[start].OffsetChildren;
			var childrenEnd = end < objRefs.Length ? objRefs[end].OffsetChildren : (uint)childrenEdges.Length;
			for (uint i = childrenStart; i < childrenEnd; i++)
			{
				if (childrenEdges[i] != UInt32.MaxValue)
				{
					var child = GetVertexType(childrenEdges[i]);
					result.Add(child);
				}
			}
			return result;
		}

		/// <summary>
		/// Same range logic as GetClassChildren, applied to the parent runs.
		/// </summary>
		private HashSet<uint> GetClassParents(uint classId)
		{
			var result = new HashSet<uint>();
			if (classId >= typeStats.ClassDescriptors.Length)
				return result;
			var start = typeStats.ClassDescriptors[classId].ObjectsStartIndex;
			var end = classId + 1 < typeStats.ClassDescriptors.Length ? typeStats.ClassDescriptors[classId + 1].ObjectsStartIndex : (uint)objRefs.Length;
			if (start >= end)
				return result;
			var parentsStart = objRefs[start].OffsetParents;
			var parentsEnd = end < objRefs.Length ? objRefs[end].OffsetParents : (uint)parentsEdges.Length;
			for (uint i = parentsStart; i < parentsEnd; i++)
			{
				if (parentsEdges[i] != UInt32.MaxValue)
				{
					var parent = GetVertexType(parentsEdges[i]);
					result.Add(parent);
				}
			}
			return result;
		}

		public List<uint> GetVertexDominees(uint vertexIdx)
		{
			if (dominatorTree == null)
				FindDominators();
			var vertexDominees = dominatorTree.GetDominees(vertexIdx);
			// Largest retained size first; the dominator tree is built on first use.
			vertexDominees.Sort((uint x, uint y) => Math.Sign((long) (GetVertexRetainedSize(y) - GetVertexRetainedSize(x))));
			return vertexDominees;
		}

		public uint GetVertexDominator(uint vertexIdx)
		{
			if (dominatorTree == null)
				FindDominators();
			return dominatorTree.GetDominator(vertexIdx);
		}

		public ulong GetVertexRetainedSize(uint vertexIdx)
		{
			return retentionSizes[vertexIdx];
		}

		public string GetVertexStringValue(uint objectId) 
		{
			if (!GetVertexIsString(objectId))
			{
				return null;
			}

			return stringValues[objectId];
		}

		/// <summary>
		/// Walks up the dominator chain and returns 0 if any dominator has the same type, so
		/// per-type totals do not count memory already inside a same-type dominator. The walk stops
		/// at a vertex the tree reports as its own dominator.
		/// </summary>
		public ulong GetVertexRetainedSizeForTypeStats(uint vertexIdx)
		{
			var vertexType = GetVertexType(vertexIdx);
			var vertexDominator = GetVertexDominator(vertexIdx);
			var retainedSize = retentionSizes[vertexIdx];
			while (vertexIdx != (vertexDominator = GetVertexDominator(vertexIdx)))
			{
				if (vertexType == GetVertexType(vertexDominator))
					return 0;
				vertexIdx = vertexDominator;
			}
			return retainedSize;
		}

		public HashSet<uint> GetVerticesOfType(uint classId)
		{
			var result = new HashSet<uint>();
			if (classId >= typeStats.ClassDescriptors.Length)
				return result;
			var start = typeStats.ClassDescriptors[classId].ObjectsStartIndex;
			var end = classId + 1 < typeStats.ClassDescriptors.Length ? typeStats.ClassDescriptors[classId + 1].ObjectsStartIndex : (uint)objRefs.Length;
			for (uint i = start; i < end; i++)
				result.Add(i);
			return result;
		}

		/// <summary>
		/// Offline graphs already store remapped class ids, so only the low dword is taken; live
		/// graphs go through the type-stats mapping.
		/// </summary>
		public uint GetNewClassId(T originalClassId)
		{
			return isOffline ? getLowDWord(originalClassId) : typeStats.GetNewClassId(originalClassId);
		}

		/// <summary>
		/// Returns a root reference for the object whose flag lacks WeaklyReachable, or null if
		/// there is none or every entry is weak.
		/// </summary>
		public RootReference GetStrongRoot(uint objectId)
		{
			if (!isSorted)
			{
				// Sorting happens once, on the first call; isSorted is not cleared by
				// AddRootReference.
				rootRefs.Sort(new RootRefComparer());
				isSorted = true;
			}

			if (rootIds.Contains(objectId))
			{
				var index = rootRefs.BinarySearch(new RootReference{RootRefId = objectId}, new RootRefComparer());
                                            
				// Look up
				int i = index;
				// BinarySearch may land anywhere inside a run of equal ids, so the run is scanned
				// upward and then downward from that point.
				while (i >= 0 && rootRefs[i].RootRefId == objectId)
				{
					// The flag equals itself with the WeaklyReachable bit masked off only when
					// that bit is clear.
					if (rootRefs[i].RootFlag.Equals(rootRefs[i].RootFlag & ~GcRootFlag.WeaklyReachable))
					{
						return rootRefs[i];
					}
					i--;
				}

				// Look down
				i = index;
				while ((i < rootRefs.Count && rootRefs[i].RootRefId == objectId))
				{
					if (rootRefs[i].RootFlag.Equals(rootRefs[i].RootFlag & ~GcRootFlag.WeaklyReachable))
					{
						return rootRefs[i];
					}
					i++;
				}
			}

			return null;
		}

		/// <summary>
		/// Places the object in the next free slot of its class, records raw id → vertex index, and
		/// appends its raw child ids to the class's child region. The two halves of each child id
		/// go into childrenEdges and parentsEdges until FillParents resolves them.
		/// </summary>
		public uint AddObject(T fromObjectId, uint classId, IEnumerable<T> children)
		{
			// The post-increment both claims this slot and advances the class cursor, keeping each
			// class's objects contiguous.
			var curObjectIdx = typeStats.ClassDescriptors[classId].ObjectsStartIndex++;
			raw2NewObjectId[fromObjectId] = curObjectIdx;
			this.objRefs[curObjectIdx].ClassId = classId;
			this.objRefs[curObjectIdx].OffsetChildren = typeStats.ClassDescriptors[classId].ChildrenStartIndex;            
			foreach (var unConvertedObjId in children)
		    {
				uint curChildIdx = typeStats.ClassDescriptors[classId].ChildrenStartIndex++;
				this.childrenEdges[curChildIdx] = getLowDWord(unConvertedObjId);
				this.parentsEdges[curChildIdx] = getHighDWord(unConvertedObjId);
			}
			return curObjectIdx;
		}

		/// <summary>
		/// Resolves raw child ids to vertex indices, counts parents per object and per class, gives
		/// each object a parent run sized to its count, then fills those runs in one pass over the
		/// child edges. It must run once, after all AddObject calls and before any parent or
		/// dominator query.
		/// </summary>
		public void FillParents()
		{
			//We need to know the number of parents for each object
			typeStats.FixClassObjectOffsetsAfterPopulation();
			for (int i=0; i<this.childrenEdges.Length; i++)
			{
				//Uncompress child id
				var unConvertedObjId = reconstructOriginalId(childrenEdges[i], parentsEdges[i]);
				uint childIdx;
				if (raw2NewObjectId.TryGetValue(unConvertedObjId, out childIdx))
				{
					uint childClassId = this.objRefs[childIdx].ClassId;
					this.objRefs[childIdx].ParentsCount++;
					typeStats.ClassDescriptors[childClassId].ParentsCount++;
				}
				else
					childIdx = UInt32.MaxValue;
				// Children that were never added become UInt32.MaxValue and are skipped by all
				// edge readers; every parentsEdges slot is cleared, since the high dwords are no
				// longer needed.
				childrenEdges[i] = childIdx;
				parentsEdges[i] = UInt32.MaxValue;
			}
			//Recalc readOffsets for class-based lists
			uint totalOffset = 0;
			// A prefix sum gives each class a starting offset in parentsEdges. Example: class
			// parent counts 3, 0, 2 give starts 0, 3, 3.
			for (int i=0; i<typeStats.ClassDescriptors.Length; i++)
			{
				var parentsCount = typeStats.ClassDescriptors[i].ParentsCount;
				typeStats.ClassDescriptors[i].ParentsCurrentIndex = totalOffset;
				totalOffset += parentsCount;
			}
			// Within its class region each object receives ParentsCount slots in vertex order;
			// OffsetCurrentParent starts at the run's beginning and serves as the write cursor
			// below.
			for (int i=0; i<this.objRefs.Length; i++)
			{
				uint classId = this.objRefs[i].ClassId;
				uint writeStartOffset = this.objRefs[i].ParentsCount;
				//Put parents offsets at the end
				this.objRefs[i].OffsetCurrentParent = this.objRefs[i].OffsetParents =
					typeStats.ClassDescriptors[classId].ParentsCurrentIndex;
				//Advance class offset
				typeStats.ClassDescriptors[classId].ParentsCurrentIndex += writeStartOffset;
			}
			//Fill parents using of read offsets
			uint objIdx = 0;
			// Edges are visited in offset order, and objIdx advances to the last vertex whose
			// child run begins at this offset, which also skips vertices with no children; this
			// relies on OffsetChildren ascending with vertex index.
			for (int childOffset = 0; childOffset < this.childrenEdges.Length; childOffset++)
			{
				//Move to the object whose children list contains this offset
				while (objIdx + 1 < this.objRefs.Length
					&& this.objRefs[objIdx + 1].OffsetChildren == childOffset)
					{
						++objIdx;
					}
				uint child = this.childrenEdges[childOffset];
				if (child == UInt32.MaxValue)
					continue;
				// Writes the owner into the child's next parent slot; the counts above ensure each
				// run is filled exactly.
				this.parentsEdges[this.objRefs[child].OffsetCurrentParent++] = objIdx;
			}
		}

		/// <summary>
		/// Each call adds its size to TotalSize. Like SetStringValue, it needs the raw-id map, so
		/// it must be called before ReleaseTempData.
		/// </summary>
		public void UpdateObjectSize(T objectId, ulong size)
		{
			var newId = raw2NewObjectId[objectId];
			objRefs[newId].Size = size;
			totalSize += size;
		}

		public void SetStringValue(T objectId, string value)
		{
			var newId = raw2NewObjectId[objectId];
			stringValues[newId] = value;
		}

		/// <summary>
		/// Roots whose raw id was never added as an object are silently dropped.
		/// </summary>
		public void AddRootReference(T rootRefId, GcRootKind rootKind, GcRootFlag rootFlag)
		{
			uint firstVertexIdx;
			if (raw2NewObjectId.TryGetValue(rootRefId, out firstVertexIdx))
				AddRootReference(new RootReference(firstVertexIdx, rootKind, rootFlag));			
		}

		public void AddRootReference(RootReference rootReference)
		{
			if (rootReference == null) return;

			rootIds.Add(rootReference.RootRefId);
			rootRefs.Add(rootReference);
		}

		/// <summary>
		/// Computes immediate dominators with SNCA, builds the tree, fills retained sizes starting
		/// from each dominator-tree root, then orders those roots by retained size, largest first.
		/// </summary>
		public void FindDominators()
		{
			var doms = SNCA();
			dominatorTree = new DominatorTree(doms);
			retentionSizes = new ulong[VerticesCount];
			foreach (var v in DominatorRoots)
			{
				CalcRetentionSize(v);
			}
			DominatorRoots.Sort((uint x, uint y) => Math.Sign((long) (GetVertexRetainedSize(y) - GetVertexRetainedSize(x))));
		}

		// We cannot use DFS because of the high recursion depth will through Stack overflow execption
		// Thanks to http://stackoverflow.com/questions/880161/recursion-to-iteration-automatic-stack for the approach
		void CalcRetentionSize(uint vertexIdx)
		{
			// First pass lists each vertex after its dominator by appending dominees to the
			// growing list; vertices whose retained size is already nonzero are not added again.
			var roots = new List<Tuple<uint,List<uint>>>();
			roots.Add(Tuple.Create(vertexIdx, GetVertexDominees(vertexIdx)));
			for (int rootIdx = 0; rootIdx < roots.Count; rootIdx++)
			{
				var children = roots[rootIdx].Item2;
				if (children != null)
				    foreach (var c in children)
				    {
				        if (retentionSizes[c] == 0)
				            roots.Add(Tuple.Create(c, GetVertexDominees(c)));
				    }
			}
			// Second pass runs in reverse, so every dominee is finished before its dominator:
			// retained = own size + sum of dominees' retained sizes. Example: A(10) dominates B(5)
			// and C(3), and B dominates D(2): D=2, C=3, B=7, A=20.
			for (int rootIdx = roots.Count-1; rootIdx >= 0; rootIdx--)
			{
				var curRoot = roots[rootIdx];
				var curRootIdx = curRoot.Item1;
				var curRootDominees = curRoot.Item2;
				var curRootSelfSize = GetVertexSize(curRootIdx);
				var curRootRetentionSize = curRootSelfSize;
				if (curRootDominees != null)
					foreach (var c in curRootDominees)
					    curRootRetentionSize += retentionSizes[c];
				retentionSizes[curRootIdx] = curRootRetentionSize;
			}
		}

		/// <summary>
		/// Lifts object edges to class edges: each class gets the classes of its objects' children
		/// and parents.
		/// </summary>
		public TypeGraph CreateTypeGraph()
		{
			var typeGraph = new TypeGraph();
			for (uint i = 0; i < typeStats.ClassDescriptors.Length; i++)
			{
				Util.ForEach (GetClassChildren (i), c => typeGraph.AddTypeChild (i, c));
				Util.ForEach (GetClassParents (i), p => typeGraph.AddTypeParent (i, p));
			}
			return typeGraph;
		}

		/// <summary>
		/// After this, ObjectIdsMap returns null, and every method that takes a raw id T
		/// (AddObject, FillParents, UpdateObjectSize, SetStringValue, AddRootReference by id) would
		/// dereference null.
		/// </summary>
		public void ReleaseTempData()
		{
			this.raw2NewObjectId.Clear();
			this.raw2NewObjectId = null;
		}

		#region SNCA - Semi-NCA Dominator Tree Algorithm

		// Returns object's parents for SNCA graph - i.e. if object is a root offset is beyond number of vertices
		List<uint> GetVertexParentsForSNCA(uint vertexIdx, HashSet<uint> setRoots)
		{
			// Root vertices also get VerticesCount as a parent, the index of the virtual super
			// root that links all roots into one graph.
			var parents = GetVertexParents(vertexIdx);
			if (setRoots.Contains(vertexIdx))
			{
				parents = parents ?? new List<uint>();
				parents.Add(VerticesCount);
			}
			return parents;
		}

		// Returns object's childs for SNCA graph - i.e. if object is a root offset is beyond number of vertices
		List<uint> GetVertexChildrenForSNCA(uint vertexIdx, HashSet<uint> setRoots)
		{
			// Index VerticesCount is the super root; its children are all root vertices.
			if (vertexIdx == VerticesCount)
				return setRoots.ToList();
			return GetVertexChildren(vertexIdx);
		}

		/// <summary>
		/// Implementation of SNCA algorithm.
		/// Described here: http://arxiv.org/abs/1304.6907
		/// </summary>
		uint[] SNCA()
		{
			// pre is based on DFS tree order (label 0 is used for super root)
			// idom is based on DFS spanning tree order (post order)
			// roots of DFS forest (roots array kept sorted since we traverse nodes in sorted order)

			var setRoots = rootIds;

			// SNCA works on labels = vertex index + 1, so label VN = VerticesCount + 1 is the
			// super root and DFS begins there.
			var VN = VerticesCount + 1;
			var iVertices = VerticesCount + 1;
			var iEdges = iVertices + 1;

			// Arrays get spare slots so that labels up to VN and preorder numbers up to n can both
			// index them.
			var output = new uint[iEdges];

			// Preorder node number
			var pre = new uint[iEdges];

			// Postorder node number 
			var pre2label = new uint[iEdges];

			// Parent in DFS search tree
			var parent = new uint[iEdges];

			// Best known ancestor
			var ancestor = new uint[iEdges];

			// Best node, on known path to root
			var best = new uint[iEdges];

			// Immediate dominator for a node
			var idom = output;

			// Reverse DFS graph
			// Initilizatoin
			for (uint i = 0; i <= iVertices; i++)
				best[i] = ancestor[i] = i;

			// idom is passed as label2pre: until the final phase it maps label → preorder number,
			// with UInt32.MaxValue for unreached labels. n is the count of reached nodes, with the
			// super root numbered 1.
			var n = preDFSp(VN, setRoots, ref idom, ref pre2label, ref parent);

			rcompressStack = new List<uint>();

			// Process graph
			for (uint i = n; i > 1; i--)
			{
				var e = pre2label[i];

				// pre[i] saves the DFS-tree parent before rcompress rewrites parent for
				// higher-numbered nodes; the final phase climbs this saved chain.
				pre[i] = parent[i];

				// Predecessors of node i in the original graph, converted back from label to
				// vertex index.
				var parents = GetVertexParentsForSNCA(pre2label[i] - 1, setRoots);
				if (parents != null)
					foreach (var v in parents)
					{
						// u is the predecessor's preorder number, read from the label2pre mapping
						// stored in idom.
						var u = idom[v + 1];
						if (u == UInt32.MaxValue)
							// Not visited in the tree
							continue;
								   
						// A predecessor numbered at most i is used directly; a higher one is
						// path-compressed first so ancestor[u] holds the minimum best value on its
						// tree path above i.
						if (u <= i)
							e = u;
						else
						{
							rcompress(u, parent, ancestor, i);
							e = ancestor[u];
						}

						if (best[e] < best[i]) 
							best[i] = best[e];
					}
			   

				// Records i's semidominator candidate for later compressions.
				ancestor[i] = best[i];
			}
			rcompressStack = null;
			// Preorder 1 is the super root; making it its own parent stops the climb in the next
			// loop.
			pre[1] = 1;

			// The super root dominates itself.
			idom[VN] = VN;

			// Get dominators
			for (uint i = 2; i <= n; i++)
			{
				// Nodes are processed in ascending preorder, so pre[u] for u < i already holds u's
				// immediate dominator; climbing stops at the first ancestor not above best[i].
				var u = pre[i];
				while (u > best[i])
					u = pre[u];

				pre[i] = u;

				// Stored back by label: idom[label] = dominator label, overwriting the earlier
				// label2pre contents.
				idom[pre2label[i]] = pre2label[pre[i]];
			}

			return idom;
		}

		// Returs spanning forest for graph starting in root. Returns number of visited nodes.
		// Implementation is DFS algorithm is non-recursive manner - avoid the limitation of small stack size.
		struct PreDFSParams
		{
			internal uint[] label2pre;
			internal uint[] pre2label;
			internal uint next;

			internal uint[] parent;
			internal HashSet<uint> setRoots;
		}
		/// <summary>
		/// Numbers the nodes reachable from root in DFS preorder starting at 1, fills pre2label and
		/// parent (parent by preorder number), and returns the count.
		/// </summary>
		uint preDFSp(uint root, HashSet<uint> setRoots, ref uint[] label2pre, ref uint[] pre2label, ref uint[] parent)
		{
			var preDfsParams = new PreDFSParams
			{
				setRoots = setRoots,
				label2pre = label2pre,
				pre2label = pre2label,
				parent = parent,
				next = 1
			};

			// Nodes are not yet visited
			for (uint i = 0; i < preDfsParams.label2pre.Length; i++)
				preDfsParams.label2pre[i] = UInt32.MaxValue;
			rPreDFSp(root, ref preDfsParams);
			return preDfsParams.next - 1;
		}

		/// <summary>
		/// Iterative DFS; the stack holds (node label, parent preorder) pairs pushed node first, so
		/// each pop takes the parent first.
		/// </summary>
		void rPreDFSp(uint v, ref PreDFSParams preDfsParams)
		{
			var stack = new Stack<uint>();
			stack.Push(v);
			// The start node's parent is UInt32.MaxValue, which SNCA later overrides with pre[1] =
			// 1.
			stack.Push(uint.MaxValue);

			while (stack.Count > 0)
			{
				var w = stack.Pop();
				var n = stack.Pop();

				// A node may be pushed more than once; only the first pop numbers it.
				if (preDfsParams.label2pre[n] == UInt32.MaxValue)
				{
					var x = preDfsParams.next;
					preDfsParams.pre2label[x] = n;
					preDfsParams.label2pre[n] = x;
					preDfsParams.parent[x] = w;

					//Add children
					var childs = GetVertexChildrenForSNCA(n - 1, preDfsParams.setRoots);
					if (childs != null)
					{
						// Pushing in reverse makes children pop in list order, matching a
						// recursive DFS.
						for (int i = childs.Count - 1; i >= 0; i--)
						{
							// Child vertex indices become labels by adding 1.
							uint u = childs[i] + 1;
							if (preDfsParams.label2pre[u] == UInt32.MaxValue)
							{
								stack.Push(u);
								stack.Push(x);
							}
						}
					}
					preDfsParams.next++;
				}
			}
		}

		/// <summary>
		/// Reverses ancestor tree until reaching node with better ?
		/// </summary>
		/// <param name="v">Node</param>
		/// <param name="parent">Parrent array</param>
		/// <param name="label">Label array</param>
		/// <param name="c">Value of tree used by compart phase</param>
		void rcompress(uint v, uint[] parent, uint[] label, uint c)
		{
			// Build path to root
			var actualParent = v;
			rcompressStack.Clear();
			// Climbs parent links from v while the parent's number exceeds c, collecting the path;
			// the last node added has a parent at or below c.
			while (parent[actualParent] > c)
			{
				rcompressStack.Add(actualParent);
				actualParent = parent[actualParent];
			}
			rcompressStack.Add(actualParent);

			// Reverse tree path
			for (int i = rcompressStack.Count - 1; i > 0; i--)
			{
				// Going from the top of the path down, each node takes the smaller label of the
				// node above it and inherits that node's parent, so afterwards every node on the
				// path points to the same node at or below c and carries the path's minimum label.
				var x = rcompressStack[i];
				actualParent = rcompressStack[i - 1];
				if (label[x] < label[actualParent])
					label[actualParent] = label[x];
				parent[actualParent] = parent[x];
			}
		}
	#endregion
	}
}
