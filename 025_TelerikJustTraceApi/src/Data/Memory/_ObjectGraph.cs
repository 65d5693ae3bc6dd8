/*
 * Stores the reference layout of an object graph. Small layouts are kept as a uint array, and
 * large ones as byte arrays keyed by object id. Array-instance info and string values are also
 * kept in dictionaries keyed by id. GetCoercionRules lets older data load: when the stored fields
 * use the old tuple-array format, it converts them into the dictionaries used now.
 */
namespace Telerik.JustTrace.Api.Data.Memory
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Collections.Generic;
    using Telerik.JustTrace.Api.Utilities;
    using Telerik.JustTrace.Api.Data.FileSnapshot;

    #region _ObjectGraph

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [CompatibleType]
    public struct _ObjectGraph
    {
        [DurableMember]
        public uint[] referenceLayoutBitsSmall;
        [DurableMember]
        public Dictionary<uint, byte[]> referenceLayoutBitsBig;
        [DurableMember]
        public Dictionary<uint, ArrayInstanceInfo> arrayInstancesInfo;

        [DurableMember]
        public Dictionary<uint, string> stringValues;

        [CoercionRuleProvider]
        static void GetCoercionRules(CoercionContext<_ObjectGraph> coercion)
        {
            // Each old tuple becomes one entry keyed by its ObjectId; Dictionary.Add throws if two
            // tuples share an id.
            if (coercion.HasField(FieldKeys.referenceLayoutBitsBig_OldFormat))
            {
                coercion.Override(me => me.referenceLayoutBitsBig, ctx =>
                {
                    var temp = new Dictionary<uint, byte[]>();
                    var bigArrayTuples = ctx.Values.GetValue<_BigLayoutBitsTuple[]>((int)FieldKeys.referenceLayoutBitsBig_OldFormat);
                    foreach (var element in bigArrayTuples)
                    {
                        temp.Add(element.ObjectId, element.Bits);
                    }
                    ctx.Object.referenceLayoutBitsBig = temp;
                });
            }

            // Same conversion for array info: each old tuple's ObjectId and Info become one entry
            // of the current dictionary.
            if (coercion.HasField(FieldKeys.arrayInstancesInfo_OldFormat))
            {
                coercion.Override(me => me.arrayInstancesInfo, ctx =>
                {
                    var info = new Dictionary<uint, ArrayInstanceInfo>();
                    var arrayInfoTuples = ctx.Values.GetValue<_ArrayInstanceInfoTuple[]>((int)FieldKeys.arrayInstancesInfo_OldFormat);
                    foreach (var element in arrayInfoTuples)
                    {
                        info.Add(element.ObjectId, element.Info);
                    }
                    ctx.Object.arrayInstancesInfo = info;
                });
            }
        }

        /// <summary>
        /// The implicit member values serve as field numbers, as the casts above show. Reordering
        /// or inserting members would shift the numbers that existing data is read with.
        /// </summary>
        [FieldKeys]
        private enum FieldKeys
        {
            referenceLayoutBitsSmall,
            referenceLayoutBitsBig_OldFormat,
            arrayInstancesInfo_OldFormat,
            referenceLayoutBitsBig,
            arrayInstancesInfo,
            stringValues
        }
    }
    #endregion _ObjectGraph
}
