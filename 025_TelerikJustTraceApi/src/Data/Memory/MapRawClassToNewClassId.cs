/*
 * Assigns dense, zero-based class ids to raw class keys in first-seen order and exposes the
 * resulting table.
 */
namespace Telerik.JustTrace.Api.Data.Memory
{
    using System.Collections.Generic;

    public class MapRawClassToNewClassId<T>
    {
        private readonly Dictionary<T, uint> raw2NewClassId = new Dictionary<T, uint>();

        public Dictionary<T, uint> Raw2NewClassId
        {
            get
            {
                return this.raw2NewClassId;
            }
        }

        private uint nextClassId;

        public uint GetNewClassId(T rawClassId)
        {
            uint classId = 0;
            if (!this.raw2NewClassId.TryGetValue(rawClassId, out classId))
            {
                // A new key takes the current counter value, so keys A, B, A yield ids 0, 1, 0.
                classId = this.nextClassId++;
                this.raw2NewClassId[rawClassId] = classId;
            }
            return classId;

        }
    }

}
