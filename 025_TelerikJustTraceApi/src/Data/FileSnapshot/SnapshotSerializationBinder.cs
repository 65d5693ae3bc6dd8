using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    /// <summary>
    /// Binds only the types that snapshot and session files hold: this assembly's types, compatible
    /// types, and the plain framework types they carry (primitives, enums, strings, arrays and generic
    /// collections of allowed types). Any other type named in a file is refused with a
    /// SerializationException.
    /// </summary>
    internal class SnapshotSerializationBinder : SerializationBinder
    {
        private static readonly HashSet<Type> PlainTypes = new HashSet<Type> { typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid), typeof(Nullable<>) };

        private static readonly HashSet<Assembly> CollectionAssemblies = new HashSet<Assembly> { typeof(List<>).Assembly, typeof(LinkedList<>).Assembly, typeof(HashSet<>).Assembly };

        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = Resolve(assemblyName, typeName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException(string.Format("Type '{0}' is not allowed in a snapshot file.", typeName));
            return type;
        }

        protected virtual Type Resolve(string assemblyName, string typeName)
        {
            return Type.GetType(typeName + ", " + assemblyName);
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
            return type.Assembly == typeof(SnapshotSerializationBinder).Assembly || type.IsPrimitive || type.IsEnum || PlainTypes.Contains(type)
                || Attribute.IsDefined(type, typeof(CompatibleTypeAttribute)) || Attribute.IsDefined(type, typeof(CompatibleTypeMementoAttribute))
                || (type.Namespace == "System.Collections.Generic" && CollectionAssemblies.Contains(type.Assembly));
        }
    }
}
