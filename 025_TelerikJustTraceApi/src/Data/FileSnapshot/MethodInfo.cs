/*
 * Builds, stores and applies compatibility schemas: ordered lists of schema elements describing
 * the durable fields and properties that are read and written for a snapshot object. A schema is
 * built by reflection over a type's memento, which is the type itself or a separate type named by
 * an attribute or by IMementoFactory. Member order comes from each DurableMember attribute's
 * Order, or from its Id when no Order is set. Schemas can be stored as XML sets and are registered
 * in one shared repository keyed by type and version, which builds missing current-version schemas
 * on demand. CompatibleWriter compiles a per-type write delegate that pairs each durable member
 * with the schema element at the same position, so schema and member order must match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using Telerik.JustTrace.Api.Data;
using Telerik.JustTrace.Util;
using System.Linq;
namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    [DataContract, DebuggerDisplay("CompatibilitySchema: type {Type}, ver. {Version}")]
    public class CompatibilitySchema
    {
        /// <summary>
        /// Stamped on every schema built by CreateFromType; the repository builds a missing schema
        /// on demand only for this version.
        /// </summary>
        public const int CurrentSchemaVersion = 19;
        public const int UlongObjectSizesVersion = 18;
        [DataMember]
        internal IEnumerable<ISchemaElement> Elements { get; private set; }
        [DataMember]
        public int Version { get; private set; }
        [DataMember]
        internal TypeRef Type { get; private set; }
        internal CompatibilitySchema(IEnumerable<ISchemaElement> elements, int version, TypeRef type)
        {
            // Copied to an array so a lazy source query is run once and later enumerations see a
            // fixed sequence.
            Elements = elements.ToArray();
            Version = version;
            Type = type;
        }
        /// <summary>
        /// Sums Size over all elements on the first call and caches it; for element sizes 4, 8 and
        /// 2 the result is 14, and later calls return the cached 14.
        /// </summary>
        public int CalculateSize()
        {
            if (!size.HasValue)
            {
                size = Elements.Sum(ele => ele.Size);
            }
            return size.Value;
        }
        public static CompatibilitySchema CreateFromType(Type type)
        {
            // Members come from the memento type in ResolveOrder order, and the element list keeps
            // that order, which ReadObjectContents and CompatibleWriter depend on.
            var memberInfos = type.GetDurableMembers();
            var elements = new List<ISchemaElement>();
            foreach (var memberInfo in memberInfos)
            {
                var membType = memberInfo.GetStorageType();
                // GetDurableMembers only yields members that carry this attribute, so the cast
                // result is not null here.
                var durableAttr = (DurableMemberAttribute) Attribute.GetCustomAttribute(memberInfo, typeof(DurableMemberAttribute));
                // Resolving here fills the attribute's Id, or throws when an implicit id cannot be
                // found, before the fixed-buffer check.
                durableAttr.ResolveId(memberInfo);
                var fixedBufferAttr = (System.Runtime.CompilerServices.FixedBufferAttribute) Attribute.GetCustomAttribute(memberInfo, typeof (System.Runtime.CompilerServices.FixedBufferAttribute));
                // A C# fixed-size buffer field carries FixedBufferAttribute and is described as a
                // collection with the buffer's element type and length; the replacement attribute
                // keeps only the resolved id.
                if (fixedBufferAttr != null)
                {
                    durableAttr = new DurableFixedArray(durableAttr.ResolveId(memberInfo), fixedBufferAttr);
                }
                var element = SchemaElementFactory.Create(membType, durableAttr);
                // A null from the factory means no element kind fits the member's type, so the
                // whole schema fails for that member.
                if (element == null)
                {
                    throw new ArgumentException(string.Format("Cannot create compatibility schema for specified type due to member '{0}'", memberInfo.Name));
                }
                elements.Add(element);
            }
            return new CompatibilitySchema(elements, CurrentSchemaVersion, new TypeRef(type));
        }
        /// <summary>
        /// Cache for CalculateSize; null until its first call.
        /// </summary>
        int? size;
        /// <summary>
        /// Reads each element's value in schema order from the shared reading context.
        /// </summary>
        internal void ReadObjectContents(ReadingContext ctx)
        {
            foreach (var element in Elements)
            {
                element.ReadValue(ctx);
            }
        }
        /// <summary>
        /// Renders a set holding just this schema as indented XML; Serialize closes the writer,
        /// which flushes it before the StringWriter is read.
        /// </summary>
        string DebugView
        {
            get
            {
                var schemaSet = new CompatibilitySchemaSet(new CompatibilitySchema[] {this});
                var sw = new System.IO.StringWriter();
                var writer = System.Xml.XmlWriter.Create(sw, new System.Xml.XmlWriterSettings { Indent = true });
                schemaSet.Serialize(writer);
                return sw.ToString();
            }
        }
    }
    [DataContract]
    public class CompatibilitySchemaSet
    {
        [DataMember]
        public readonly IEnumerable<CompatibilitySchema> Schemata;
        public CompatibilitySchemaSet(IEnumerable<CompatibilitySchema> schemata)
        {
            // Copies first so a lazy source is enumerated once; a null entry fails the whole set
            // with an ArgumentException naming the schemata parameter.
            Schemata = schemata.ToArray();
            foreach (var schema in Schemata)
            {
                if (schema == null)
                    throw new ArgumentException("Found null schema.", "schemata");
            }
        }
        /// <summary>
        /// Any root object that is not a schema set yields InvalidDataException.
        /// </summary>
        public static CompatibilitySchemaSet CreateFromXml(System.Xml.XmlReader reader)
        {
            var serializer = CreateSerializer();
            var result = serializer.ReadObject(reader) as CompatibilitySchemaSet;
            if (result == null)
                throw new System.IO.InvalidDataException();
            return result;
        }
        public static CompatibilitySchemaSet CreateFromTypesInCurrentAppDomain()
        {
            var schemata =
                AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => Attribute.IsDefined(type, typeof(CompatibleTypeAttribute)) || Attribute.IsDefined(type, typeof(CompatibleTypeMementoAttribute)))
                .SelectMany(type =>
                    {
                        // A type with KnownClosedType attributes is replaced by the types those
                        // attributes list, giving one schema per listed type; other types give one
                        // schema for themselves.
                        var attrs = type.GetCustomAttributes(typeof (KnownClosedTypeAttribute), inherit: false);
                        if (attrs.Length <= 0)
                        {
                            return new[] { type };
                        }
                        return attrs.Cast<KnownClosedTypeAttribute>().Select(attr => attr.KnownClosedType);
                    })
                .Select(type => CompatibilitySchema.CreateFromType(type));
            return new CompatibilitySchemaSet(schemata);
        }
        public void Serialize(System.Xml.XmlWriter writer)
        {
            var serializer = CreateSerializer();
            serializer.WriteObject(writer, this);
            // The writer is closed after the set is written, so nothing more can be written to it.
            writer.Close();
        }
        /// <summary>
        /// Each call makes a serializer that writes simple assembly names and resolves types
        /// through the binder below, so stored type names resolve regardless of assembly version.
        /// </summary>
        static System.Runtime.Serialization.NetDataContractSerializer CreateSerializer()
        {
            var result = new System.Runtime.Serialization.NetDataContractSerializer
                             {
                                AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
                                Binder = new VersionAgnosticBinder()
                             };
            return result;
        }
        class VersionAgnosticBinder: SnapshotSerializationBinder
        {
            protected override Type Resolve(string assemblyName, string typeName)
            {
                return TypeRef.ResolveTypeAnyVersion(typeName, assemblyName, processDcsShorthands: false);
            }
        }
    }
    public class CompatibilitySchemaRepository
    {
        public static readonly CompatibilitySchemaRepository Instance = new CompatibilitySchemaRepository();
        /// <summary>
        /// Keyed by resolved runtime type and schema version; the concurrent dictionary lets
        /// registration and lookup run from several threads.
        /// </summary>
        readonly System.Collections.Concurrent.ConcurrentDictionary<Pair<Type, int>, CompatibilitySchema> registeredSchemata = new System.Collections.Concurrent.ConcurrentDictionary<Pair<Type, int>, CompatibilitySchema>();
        public void RegisterSchemaSet(CompatibilitySchemaSet set)
        {
            foreach (var schema in set.Schemata)
            {
                RegisterCompatibilitySchema(schema);
            }
        }
        public void RegisterCompatibleType(Type type)
        {
            var schema = CompatibilitySchema.CreateFromType(type);
            RegisterCompatibilitySchema(schema);
        }
        public void RegisterCompatibilitySchema(CompatibilitySchema schema)
        {
            // TryAdd keeps the first schema for a type and version, and later registrations for
            // the same key are ignored. The TypeRef must resolve to a loaded type.
            registeredSchemata.TryAdd(key: Pair.Create(schema.Type.ResolveType(), schema.Version), value: schema);
        }
        /// <summary>
        /// On a miss for the current version, builds the schema by reflection, registers it and
        /// looks it up again; that retry finds it when the schema's TypeRef resolves back to the
        /// same type. Other versions must already be registered, for example through
        /// RegisterSchemaSet, or an ArgumentException is thrown.
        /// </summary>
        public CompatibilitySchema FindRegisteredSchema(Type type, int version)
        {
            CompatibilitySchema result;
            if (!registeredSchemata.TryGetValue(Pair.Create(type, version), out result))
            {
                if (version != CompatibilitySchema.CurrentSchemaVersion)
                    throw new System.ArgumentException(string.Format("Compatible type not registered. Type = '{0}', version = '{1}'", type, version));

                RegisterCompatibleType(type); 
                return FindRegisteredSchema(type, version);
            }
            return result;
        }
    }
    static class ReflectionExtensions
    {
        /// <summary>
        /// Returns the first implemented interface that is a closed form of the given generic
        /// definition, or null; for List&lt;int&gt; with IEnumerable&lt;&gt; this gives
        /// IEnumerable&lt;int&gt;.
        /// </summary>
        public static Type GetGenericInterfaceImplementation(this Type type, Type genericIntfType)
        {
            return type.GetInterfaces().FirstOrDefault(intf => intf.IsGenericType && intf.GetGenericTypeDefinition() == genericIntfType);
        }
        public static bool IsTupleType(this Type type)
        {
            // Only KeyValuePair<,> counts as a tuple here.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
        }
        public static Type GetMementoType(this Type type)
        {
            // A type marked MementoOf is itself a memento and is its own storage type.
            var mementoOfAttr = Attribute.GetCustomAttribute(type, typeof(MementoOfAttribute));
            if (mementoOfAttr != null)
                return type;

            var result = type;
            var compatibleMementoAttr = Attribute.GetCustomAttribute(type, typeof(CompatibleTypeMementoAttribute)) as CompatibleTypeMementoAttribute;
            var implementedMementoType = type.GetGenericInterfaceImplementation(typeof(IMementoFactory<>));
            if (implementedMementoType != null)
            {
                // Declaring both the read-only attribute form and the read-write IMementoFactory
                // form is an error.
                if(compatibleMementoAttr != null)
                throw new System.InvalidOperationException("A type must either have the CompatibleTypeMemento attribute (memento is read-only) or implement the IMementoFactory interface (memento is read-write), but not both."); 
                
                // The memento type is M from IMementoFactory<M>.
                result = implementedMementoType.GetGenericArguments()[0];
                if (result == type)
                    throw new System.InvalidOperationException("A type cannot be its own memento."); 
            }                
            else if (compatibleMementoAttr != null)
            {
                result = compatibleMementoAttr.MementoType;
                if (result == type)
                    throw new System.InvalidOperationException("A type cannot be its own memento.");
            }
            else
            {
                // With no memento declaration the type must be marked CompatibleType, and its own
                // members are stored.
                var typeAttr = Attribute.GetCustomAttribute(type, typeof(CompatibleTypeAttribute)) as CompatibleTypeAttribute;
                if (typeAttr == null)
                    throw new ArgumentException(string.Format("Type '{0}' is not marked as a compatible type.", type));
            }
            return result;
        }
        /// <summary>
        /// Finds a constructor of any visibility that takes a single memento argument. For a type
        /// that is its own memento, this is a constructor taking its own type.
        /// </summary>
        internal static System.Reflection.ConstructorInfo GetMementoCtor(this Type type)
        {
            var mementoType = GetMementoType(type);
            var memberCtor = type.GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { mementoType }, null);
            if (memberCtor == null)
                throw new System.InvalidOperationException(string.Format("Class '{0}' must have a constructor taking a single argument of type '{1}'", type, mementoType));
            return memberCtor;
        }
        /// <summary>
        /// The query is lazy and sorts by Order when set, else by Id, so explicit orders and ids
        /// share one number space. Members are taken from the memento type, not from the type
        /// itself.
        /// </summary>
        public static IEnumerable<MemberInfo> GetDurableMembers(this Type type)
        {
            var mementoType = GetMementoType(type);
            var durableAttrType = typeof(DurableMemberAttribute);
            var members = 
                from mi in mementoType.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                where (mi is FieldInfo || mi is PropertyInfo)
                where Attribute.IsDefined(mi, durableAttrType)
                orderby ((DurableMemberAttribute) Attribute.GetCustomAttribute(mi, durableAttrType)).ResolveOrder(mi)
                select mi;
            return members;
        }
        /// <summary>
        /// Returns the field or property type; any other member kind throws ArgumentException.
        /// </summary>
        public static Type GetStorageType(this MemberInfo mi)
        {
            var fieldInfo = mi as FieldInfo;
            if (fieldInfo != null) return fieldInfo.FieldType;

            var propertyInfo = mi as PropertyInfo;
            if (propertyInfo != null) return propertyInfo.PropertyType;

            throw new ArgumentException();
        }
        public static Expression MakeMemberAccessExpression(this MemberInfo mi, Expression instance)
        {
            var fieldInfo = mi as FieldInfo;
            if (fieldInfo != null) return Expression.Field(instance, fieldInfo);

            var propertyInfo = mi as PropertyInfo;
            if (propertyInfo != null) return Expression.Property(instance, propertyInfo);

            throw new ArgumentException();
        }
        /// <summary>
        /// Searches public fields and properties only; returns null if none has the type, and
        /// SingleOrDefault throws if more than one does.
        /// </summary>
        public static MemberInfo FindMemberOfType(this Type type, Type memberType)
        {
            var result =
                type
                .GetFields().Cast<MemberInfo>()
                .Concat(type.GetProperties().Cast<MemberInfo>())
                .SingleOrDefault(t => t.GetStorageType() == memberType);
            return result;
        }
        /// <summary>
        /// For an interface type, returns the method declared on interfaceType, or null if the
        /// types are unrelated. For a class, it maps the first interface method with the given name
        /// to its implementing method, so overloads resolve to the first match.
        /// </summary>
        public static System.Reflection.MethodInfo FindInterfaceMethod(this Type type, Type interfaceType, string methodName)
        {
            if (type.IsInterface)
            {
                if (!interfaceType.IsAssignableFrom(type)) // unrelated interfaces, can't do anything here
                { return null; }
                return interfaceType.GetMethod(methodName);
            }
            // GetInterfaceMap throws ArgumentException when the type does not implement the
            // interface.
            var interfaceMap = type.GetInterfaceMap(interfaceType);
            var methodIndex = interfaceMap.InterfaceMethods.IndexOf(method => method.Name == methodName);
            if (methodIndex == -1)
            { return null; }
            return interfaceMap.TargetMethods[methodIndex];
        }
        /// <summary>
        /// Prefers a generic IEnumerable&lt;T&gt; and falls back to the non-generic IEnumerable;
        /// returns null when neither is implemented.
        /// </summary>
        public static Type GetImplementedEnumerableInterface(this Type type)
        {
            var result = type.GetGenericInterfaceImplementation(typeof (IEnumerable<>));
            if (result == null)
            {
                result = type.GetInterfaces().FirstOrDefault(intf => intf == typeof (System.Collections.IEnumerable));
            }
            return result;
        }
    }
    static class ExpressionExtensions
    {
        /// <summary>
        /// Same mapping as MakeMemberAccessExpression, but it returns MemberExpression and its
        /// error names the member parameter.
        /// </summary>
        public static MemberExpression PropertyOrField(this Expression expr, MemberInfo member)
        {
            if (member is PropertyInfo)
                return Expression.Property(expr, member as PropertyInfo);
            if (member is FieldInfo)
                return Expression.Field(expr, member as FieldInfo);
            throw new ArgumentException("Argument not a property or field", "member");
        }
    }
    public class CompatibleWriter<T>
    {
        /// <summary>
        /// This initializer runs before the static constructor. It builds and registers T's
        /// current-version schema if missing, and any failure surfaces as
        /// TypeInitializationException on first use of the class.
        /// </summary>
        internal static readonly CompatibilitySchema Schema = CompatibilitySchemaRepository.Instance.FindRegisteredSchema(typeof(T), CompatibilitySchema.CurrentSchemaVersion);
        static readonly Action<System.IO.BinaryWriter, T> writeAction;
        static CompatibleWriter()
        {
            var members = typeof (T).GetDurableMembers().ToArray();
            // A type with no durable members cannot be written, so initialization fails.
            if (members.Length == 0)
                throw new System.InvalidOperationException("Type contains no durable members");
            var schemaElements = Schema.Elements.ToArray();
            var writerParam = Expression.Parameter(typeof(System.IO.BinaryWriter), "writer");
            var p = Expression.Parameter(typeof(T), "obj");
            var blocks = new List<Expression>();
            // Pairs members[i] with schemaElements[i] by position. This holds only when the
            // registered current-version schema lists its elements in the same GetDurableMembers
            // order.
            for (int i = 0; i < members.Length; i++)
            {
                var memberInfo = members[i];
                var schemaElement = schemaElements[i];
                // Builds the access on the T parameter, so each durable member taken from T's
                // memento type must be accessible on T for Expression.Field or Expression.Property
                // to bind.
                var accessExpr = memberInfo.MakeMemberAccessExpression(p);
                schemaElement.AppendWriteExpressions(writerParam, accessExpr, blocks);
            }
            var lambda = Expression.Lambda(typeof(Action<System.IO.BinaryWriter, T>), Expression.Block(blocks), writerParam, p);
            // Compiled once per closed T in the static constructor and shared by all instances.
            writeAction = (Action<System.IO.BinaryWriter, T>) lambda.Compile();
        }
        public void WriteObject(System.IO.BinaryWriter writer, T obj)
        {
            writeAction(writer, obj);
        }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class DurableMemberAttribute: Attribute
    {
        bool hasOrder;
        int order;
        public DurableMemberAttribute() { }
        /// <summary>
        /// Accepts any IConvertible id, such as an int or an enum member, converted with the
        /// invariant culture; other objects fail the cast with InvalidCastException.
        /// </summary>
        public DurableMemberAttribute(object id)
        {
            Id = ((IConvertible) id).ToInt32(System.Globalization.CultureInfo.InvariantCulture);
        }
        internal static DurableMemberAttribute CreateDefault(Type type, int id)
        {
            // String members get the string-specific attribute with its Kind left at the default.
            if (type == typeof(string))
                return new DurableStringMemberAttribute(id);
            return new DurableMemberAttribute(id);
        }
        /// <summary>
        /// Null means the id is implicit and is resolved from the key enumeration on first use.
        /// </summary>
        internal int? Id { private get; set; }
        public bool IsOptional { get; set; }
        /// <summary>
        /// Reading Order always throws; setting it marks hasOrder so ResolveOrder returns the
        /// stored value instead of the id.
        /// </summary>
        public int Order
        {
            get 
            {
                throw new InvalidOperationException();
            }
            set
            {
                order = value;
                hasOrder = true;
            }
        }
        /// <summary>
        /// Returns the explicit Id if present. Otherwise it finds the single nested type of the
        /// declaring type marked FieldKeys, parses the member name as one of its enum names and
        /// caches the number. For example, a member named Total with enum member Total = 5 resolves
        /// to 5. A name missing from the enum makes Enum.Parse throw.
        /// </summary>
        internal int ResolveId(MemberInfo decoratedMember)
        {
            if (Id != null)
                return Id.Value;
            var keyEnumType =
                decoratedMember.DeclaringType.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)
                    .SingleOrDefault(nestedType => Attribute.IsDefined(nestedType, typeof (FieldKeysAttribute)));
            if (keyEnumType == null)
                throw new InvalidOperationException("To have implicitly defined member ID's there must be a suitable field keys enumeration.");
            var name = decoratedMember.Name;
            var enumValue = Enum.Parse(keyEnumType, name);
            var intValue = ((IConvertible) enumValue).ToInt32(null);
            Id = intValue;
            return intValue;
        }
        /// <summary>
        /// Without an explicit Order the sort key is the member's id.
        /// </summary>
        internal int ResolveOrder(MemberInfo decoratedMember)
        {
            if (!hasOrder)
                return ResolveId(decoratedMember);
            return order;
        }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
    public sealed class DurableStringMemberAttribute : DurableMemberAttribute
    {
        DurableStringKind kind;
        public DurableStringKind Kind
        {
            get { return kind; }
            set { kind = value; }
        }
        public DurableStringMemberAttribute() { }
        public DurableStringMemberAttribute(object id) : base(id) { }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
    public class DurableCollectionMemberAttribute : DurableMemberAttribute
    {
        public int Count { get; set; }
        public bool NullIfEmpty { get; set; }
        public DurableCollectionMemberAttribute() { }
        public DurableCollectionMemberAttribute(object id) : base(id) { }
    }
    /// <summary>
    /// Built by CreateFromType for fixed-size buffer fields instead of being applied in source.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    sealed class DurableFixedArray : DurableCollectionMemberAttribute
    {
        public Type ElementType { get; private set; }
        public DurableFixedArray(object id, System.Runtime.CompilerServices.FixedBufferAttribute info) : base(id)
        {
            // Takes the buffer's element type and sets Count to its length in elements.
            ElementType = info.ElementType;
            Count = info.Length;
        }
    }
}
