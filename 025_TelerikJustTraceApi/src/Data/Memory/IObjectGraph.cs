/*
 * Lets callers query a snapshot's object graph by uint vertex index whatever the profilee's
 * pointer size is. ArchitectureSpecificDataLoader<T> exposes its ObjectGraph<T> through this
 * interface.
 */
namespace Telerik.JustTrace.Api.Data.Memory
{
    using System.Collections.Generic;

    /// <summary>
    /// The object graph of a snapshot by vertex index, whatever the profilee's pointer size.
    /// </summary>
    public interface IObjectGraph
    {
        uint VerticesCount { get; }

        ulong TotalSize { get; }

        List<uint> DominatorRoots { get; }

        HashSet<uint> DisposedObjects { get; }

        uint GetVertexType(uint vertexIdx);

        ulong GetVertexSize(uint vertexIdx);

        ulong GetVertexRetainedSize(uint vertexIdx);

        uint GetVertexDominator(uint vertexIdx);

        List<uint> GetVertexDominees(uint vertexIdx);

        List<uint> GetVertexParents(uint vertexIdx);

        List<uint> GetVertexChildren(uint vertexIdx);

        HashSet<uint> GetVerticesOfType(uint classId);

        string GetVertexStringValue(uint objectId);

        /// <summary>
        /// Roots are returned as RootReference&lt;uint&gt; even when the profilee uses 64-bit
        /// pointers.
        /// </summary>
        RootReference<uint> GetStrongRoot(uint objectId);

        /// <summary>
        /// Both outputs are nullable ints, so a caller must check each one for a value.
        /// </summary>
        bool GetReferenceFieldId(uint objectId, uint referredObject, out int? fieldIndex, out int? arrayIndex);

        StaticFieldInfo GetStaticFieldInfo(uint hostArrayObjectId, int elementIndex);

        ArrayInstanceInfo GetArrayInfo(uint arrayObjectId);
    }
}
