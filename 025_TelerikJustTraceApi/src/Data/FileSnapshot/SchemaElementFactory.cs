/*
 * Builds a schema element at runtime for each durable member type. Each element can read one value
 * from a BinaryReader into the reading context under its Id, and can append expression-tree
 * statements that write the same value to a BinaryWriter. Create chooses the element by checking,
 * in order, strings, a table of known primitive and primitive-array types, compatible or memento
 * types, IEnumerable collections and fixed arrays, and then lets enums override the choice. It
 * initializes the element from the member's attribute and wraps it when the member is optional.
 * Collection and enum elements call Create again for their parts, so schemas nest, and each
 * element's read and write sides mirror each other byte for byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using Telerik.JustTrace.Api.Extensions;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    /// <summary>
    /// Class that creates schema elements of different kind at runtime.
    /// </summary>
    internal static class SchemaElementFactory
    {
        /// <summary>
        /// Maps an exact member type to a factory. The factory builds a new element on each call,
        /// because every element later receives its own Id from its configuration.
        /// </summary>
        private static readonly Dictionary<Type, Func<ISchemaElement>> commonTypes = new Dictionary<Type, Func<ISchemaElement>>();

        /// <summary>
        /// Byte widths of types with a fixed binary form. They give the Size of single values, the
        /// element width used for raw array copies, and the key set for the primitive-array entries
        /// built in the static constructor.
        /// </summary>
        internal static readonly Dictionary<Type, Int32> primitiveTypeSizes = new Dictionary<Type, Int32>
        {
            { typeof(Boolean), 1 },
            { typeof(SByte), 1 },
            { typeof(Byte), 1},
            { typeof(Int16), 2 },
            { typeof(UInt16), 2 },
            { typeof(Char), 2 },
            { typeof(Int32), 4 },
            { typeof(UInt32), 4 },
            { typeof(Int64), 8 },
            { typeof(UInt64), 8 },
            { typeof(Single), 4 },
            { typeof(Double), 8 },
            { typeof(DateTime), 8 },
            { typeof(Guid), 16 },
        };

        /// <summary>
        /// Fills commonTypes once, before the first use of the class. Later assignments overwrite
        /// earlier ones for the same key.
        /// </summary>
        static SchemaElementFactory()
        {
            // Selects every public parameterless BinaryReader method whose name starts with
            // "Read", such as ReadInt32 or ReadDouble. Each return type becomes a key that maps to
            // PrimitiveSchemaElement of that type.
            var readers = typeof(BinaryReader).GetMethods().Where(mi => mi.Name.StartsWith("Read") && mi.GetParameters().Length == 0);
            foreach (var reader in readers)
            {
                // Strings are skipped because Create handles them separately, where they need a
                // DurableStringMemberAttribute to choose their encoding.
                if (reader.ReturnType != typeof(String))
                    commonTypes[reader.ReturnType] = () => (ISchemaElement)Activator.CreateInstance(typeof(PrimitiveSchemaElement<>).MakeGenericType(reader.ReturnType));
            }

            // For each fixed-size type T, T[] maps to a raw-copy array element. For example,
            // Int16[] becomes BlitArraySchemaElement<Int16>, which copies 2 bytes per item.
            foreach (var primitiveType in primitiveTypeSizes.Keys)
                commonTypes[primitiveType.MakeArrayType()] = () => (ISchemaElement)Activator.CreateInstance(typeof(BlitArraySchemaElement<>).MakeGenericType(primitiveType));

            // BinaryReader has no parameterless method returning Guid or DateTime. Guid is
            // therefore read and written through extension methods, and DateTime through its own
            // element.
            commonTypes[typeof(Guid)] = () => new ExtensionPrimitiveSchemaElement<Guid>();
            commonTypes[typeof(DateTime)] = () => new DateTimeSchemaElement();
        }

        /// <summary>
        /// Returns null when no rule matches the type. The callers in this file turn that null into
        /// an InvalidOperationException. The configuration is dereferenced whenever an element is
        /// produced, so it must be non-null in that case.
        /// </summary>
        public static ISchemaElement Create(Type memberType, DurableMemberAttribute configuration)
        {
            ISchemaElement schemaElement = null;

            // String is checked first because it implements IEnumerable<Char> and would otherwise
            // fall into the collection branch below.
            if (memberType == typeof(String))
            {
                // The attribute supplies the string encoding, so without it the method throws
                // before building anything.
                var config = configuration as DurableStringMemberAttribute;
                if (config == null)
                    throw new InvalidOperationException(String.Format("Durable string member must be decorated with the DurableStringMember attribute."));

                schemaElement = new StringSchemaElement();
            }
            Func<ISchemaElement> factory;
            // Primitive arrays match here, before the generic collection branch. For example,
            // Int32[] becomes a raw byte copy, while List<Int32> reaches the IEnumerable branch
            // and becomes a per-item CollectionSchemaElement<List<Int32>>.
            if (schemaElement == null && commonTypes.TryGetValue(memberType, out factory))
                schemaElement = factory();

            // Any of three markers selects the version-aware element: either attribute on the
            // type, or an implementation of IMementoFactory<>.
            if (schemaElement == null && (Attribute.IsDefined(memberType, typeof(CompatibleTypeAttribute)) || Attribute.IsDefined(memberType, typeof(CompatibleTypeMementoAttribute)) || memberType.GetGenericInterfaceImplementation(typeof(IMementoFactory<>)) != null))
            {
                schemaElement = (ISchemaElement)Activator.CreateInstance(typeof(CompatibleTypeSchemaElement<>).MakeGenericType(memberType));
            }

            if (schemaElement == null)
            {
                // collections need special attention because they are made from smaller components and their size cannot be predicted by reflection...
                var elementInterface = memberType.GetGenericInterfaceImplementation(typeof(IEnumerable<>));
                if (elementInterface != null)
                {
                    // Only the first generic argument of the IEnumerable<> implementation is used
                    // to decide between the tuple layout and the plain layout.
                    var elementType = elementInterface.GetGenericArguments()[0];

                    var elementFormat = elementType.IsTupleType() ? typeof(CollectionOfTupleSchemaElement<>) : typeof(CollectionSchemaElement<>);
                    // The generic argument is the collection type itself, not its element type.
                    // The element reads and writes use the element type's own schema.
                    schemaElement = (ISchemaElement)Activator.CreateInstance(elementFormat.MakeGenericType(memberType));
                }
            }

            if (schemaElement == null)
            {
                // Reached only when no earlier rule matched. The attribute, rather than the member
                // type, then supplies the element type of the raw array.
                var fixedArrayConfig = configuration as DurableFixedArray;
                if (fixedArrayConfig != null)
                {
                    schemaElement = (ISchemaElement)Activator.CreateInstance(typeof(BlitArraySchemaElement<>).MakeGenericType(fixedArrayConfig.ElementType));
                }
            }

            // This check runs after all others and replaces any element chosen above, so an enum
            // always gets the enum element.
            if (memberType.BaseType == typeof(Enum))
                schemaElement = (ISchemaElement)Activator.CreateInstance(typeof(EnumSchemaElement<>).MakeGenericType(memberType));

            if (schemaElement != null)
            {
                // Initialization assigns the Id from the configuration and applies the element's
                // own settings. It must run before the element is wrapped, because the wrapper
                // delegates to it.
                schemaElement.Initialize(configuration);

                // An optional member gets a leading Boolean presence flag. The wrapper is
                // initialized with the same configuration, so it resolves the same Id as the
                // element it wraps.
                if (configuration.IsOptional)
                {
                    schemaElement = new ConditionalSchemaElement(schemaElement);
                    schemaElement.Initialize(configuration);
                }
            }

            return schemaElement;
        }

        /// <summary>
        /// Common base class. It holds the serialized Id and routes ISchemaElement.Initialize
        /// through OnApplyConfiguration, so subclasses only read their own attribute settings.
        /// </summary>
        [DataContract]
        private abstract class SchemaElementBase : ISchemaElement
        {
            [DataMember]
            public Int32 Id { get; private set; }

            public abstract void ReadValue(ReadingContext ctx);

            public abstract void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes);

            public abstract Type DataType { get; }

            protected SchemaElementBase()
            {
            }

            void ISchemaElement.Initialize(DurableMemberAttribute configuration)
            {
                // ResolveId is called with null here. Every value an element stores in the context
                // is keyed by this Id.
                Id = configuration.ResolveId(null);
                OnApplyConfiguration(configuration);
            }

            protected virtual void OnApplyConfiguration(DurableMemberAttribute configuration)
            {
            }

            /// <summary>
            /// Only elements with a fixed encoded width override this property. For variable-length
            /// types, asking for Size throws.
            /// </summary>
            public virtual Int32 Size
            {
                get { throw new InvalidOperationException("Type has variable size."); }
            }

        }

        /// <summary>
        /// Base class for single values that are read by one reflected reader method. That method
        /// is compiled into a delegate so that reading does not go through reflection each time.
        /// </summary>
        [DataContract]
        private abstract class CustomReaderSchemaElement<T> : SchemaElementBase
        {
            private delegate T ReaderDelegate(BinaryReader reader);

            /// <summary>
            /// This field is not a data member. It is rebuilt both in the constructor and after
            /// deserialization.
            /// </summary>
            private ReaderDelegate readerMethod;

            protected abstract MethodInfo ReaderMethod { get; }

            protected abstract Expression MakeWriteExpression(Expression writer, Expression datum);

            public override Type DataType
            {
                get { return typeof(T); }
            }

            public override Int32 Size
            {
                // Types missing from primitiveTypeSizes throw KeyNotFoundException here.
                get { return primitiveTypeSizes[typeof(T)]; }
            }

            /// <summary>
            /// DataContract deserialization does not run constructors. For that reason, the same
            /// Initialize is also marked OnDeserialized.
            /// </summary>
            public CustomReaderSchemaElement()
            {
                Initialize(default(StreamingContext));
            }

            [OnDeserialized]
            private void Initialize(StreamingContext _)
            {
                var readerMethod = ReaderMethod;
                if (readerMethod == null)
                    throw new Exception(String.Format("Type '{0}' cannot be read by any method in reader.", typeof(T)));

                // The first target is null, so an instance method such as BinaryReader.ReadInt32
                // becomes an open delegate whose parameter is the reader. A static extension
                // method taking one BinaryReader binds directly.
                this.readerMethod = (ReaderDelegate)Delegate.CreateDelegate(typeof(ReaderDelegate), null, readerMethod);
            }

            public override void ReadValue(ReadingContext ctx)
            {
                var value = readerMethod(ctx.Reader);
                ctx.Values.StoreValue(Id, value);
            }

            public override void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes)
            {
                Expression call = MakeWriteExpression(writer, member);

                writes.Add(call);
            }
        }

        /// <summary>
        /// Reads through BinaryReader's own method and writes through BinaryWriter's matching Write
        /// overload.
        /// </summary>
        [DataContract]
        private sealed class PrimitiveSchemaElement<T> : CustomReaderSchemaElement<T>
        {
            protected override MethodInfo ReaderMethod
            {
                // Builds the method name from the CLR type name. For example, Int32 gives
                // ReadInt32 and Single gives ReadSingle.
                get { return typeof(BinaryReader).GetMethod("Read" + typeof(T).Name); }
            }

            protected override Expression MakeWriteExpression(Expression writer, Expression datum)
            {
                return MakePrimitiveWriteExpression(typeof(T), writer, datum);
            }

        }

        [DataContract]
        private sealed class ExtensionPrimitiveSchemaElement<T> : CustomReaderSchemaElement<T>
        {
            protected override MethodInfo ReaderMethod
            {
                get
                {
                    // Picks the first extension method on BinaryReaderExt that takes only a
                    // BinaryReader and returns T. If there is none, the base Initialize throws.
                    return typeof(BinaryReaderExt).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(mi => mi.ReturnType == typeof(T) && Attribute.IsDefined(mi, typeof(System.Runtime.CompilerServices.ExtensionAttribute)) && mi.GetParameters().Length == 1 && mi.GetParameters()[0].ParameterType == typeof(BinaryReader));
                }
            }

            protected override Expression MakeWriteExpression(Expression writer, Expression datum)
            {
                // This is the write-side mirror. It takes the first BinaryWriterExt extension
                // method that takes exactly (BinaryWriter, T).
                var method = typeof(BinaryWriterExt).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(mi => Attribute.IsDefined(mi, typeof(System.Runtime.CompilerServices.ExtensionAttribute)) && mi.GetParameters().Length == 2 && mi.GetParameters()[0].ParameterType == typeof(BinaryWriter) && mi.GetParameters()[1].ParameterType == typeof(T));

                return Expression.Call(method, writer, datum);
            }

        }

        /// <summary>
        /// Encodes an enum as its underlying integral type by delegating both reading and writing
        /// to a nested element.
        /// </summary>
        [DataContract]
        private sealed class EnumSchemaElement<T> : SchemaElementBase
        {
            [DataMember]
            private ISchemaElement underlyingTypeElement;

            private static Type UnderlyingType { get { return Enum.GetUnderlyingType(typeof(T)); } }

            public override Int32 Size
            {
                // Takes the width of the underlying type. For example, an enum backed by Byte
                // gives 1.
                get { return primitiveTypeSizes[UnderlyingType]; }
            }

            protected override void OnApplyConfiguration(DurableMemberAttribute configuration)
            {
                base.OnApplyConfiguration(configuration);

                // The nested element is built with the same configuration, so it resolves the same
                // Id. The value it stores is therefore the underlying integer, not an instance of
                // T.
                underlyingTypeElement = Create(UnderlyingType, configuration);
            }

            public override void ReadValue(ReadingContext ctx)
            {
                underlyingTypeElement.ReadValue(ctx);
            }

            public override void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes)
            {
                // The member is converted to the underlying type before writing, matching what the
                // nested element reads back.
                underlyingTypeElement.AppendWriteExpressions(writer, Expression.Convert(member, UnderlyingType), writes);
            }

            public override Type DataType
            {
                get { return typeof(T); }
            }
        }

        /// <summary>
        /// Strings have two wire formats, chosen by the Kind value of the attribute. Because the
        /// two formats differ, the size is variable.
        /// </summary>
        [DataContract]
        private sealed class StringSchemaElement : SchemaElementBase
        {
            [DataMember]
            private DurableStringKind kind;

            protected override void OnApplyConfiguration(DurableMemberAttribute configuration)
            {
                base.OnApplyConfiguration(configuration);

                // This cast cannot fail when the element comes from Create, which rejects strings
                // without this attribute.
                var stringConfig = ((DurableStringMemberAttribute)configuration);
                kind = stringConfig.Kind;
            }

            public override void ReadValue(ReadingContext ctx)
            {
                String value;
                switch (kind)
                {
                    case DurableStringKind.BinaryReaderNative:
                        value = ctx.Reader.ReadString();
                        break;
                    case DurableStringKind.NullTerminated:
                        value = ctx.Reader.ReadNullTerminatedString();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("kind");
                }

                ctx.Values.StoreValue(Id, value);
            }

            public override void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes)
            {
                switch (kind)
                {
                    case DurableStringKind.BinaryReaderNative:
                        writes.Add(MakePrimitiveWriteExpression(typeof(String), writer, member));
                        break;
                    case DurableStringKind.NullTerminated:
                        // The extension method is referenced through a typed delegate so that the
                        // exact overload is bound at compile time. Only its MethodInfo is used to
                        // build the call.
                        Action<BinaryWriter, String> method = BinaryWriterExt.WriteNullTerminatedString;
                        writes.Add(Expression.Call(method.Method, writer, member));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("kind");
                }
            }

            public override Type DataType
            {
                get { return typeof(String); }
            }
        }

        /// <summary>
        /// Stores a DateTime as an Int64 UTC file time, not as its in-memory form. Reading
        /// therefore returns a value whose Kind is Utc.
        /// </summary>
        [DataContract]
        private sealed class DateTimeSchemaElement : SchemaElementBase
        {
            public override Int32 Size
            {
                get { return primitiveTypeSizes[typeof(DateTime)]; }
            }

            public override void ReadValue(ReadingContext ctx)
            {
                var fileTimeUtc = ctx.Reader.ReadInt64();
                var value = DateTime.FromFileTimeUtc(fileTimeUtc);
                ctx.Values.StoreValue(Id, value);
            }

            public override void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes)
            {
                // Delegates on default(DateTime) serve only to obtain the MethodInfo of each
                // instance method. The written expression calls ToUniversalTime on the member
                // first, then ToFileTimeUtc.
                var toUtc = ((Func<DateTime>)(default(DateTime).ToUniversalTime)).Method;
                var toFileTime = ((Func<Int64>)(default(DateTime).ToFileTimeUtc)).Method;
                var call = MakePrimitiveWriteExpression(typeof(Int64), writer, Expression.Call(Expression.Call(member, toUtc), toFileTime));
                writes.Add(call);
            }

            public override Type DataType
            {
                get { return typeof(DateTime); }
            }
        }

        /// <summary>
        /// Shared count handling for collections. A count is either fixed by
        /// DurableCollectionMemberAttribute or read as an Int32 prefix.
        /// </summary>
        [DataContract]
        private abstract class CollectionSchemaElementBase : SchemaElementBase
        {
            /// <summary>
            /// Zero means the count is not fixed. An attribute Count of 0 therefore behaves like no
            /// fixed count at all.
            /// </summary>
            [DataMember]
            private Int32 fixedCount;
            protected Int32? FixedCount { get { return fixedCount == default(Int32) ? default(Int32?) : fixedCount; } }

            [DataMember]
            private Boolean nullIfEmpty;
            protected Boolean NullIfEmpty { get { return nullIfEmpty; } }

            protected override void OnApplyConfiguration(DurableMemberAttribute configuration)
            {
                base.OnApplyConfiguration(configuration);

                // Members without the collection attribute keep the defaults: a variable count and
                // no null-for-empty rule.
                var durableCollection = configuration as DurableCollectionMemberAttribute;
                if (durableCollection != null)
                {
                    this.fixedCount = durableCollection.Count;
                    this.nullIfEmpty = durableCollection.NullIfEmpty;
                }
            }

            /// <summary>
            /// For example, with a fixed count of 4, no bytes are consumed and the result is 4.
            /// Otherwise the next four bytes are read as the count.
            /// </summary>
            protected Int32 ReadCount(BinaryReader reader)
            {
                Int32 count;
                if (fixedCount == default(Int32))
                    count = reader.ReadInt32();
                else
                    count = fixedCount;
                return count;
            }
        }

        /// <summary>
        /// Reads and writes any IEnumerable one item at a time through the schema element of its
        /// item type.
        /// </summary>
        [DataContract]
        private sealed class CollectionSchemaElement<TCollection> : CollectionSchemaElementBase
        {
            private delegate TCollection CollectionCtor(Int32 size);

            /// <summary>
            /// This compiled constructor takes the count, so arrays and capacity-taking collections
            /// can be sized before they are filled.
            /// </summary>
            private CollectionCtor collectionCtor;

            [DataMember]
            private ISchemaElement ValueElement { get; set; }

            public CollectionSchemaElement()
            {
                Initialize(default(StreamingContext));
            }

            protected override void OnApplyConfiguration(DurableMemberAttribute configuration)
            {
                base.OnApplyConfiguration(configuration);

                var elementInterface = typeof(TCollection).GetGenericInterfaceImplementation(typeof(IEnumerable<>));
                if (elementInterface == null)
                    throw new ArgumentException(String.Format("Given type is not a collection. Type: '{0}'", typeof(TCollection)));

                var elementType = elementInterface.GetGenericArguments();
                // Items get a default configuration for their type, created with 0 as the second
                // argument, so the item element is built without member-level attributes.
                var elementConfiguration = DurableMemberAttribute.CreateDefault(elementType[0], 0);
                ValueElement = Create(elementType[0], elementConfiguration);
                if (ValueElement == null)
                    throw new InvalidOperationException(String.Format("Could not create schema for element type '{0}'", elementType[0]));
            }

            [OnDeserialized]
            private void Initialize(StreamingContext _)
            {
                Expression ctorCall = null;

                var paramSize = Expression.Parameter(typeof(Int32), "size");
                // An array type gets new T[size]. Any public constructor taking a single Int32
                // replaces that expression, and a parameterless constructor is the fallback, which
                // ignores the size.
                if (typeof(TCollection).IsArray)
                    ctorCall = Expression.NewArrayBounds(typeof(TCollection).GetElementType(), paramSize);

                var ctorWithSize = typeof(TCollection).GetConstructors().FirstOrDefault(ci => ci.GetParameters().Length == 1 && ci.GetParameters()[0].ParameterType == typeof(Int32));
                if (ctorWithSize != null)
                    ctorCall = Expression.New(ctorWithSize, paramSize);

                if (ctorCall == null)
                    ctorCall = Expression.New(typeof(TCollection));

                var ctorLambda = Expression.Lambda(typeof(CollectionCtor), ctorCall, new[] { paramSize });
                collectionCtor = (CollectionCtor)ctorLambda.Compile();
            }

            public override void ReadValue(ReadingContext ctx)
            {
                var reader = ctx.Reader;
                var count = ReadCount(reader);
                // A zero or negative count reads as null only when NullIfEmpty is set. Otherwise
                // an empty collection is built.
                if (count <= 0 && NullIfEmpty)
                {
                    ctx.Values.StoreValue(Id, default(TCollection));
                    return;
                }

                var values = ctx.Values;
                var collection = collectionCtor(count);
                // The stash stands in for ctx.Values while items are read, so each item element's
                // StoreValue goes into the collection instead of under an Id.
                var collectionStash = CollectionValueStash.Create(collection);

                try
                {
                    ctx.Values = collectionStash;

                    for (var i = 0; i < count; ++i)
                        this.ValueElement.ReadValue(ctx);
                }
                finally
                {
                    // Restoring in finally keeps the outer value store in place even when an item
                    // read throws.
                    ctx.Values = values;
                }

                values.StoreValue(Id, collection);
            }

            public override void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes)
            {
                // Arrays use their Length. Any other type must expose a Count property, or
                // building the expression fails.
                Expression count = member.Type.IsArray ? (Expression)Expression.ArrayLength(member) : Expression.Property(member, "Count");
                Expression isNull = NullIfEmpty ? Expression.Equal(member, Expression.Default(member.Type)) : null;
                // When NullIfEmpty is set, a null collection is written as count 0, which the
                // reader turns back into null.
                if (isNull != null)
                    count = Expression.Condition(isNull, Expression.Constant(0), count);

                {
                    var countWriter = MakePrimitiveWriteExpression(typeof(Int32), writer, count);
                    // With a fixed count, the prefix is omitted because ReadCount supplies the
                    // count without reading.
                    if (FixedCount == null)
                        writes.Add(countWriter);

                    var iterator = LoopExpression.CreateForEachIterationState(member, false);
                    var container = new List<Expression>();
                    ValueElement.AppendWriteExpressions(writer, iterator.ItemVariable, container);
                    Expression forEach = iterator.ForEach(Expression.Block(container));
                    if (isNull != null)
                        forEach = Expression.IfThen(Expression.Not(isNull), forEach);
                    writes.Add(forEach);
                }
            }

            public override Type DataType
            {
                get { return typeof(TCollection); }
            }

            public override Int32 Size
            {
                get
                {
                    // For example, a fixed count of 4 with Int32 items gives 16. A variable count
                    // falls back to the base property, which throws.
                    var count = FixedCount;
                    if (count == null)
                        return base.Size;
                    else
                        return count.Value * ValueElement.Size;
                }
            }
        }

        /// <summary>
        /// Collection of tuple-like items. Each item is stored as one schema element per generic
        /// argument of the item type, one after another.
        /// </summary>
        [DataContract]
        private sealed class CollectionOfTupleSchemaElement<TCollection> : CollectionSchemaElementBase where TCollection : new()
        {
            [DataMember]
            private ISchemaElement[] tupleElements;

            private delegate TCollection CollectionCtor();

            private delegate ITupleValueStash TupleStashCtor();

            private CollectionCtor collectionCtor;

            private TupleStashCtor tupleStashCtor;

            public CollectionOfTupleSchemaElement()
            {
                Initialize(default(StreamingContext));
            }

            protected override void OnApplyConfiguration(DurableMemberAttribute configuration)
            {
                base.OnApplyConfiguration(configuration);

                Type tupleType;
                Type[] tupleArgs;
                DissectTupleType(out tupleType, out tupleArgs);

                // Component elements get default configurations carrying their position, so the
                // components of each item have distinct Ids inside the tuple stash.
                tupleElements = tupleArgs.Select((arg, i) =>
                {
                    var elementConfiguration = DurableMemberAttribute.CreateDefault(arg, i);
                    var element = Create(arg, elementConfiguration);
                    if (element == null)
                        throw new InvalidOperationException(String.Format("Could not create schema for tuple element type '{0}'", arg));
                    return element;
                }).ToArray();
            }

            private static void DissectTupleType(out Type tupleType, out Type[] tupleArgs)
            {
                var elementInterface = typeof(TCollection).GetGenericInterfaceImplementation(typeof(IEnumerable<>));
                if (elementInterface == null)
                    throw new ArgumentException(String.Format("Given type is not a collection. Type: '{0}'", typeof(TCollection)));
                var elementTypes = elementInterface.GetGenericArguments();
                tupleType = elementTypes[0];
                // The generic arguments of the item type are its components. For example,
                // Tuple<Int32, String> yields Int32 and String.
                tupleArgs = tupleType.GetGenericArguments();
            }

            [OnDeserialized]
            private void Initialize(StreamingContext _)
            {
                Type tupleType;
                Type[] tupleArgs;
                DissectTupleType(out tupleType, out tupleArgs);

                var ctorLambda = Expression.Lambda(typeof(CollectionCtor), Expression.New(typeof(TCollection)));
                collectionCtor = (CollectionCtor)ctorLambda.Compile();

                var genericArgs = (new Type[] { tupleType }).Concat(tupleArgs).ToArray();
                // TupleValueStash has three type parameters: the tuple type followed by its
                // arguments. This only fits item types with exactly two components, because
                // MakeGenericType throws for any other count.
                var stashCtorLambda = Expression.Lambda(typeof(TupleStashCtor), Expression.New(typeof(TupleValueStash<,,>).MakeGenericType(genericArgs)));
                tupleStashCtor = (TupleStashCtor)stashCtorLambda.Compile();
            }

            public override void ReadValue(ReadingContext ctx)
            {
                var reader = ctx.Reader;
                var count = ReadCount(reader);
                if (count <= 0 && NullIfEmpty)
                {
                    ctx.Values.StoreValue(Id, default(TCollection));
                    return;
                }

                var values = ctx.Values;
                var collection = collectionCtor();
                // One stash is reused for every item. It collects one value per component, and
                // StoreInCollection then adds the finished item.
                var tupleStash = tupleStashCtor();

                try
                {
                    ctx.Values = tupleStash;

                    for (var i = 0; i < count; ++i)
                    {
                        // Components must be read in tupleElements order, matching the order in
                        // which AppendWriteExpressions writes them.
                        foreach (var element in tupleElements)
                            element.ReadValue(ctx);
                        tupleStash.StoreInCollection(collection);
                    }
                }
                finally
                {
                    ctx.Values = values;
                }

                values.StoreValue(Id, collection);
            }

            public override void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes)
            {
                if (FixedCount == null)
                {
                    // Here the count comes only from the Count property, and there is no null
                    // guard as in CollectionSchemaElement.
                    var countWriter = MakePrimitiveWriteExpression(typeof(Int32), writer, Expression.Property(member, "Count"));
                    writes.Add(countWriter);
                }

                var iterator = LoopExpression.CreateForEachIterationState(member, false);
                var iterationVariable = iterator.ItemVariable;
                var tupleType = typeof(TCollection).GetGenericInterfaceImplementation(typeof(IEnumerable<>)).GetGenericArguments()[0];
                var tupleTypeDefinition = tupleType.GetGenericTypeDefinition();
                var tupleTypeArgs = tupleTypeDefinition.GetGenericArguments();
                var container = new List<Expression>();
                for (var i = 0; i < tupleElements.Length; ++i)
                {
                    var tupleTypeArg = tupleTypeArgs[i];
                    // The generic type definition is asked for the member declared with type
                    // parameter i. Its name is then looked up on the closed type, and that name
                    // must match exactly one member.
                    var tupleTypeMember = tupleTypeDefinition.FindMemberOfType(tupleTypeArg);
                    var tupleElementMemberName = tupleType.GetMember(tupleTypeMember.Name).Single();
                    var tupleElementMember = iterationVariable.PropertyOrField(tupleElementMemberName);
                    tupleElements[i].AppendWriteExpressions(writer, tupleElementMember, container);
                }

                Expression forEach = iterator.ForEach(Expression.Block(container));
                writes.Add(forEach);
            }

            public override Type DataType
            {
                get { return typeof(TCollection); }
            }
        }

        /// <summary>
        /// Copies arrays of fixed-size unmanaged types as one block of raw bytes. DateTime arrays
        /// therefore keep their in-memory form rather than the file-time form of single DateTime
        /// values.
        /// </summary>
        [DataContract]
        private sealed unsafe class BlitArraySchemaElement<T> : CollectionSchemaElementBase where T : unmanaged
        {
            /// <summary>
            /// This field is not serialized. It is taken from primitiveTypeSizes again after
            /// deserialization.
            /// </summary>
            private Int32 typeSize;

            public BlitArraySchemaElement()
            {
                Initialize(default(StreamingContext));
            }

            [OnDeserialized]
            private void Initialize(StreamingContext _)
            {
                typeSize = primitiveTypeSizes[typeof(T)];
            }

            public override Type DataType
            {
                get { return typeof(T).MakeArrayType(); }
            }

            public override Int32 Size
            {
                get
                {
                    // For example, a fixed count of 16 Guids at 16 bytes each gives 256.
                    var count = FixedCount;
                    if (count == null)
                        return base.Size;
                    else
                        return count.Value * typeSize;
                }
            }

            public override void ReadValue(ReadingContext ctx)
            {
                var reader = ctx.Reader;
                var count = ReadCount(reader);
                if (count <= 0 && NullIfEmpty)
                {
                    ctx.Values.StoreValue(Id, (T[])null);
                    return;
                }

                // A negative count is rejected only after the NullIfEmpty check, which already
                // maps such counts to null.
                if (count < 0)
                    throw new InvalidDataException(String.Format("Invalid element count {0} for array of '{1}'.", count, typeof(T)));

                // Checked multiplication throws OverflowException instead of wrapping. For
                // example, count 3 with Int16 gives 6 bytes.
                var byteCount = checked(count * typeSize);
                // On seekable streams, the remaining length is checked before the buffer is
                // allocated. On other streams, the short-read check below catches truncation.
                EnsureAvailable(reader, byteCount);
                var bytes = reader.ReadBytes(byteCount);
                if (bytes.Length != byteCount)
                    throw new EndOfStreamException();
                var collection = new T[count];
                fixed (byte* source = bytes) fixed (T* target = collection) Buffer.MemoryCopy(source, target, byteCount, byteCount);

                ctx.Values.StoreValue(Id, collection);
            }

            public override void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes)
            {
                // Mirror of ReadValue: the Int32 count unless the count is fixed, then the raw bytes.
                var field = member is MemberExpression ? ((MemberExpression)member).Member as FieldInfo : null;
                // A C# fixed-size buffer field is not a managed array. It is therefore written
                // through a generated operation that receives the owning object and the writer.
                if (field != null && Attribute.IsDefined(field, typeof(System.Runtime.CompilerServices.FixedBufferAttribute)))
                {
                    writes.Add(Expression.Call(FixedBufferOps.CreateWritingOp(field), ((MemberExpression)member).Expression, writer));
                    return;
                }
                Action<BinaryWriter, T[], Int32, Boolean> method = WriteArray;
                // The count prefix is requested only when the count is not fixed, mirroring
                // ReadCount.
                writes.Add(Expression.Call(method.Method, writer, member, Expression.Constant(typeSize), Expression.Constant(FixedCount == null)));
            }

            private static void WriteArray(BinaryWriter writer, T[] array, Int32 typeSize, Boolean writeCount)
            {
                // A null array is written like an empty one: count 0 when the count is written,
                // and no data bytes.
                var count = array == null ? 0 : array.Length;
                if (writeCount)
                    writer.Write(count);
                if (count == 0)
                    return;
                var bytes = new byte[checked(count * typeSize)];
                fixed (T* source = array) fixed (byte* target = bytes) Buffer.MemoryCopy(source, target, bytes.Length, bytes.Length);
                writer.Write(bytes);
            }

            private static void EnsureAvailable(BinaryReader reader, Int64 byteCount)
            {
                var stream = reader.BaseStream;
                if (stream.CanSeek && stream.Length - stream.Position < byteCount)
                    throw new EndOfStreamException();
            }
        }

        /// <summary>
        /// Types with their own versioned format. Reading asks a resolver for a reader that matches
        /// the snapshot's version.
        /// </summary>
        [DataContract]
        private sealed class CompatibleTypeSchemaElement<T> : SchemaElementBase
        {
            public override Type DataType
            {
                get { return typeof(T); }
            }

            public override void ReadValue(ReadingContext ctx)
            {
                var compatibleReader = ctx.CompatibleReaderResolver.GetReader<T>(ctx.Version);
                var deserialized = compatibleReader.ReadObject(ctx.Reader);
                ctx.Values.StoreValue(Id, deserialized);
            }

            public override void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes)
            {
                // The memento type is the form actually written. When it differs from T, the
                // member is cast to IMementoFactory of that type, and its CreateMemento result is
                // written instead.
                var mementoType = typeof(T).GetMementoType();
                var writeType = typeof(CompatibleWriter<>).MakeGenericType(mementoType);
                Expression objToWrite = member;
                if (mementoType != typeof(T))
                {
                    var inteface = typeof(IMementoFactory<>).MakeGenericType(mementoType);
                    var cast = Expression.Convert(member, inteface);
                    objToWrite = Expression.Call(cast, inteface.GetMethod("CreateMemento"));
                }
                // Each executed write creates a new CompatibleWriter for the memento type and
                // calls its WriteObject with the writer and the object.
                var call = Expression.Call(Expression.New(writeType), writeType.GetMethod("WriteObject"), writer, objToWrite);
                writes.Add(call);
            }
        }

        /// <summary>
        /// Wraps an optional member as a Boolean presence flag followed by the wrapped element's
        /// encoding, written only when the flag is set.
        /// </summary>
        [DataContract]
        private sealed class ConditionalSchemaElement : SchemaElementBase
        {
            [DataMember]
            private readonly ISchemaElement UnderlyingType;

            public ConditionalSchemaElement(ISchemaElement underlyingType)
            {
                this.UnderlyingType = underlyingType;
            }

            public override void ReadValue(ReadingContext ctx)
            {
                // When the flag is false, nothing is read and nothing is stored under the Id.
                var hasValue = ctx.Reader.ReadBoolean();
                if (hasValue)
                    UnderlyingType.ReadValue(ctx);
            }

            public override void AppendWriteExpressions(Expression writer, Expression member, ICollection<Expression> writes)
            {
                var mainWriteContainer = new List<Expression>();
                this.UnderlyingType.AppendWriteExpressions(writer, member, mainWriteContainer);

                // Presence means "not equal to the default of the data type". An optional Int32
                // holding 0 is therefore written as only the false flag and read back as absent.
                var condition = Expression.NotEqual(member, Expression.Default(UnderlyingType.DataType));
                var conditionalWrite = Expression.IfThen(condition, Expression.Block(mainWriteContainer));

                writes.Add(MakePrimitiveWriteExpression(typeof(Boolean), writer, condition));
                writes.Add(conditionalWrite);
            }

            public override Type DataType
            {
                get { return UnderlyingType.DataType; }
            }

            public override Int32 Size
            {
                // Counts the flag plus the full value, which is the width when the value is
                // present. For an Int32, that is 1 + 4 = 5.
                get { return primitiveTypeSizes[typeof(Boolean)] + UnderlyingType.Size; }
            }
        }

        /// <summary>
        /// Selects the BinaryWriter.Write overload whose single parameter is exactly primitiveType,
        /// and builds an instance call on the writer expression.
        /// </summary>
        internal static Expression MakePrimitiveWriteExpression(Type primitiveType, Expression writer, Expression datum)
        {
            var method = typeof(BinaryWriter).GetMethods()
                .FirstOrDefault(mi => mi.Name == "Write" && mi.GetParameters().Length == 1 && mi.GetParameters()[0].ParameterType == primitiveType);

            return Expression.Call(writer, method, datum);
        }
    }
}
