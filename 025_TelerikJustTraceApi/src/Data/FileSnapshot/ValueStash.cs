/*
 * Holds the values of durable members so they can be stored and read by member id, behind the
 * IValueStash interface. ValueStash sorts schema elements into private arrays typed by each
 * element's DataType, with object slots for the rest, and builds an id-to-slot map that StoreValue
 * and GetValue route through. CollectionValueStash compiles one adder delegate per collection
 * type, caches it in a shared dictionary, and appends values in call order. TupleValueStash
 * compiles a constructor delegate once per closed generic type and adds a built tuple to a given
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    public sealed class ValueStash : IValueStash
    {
        public readonly int SchemaVersion;

        // Custom Array data
        private readonly bool[] boolData;
        private readonly byte[] byteData;
        private readonly sbyte[] sbyteData;
        private readonly char[] charData;
        private readonly ushort[] ushortData;
        private readonly short[] shortData;
        private readonly uint[] uintData;
        private readonly int[] intData;
        private readonly ulong[] ulongData;
        private readonly long[] longData;
        private readonly float[] floatData;
        private readonly double[] doubleData;

        // Generic object Data
        private readonly object[] objectData;

        /// <summary>
        /// Maps each schema element id to its slot: an index into a typed array, or a null Array
        /// meaning the index is into objectData.
        /// </summary>
        private readonly Dictionary<int, MappingEntry> fieldMapping = new Dictionary<int, MappingEntry>();

        /// <summary>
        /// Reflection finds every private instance array field, and each element goes to the field
        /// typed DataType[] or else to objectData. Example: two int elements and one string element
        /// give intData of length 2 with indexes 0 and 1, and objectData of length 1. Fields no
        /// element maps to stay null.
        /// </summary>
        internal ValueStash(IEnumerable<ISchemaElement> elements, int version)
        {
            this.SchemaVersion = version;

            // Next thing we need to to is find the proper data fields we need to store this data in
            // To do this, we create a giant mapping table that's indexed by the Id
            var dataArrayFields = typeof(ValueStash).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                                                    .Where(fi => fi.FieldType.IsArray)
                                                    .ToList();
            var objectDataField = dataArrayFields.FirstOrDefault(fi => fi.FieldType == typeof(object[]));

            // Next we compute the size of each array we need and store it in the array
            var fieldGroups = from element in elements
                                let dataArrayType = element.DataType.MakeArrayType()
                                let dataArrayField = dataArrayFields.FirstOrDefault(fi => fi.FieldType == dataArrayType) ?? objectDataField
                                group element by dataArrayField;

            var allFields = fieldGroups.ToList();
            var knownIds = new HashSet<int>();

            // First create all the arrays
            foreach (var fieldGroup in allFields)
            {
                var size = fieldGroup.Count();

                if (size == 0)
                {
                    continue;
                }

                var field = fieldGroup.Key;
                // Each array is created with exactly as many slots as its group has elements and
                // is assigned to its field through reflection.
                var array = Array.CreateInstance(field.FieldType.GetElementType(), size);
                field.SetValue(this, array);

                var dataIndex = 0;
                foreach (var element in fieldGroup)
                {
                    // Ids must be unique across all groups, not just within one array.
                    if (!knownIds.Add(element.Id))
                    {
                        throw new ArgumentException(string.Format("Duplicate schema element ID found. ID = '{0}'", element.Id));
                    }

                    var isObjectData = field == objectDataField;
                    // Object slots keep a null Array in the entry, which is how StoreValue and
                    // GetValue know to use objectData.
                    Array fieldArray = isObjectData ? null : array;

                    var entry = new MappingEntry(dataIndex, fieldArray);
                    this.fieldMapping[element.Id] = entry;
                    ++dataIndex;
                }
            }
        }

        /// <summary>
        /// An id that is not in the schema throws ArgumentOutOfRangeException.
        /// </summary>
        public void StoreValue<T>(int id, T value)
        {
            MappingEntry entry;

            if (!this.fieldMapping.TryGetValue(id, out entry))
            {
                throw new ArgumentOutOfRangeException("id", id, "Durable member ID not found in schema.");
            }
            else
            {
                // The typed array is used only when T is exactly its element type. Slots that
                // live in objectData take the value at the entry's index; other types are rejected.
                var array = entry.Array as T[];

                if (array != null)
                {
                    array[entry.DataIndex] = value;
                }
                else if (entry.Array == null)
                {
                    this.objectData[entry.DataIndex] = value;
                }
                else
                {
                    // The message names the element type of the slot's array, which is the type
                    // the caller should have used for T.
                    var arrayType = entry.Array.GetType().GetElementType();
                    throw new ArgumentException(string.Format("Wrong type used to store durable member value. Should be '{0}'", arrayType));
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as StoreValue; object slots are read with a (T) cast, so a
        /// mismatched T throws InvalidCastException.
        /// </summary>
        public T GetValue<T>(int id)
        {
            MappingEntry entry;

            if (!this.fieldMapping.TryGetValue(id, out entry))
            {
                throw new ArgumentOutOfRangeException("id", id, "Durable member ID not found in schema.");
            }
            else
            {
                var array = entry.Array as T[];

                if (array != null)
                {
                    return array[entry.DataIndex];
                }
                else if (entry.Array == null)
                {
                    return (T)this.objectData[entry.DataIndex];
                }
                else
                {
                    var arrayType = entry.Array.GetType().GetElementType();
                    throw new ArgumentException(string.Format("Wrong type used to retrieve durable member value. Should be '{0}'", arrayType));
                }
            }
        }

        /// <summary>
        /// Only objectData slots are set to null, dropping their references; values in the typed
        /// arrays stay until they are overwritten.
        /// </summary>
        public void Reset()
        {
            if (this.objectData != null)
            {
                for (var i = 0; i < this.objectData.Length; i++)
                {
                    this.objectData[i] = null;
                }
            }
        }

        /// <summary>
        /// Slot location for one member id, as built by the ValueStash constructor.
        /// </summary>
        private struct MappingEntry
        {
            public readonly int DataIndex;
            public readonly Array Array; // == null for `object` arrays

            public MappingEntry(int dataIndex, Array array)
            {
                this.DataIndex = dataIndex;
                this.Array = array;
            }
        }
    }

    internal class CollectionValueStash : IValueStash
    {
        /// <summary>
        /// Uses the element type as its type argument, so StoreValue&lt;T&gt; can cast the cached
        /// Delegate only when T is the collection's element type.
        /// </summary>
        private delegate void AddMethod<T>(IEnumerable<T> collection, int index, T value);

        // Cache key is the collection type, value is an lambda: (collection, index, value) => collection.(Add/index)(index, value)
        private static readonly Dictionary<Type, Delegate> adderCache = new Dictionary<Type, Delegate>();

        private readonly Delegate add;
        private readonly object collection;

        /// <summary>
        /// Position of the next value, used for array assignment; it advances after every store.
        /// </summary>
        private int index;

        private CollectionValueStash(Delegate add, object collection)
        {
            this.add = add;
            this.collection = collection;
        }

        /// <summary>
        /// The compiled lambda casts the collection to its concrete type, then either calls the
        /// first public method named Add that GetMethods returns or, for arrays, assigns the value
        /// at the index. For List&lt;int&gt; the index is ignored, while for int[] the value goes
        /// to arr[index]. A type with neither throws ArgumentException.
        /// </summary>
        public static CollectionValueStash Create(object collection)
        {
            var collectionType = collection.GetType();

            Delegate add = null;

            // The cache is static and shared, and the lock covers both the lookup and the compile,
            // so each collection type is compiled at most once.
            lock (adderCache)
            {
                if (!adderCache.TryGetValue(collectionType, out add))
                {
                    var enumerableType = collectionType.GetGenericInterfaceImplementation(typeof(IEnumerable<>));
                    var elementType = enumerableType.GetGenericArguments()[0];

                    var collectionParameter = Expression.Parameter(enumerableType, "collectionParam");
                    var indexParameter = Expression.Parameter(typeof(int), "index");
                    var valueParameter = Expression.Parameter(elementType, "value");
                    var collectionVariable = Expression.Variable(collectionType, "collection");
                    Expression assignExpr = null;

                    var addMethod = collectionType.GetMethods().FirstOrDefault(pi => pi.Name == "Add");

                    if (addMethod != null)
                    {
                        assignExpr = Expression.Call(collectionVariable, addMethod, valueParameter);
                    }
                    else if (collectionType.IsArray)
                    {
                        assignExpr = Expression.Assign(
                             Expression.ArrayAccess(collectionVariable, indexParameter),
                             valueParameter);
                    }

                    if (assignExpr == null)
                    {
                        throw new ArgumentException(string.Format("Collection of type '{0}' is immutable", collectionType));
                    }

                    // The delegate type is closed over the element type taken from the
                    // IEnumerable<> implementation.
                    var lambdaType = typeof(AddMethod<>).MakeGenericType(elementType);

                    var assignExpression = Expression.Block(
                            new[] { collectionVariable },
                            Expression.Assign(collectionVariable, Expression.Convert(collectionParameter, collectionType)),
                            assignExpr);

                    var adderLambda = Expression.Lambda(lambdaType, assignExpression, collectionParameter, indexParameter, valueParameter);

                    add = adderLambda.Compile();

                    adderCache[collectionType] = add;
                }
            }

            return new CollectionValueStash(add, collection);
        }

        /// <summary>
        /// The id is ignored, so values land in the order StoreValue is called; a T that differs
        /// from the element type makes the delegate cast throw InvalidCastException.
        /// </summary>
        public void StoreValue<T>(int id, T value)
        {
            // Marry the generic delegate type with the runtime type and call the delegate
            var genericAdd = (AddMethod<T>)this.add;
            genericAdd((IEnumerable<T>)this.collection, this.index, value);
            ++this.index;
        }

        public T GetValue<T>(int id)
        {
            throw new NotSupportedException();
        }
    }

    internal partial class TupleValueStash<TTuple, TItem1, TItem2> : ITupleValueStash, IValueStash
    {
        /// <summary>
        /// Static per closed generic type, so the constructor delegate is compiled once for each
        /// TTuple, TItem1 and TItem2 combination.
        /// </summary>
        private static readonly TupleCtor tupleCtor;

        static TupleValueStash()
        {
            // Generate the entire thing
            var constructor = typeof(TTuple).GetConstructor(new[] { typeof(TItem1), typeof(TItem2) });
            var item1Parameter = Expression.Parameter(typeof(TItem1), "item1");
            var item2Parameter = Expression.Parameter(typeof(TItem2), "item2");
            var delegateType = typeof(TupleCtor);

            var lambda = Expression.Lambda(
                            delegateType,
                            Expression.New(constructor, item1Parameter, item2Parameter),
                            item1Parameter,
                            item2Parameter);

            // Cache it
            tupleCtor = (TupleCtor)lambda.Compile();
        }

        private delegate TTuple TupleCtor(TItem1 item1, TItem2 item2);

        private TItem1 item1;
        private TItem2 item2;

        /// <summary>
        /// The collection must implement ICollection&lt;TTuple&gt;, otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public void StoreInCollection(object collection)
        {
            ((ICollection<TTuple>)collection).Add(tupleCtor(this.item1, this.item2));
        }

        public T GetValue<T>(int id)
        {
            throw new NotSupportedException();
        }
    }
}
