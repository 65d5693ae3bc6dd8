/*
 * Holds the parts of one memory snapshot (assembly map, class map, type graph, object graph and an
 * array of GcStats) and answers reference questions over them. Class-level incoming and outgoing
 * references come straight from the private type graph. GetReferenceFieldName turns one
 * object-to-object edge into a readable label. It asks the object graph for the source object's
 * type and for the field id or slot of the edge, then asks the class map for names. All parts are
 * assigned once in the constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;

namespace Telerik.JustTrace.Api.Data.Memory
{
    public class MemoryState
    {
        /// <summary>
        /// Not exposed as a property; only the two class reference methods below query it.
        /// </summary>
        private readonly TypeGraph typeGraph;

        public MemoryState(AssemblyMap assemblyMap, ClassMap classMap, TypeGraph typeGraph, IObjectGraph objectGraph, GcStats[] gcStats)
        {
            this.GcStats = gcStats;
            this.ObjectGraph = objectGraph;
            this.typeGraph = typeGraph;
            this.ClassMap = classMap;
            this.AssemblyMap = assemblyMap;
        }

        public AssemblyMap AssemblyMap { get; private set; }

        public ClassMap ClassMap { get; private set; }

        public IObjectGraph ObjectGraph { get; private set; }

        public GcStats[] GcStats { get; private set; }

        /// <summary>
        /// Taken from the object graph on every read, so ObjectGraph must be set for this to work.
        /// </summary>
        public ulong TotalSize
        {
            get { return this.ObjectGraph.TotalSize; }
        }

        /// <summary>
        /// Type parents in the type graph stand for incoming references; the bool and set are
        /// whatever the type graph returns.
        /// </summary>
        public bool GetClassIncomingRefs(uint classId, out HashSet<uint> incomingRefs)
        {
            return this.typeGraph.GetTypeParents(classId, out incomingRefs);
        }

        public bool GetClassOutgoingRefs(uint classId, out HashSet<uint> outgoingRefs)
        {
            return this.typeGraph.GetTypeChildren(classId, out outgoingRefs);
        }

        /// <summary>
        /// Lookups run in a fixed order: instance field, then static field, then array element.
        /// actualClassName starts as the source object's class and changes only when a static field
        /// is found, to the class that declares it. referenceKind stays Unknown whenever null is
        /// returned.
        /// </summary>
        public string GetReferenceFieldName(uint sourceObjId, uint referredObjId, out string actualClassName, out ReferenceKind referenceKind)
        {
            referenceKind = ReferenceKind.Unknown;
            var objectGraph = this.ObjectGraph;
            var classMap = this.ClassMap;
            var classId = objectGraph.GetVertexType(sourceObjId);
            actualClassName = classMap.GetClassName(classId);
            ClassInfo classInfo;
            if (!classMap.GetClassInfo(classId, out classInfo))
            {
                return null;
            }

            int? fieldId;
            int? arrayIndex;
            if (!objectGraph.GetReferenceFieldId(sourceObjId, referredObjId, out fieldId, out arrayIndex))
            {
                return null;
            }

            // Without a Layout no instance field can be matched, so the code goes on to the slot
            // checks. The id is passed by ref, so FindReferenceInClassInfo may change the local
            // copy.
            if (fieldId.HasValue && classInfo.Layout != null)
            {
                var id = fieldId.Value;
                var instanceFieldInfo = classMap.FindReferenceInClassInfo(classInfo, ref id);
                if (instanceFieldInfo != null)
                {
                    referenceKind = ReferenceKind.InstanceField;
                    return instanceFieldInfo.Name;
                }
            }

            // A slot index is first tried as a static field of the source object; only if none is
            // found is it read as an array element.
            if (arrayIndex.HasValue)
            {
                var staticFieldInfo = objectGraph.GetStaticFieldInfo(sourceObjId, arrayIndex.Value);
                if (staticFieldInfo != null)
                {
                    var staticClassName = classMap.GetClassName(staticFieldInfo.ClassId);
                    actualClassName = staticClassName;
                    referenceKind = ReferenceKind.StaticField;
                    return staticFieldInfo.Name;
                }
                else
                {
                    // array
                    referenceKind = ReferenceKind.ArrayElement;
                    var arrayInfo = objectGraph.GetArrayInfo(sourceObjId);
                    // With no array info the raw slot is the only index, so slot 5 gives "[5]". A
                    // multi-index result such as {1, 2} joins to "[1,2]".
                    var indices = arrayInfo != null ? arrayInfo.ConvertOffsetToIndices(arrayIndex.Value) : new int[] { arrayIndex.Value };
                    return '[' + String.Join(",", indices) + ']';
                }
            }

            // Reached when a field id was found but matched no instance field and there was no
            // slot index.
            return null;
        }
    }
}
