/*
 * Turns an immediate-dominator array into a compact tree of per-object parent indexes plus one
 * flat child array, where each object owns a contiguous slice. Index i of idoms stands for object
 * i - 1, and the last index is the root. Objects whose dominator is the root or uint.MaxValue
 * become tree roots and their own parent.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
namespace Telerik.JustTrace.Api.Data.Memory
{
	internal class DominatorTree
	{
		/// <summary>
		/// ChildrenCount and FirstChildIdx share bytes: counts are gathered first and then
		/// overwritten by offsets.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Pack = 1)]
		private struct DominatorInfo
		{
			[FieldOffset(0)]
			public uint FirstChildIdx;
			[FieldOffset(0)]
			public uint ChildrenCount;
			[FieldOffset(4)]
			public uint ParentIdx;
		}

		private readonly DominatorTree.DominatorInfo[] dominatorInfos;
		private readonly uint[] dominatorChildren;
		private readonly List<uint> dominatorRoots;

		public List<uint> DominatorRoots
		{
			get
			{
				return this.dominatorRoots;
			}
		}

		public DominatorTree(uint[] idoms)
		{
			int rootIdom = idoms.Length - 1;
			this.dominatorInfos = new DominatorInfo[rootIdom];
			this.dominatorRoots = new List<uint>();
			uint totalChildren = 0u;
			for (uint i = 1u; i < rootIdom; i++)
			{
				uint objectIdx = i - 1u;
				if (idoms[i] == rootIdom || idoms[i] == uint.MaxValue)
				{
					this.dominatorInfos[objectIdx].ParentIdx = objectIdx;
					this.dominatorRoots.Add(objectIdx);
				}
				else
				{
					uint parentIdx = idoms[i] - 1u;
					this.dominatorInfos[objectIdx].ParentIdx = parentIdx;
					this.dominatorInfos[parentIdx].ChildrenCount += 1u;
					totalChildren += 1u;
				}
			}
			this.dominatorChildren = new uint[totalChildren];
			uint childOffset = 0u;
			// Prefix sums turn counts into start offsets; counts [2,0,0] give [0,2,2].
			for (uint i = 0u; i < this.dominatorInfos.Length; i++)
			{
				uint childrenCount = this.dominatorInfos[i].ChildrenCount;
				this.dominatorInfos[i].FirstChildIdx = childOffset;
				childOffset += childrenCount;
			}
			for (uint i = 1u; i < rootIdom; i++)
			{
				uint objectIdx = i - 1u;
				if (idoms[i] != rootIdom && idoms[i] != uint.MaxValue)
				{
					uint parentIdx = idoms[i] - 1u;
					// Filling advances each start to its slice end, [2,2,2] in the example, so the
					// loop below shifts values one slot right to restore [0,2,2].
					uint childIdx = this.dominatorInfos[parentIdx].FirstChildIdx++;
					this.dominatorChildren[childIdx] = objectIdx;
				}
			}
			if (this.dominatorInfos.Length > 0)
			{
				for (uint i = (uint)(this.dominatorInfos.Length - 1); i > 0u; i--)
				{
					this.dominatorInfos[i].FirstChildIdx = this.dominatorInfos[i - 1u].FirstChildIdx;
				}
				this.dominatorInfos[0].FirstChildIdx = 0u;
			}
		}

		public uint GetDominator(uint objectId)
		{
			return this.dominatorInfos[objectId].ParentIdx;
		}

		public List<uint> GetDominees(uint objectId)
		{
			List<uint> dominees = new List<uint>();
			uint firstChild = this.dominatorInfos[objectId].FirstChildIdx;
			// A slice ends where the next object's slice begins, or at the array end for the last
			// object.
			uint endChild = objectId + 1u < this.dominatorInfos.Length ? this.dominatorInfos[objectId + 1u].FirstChildIdx : (uint)this.dominatorChildren.Length;
			for (uint i = firstChild; i < endChild; i++)
			{
				dominees.Add(this.dominatorChildren[i]);
			}
			return dominees;
		}
	}
}
